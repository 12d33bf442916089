/*
 * Pooled floating text that pops from a world position, flies along a curved path, fades and
 * scales by animation curves, and returns itself to the pool once its timer passes the duration.
 * OnBackFromPool parents it under the in-world canvas and activates it. StartPoping then sets
 * position, text, colour and initial velocity. Update integrates a simulated velocity and gravity
 * each frame, and LateUpdate turns the text toward the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

namespace WelroLor
{
	using Rendavio;

	public class PopingText : PoolElement
	{
		[SerializeField]
		private Vector3 m_offset = Vector3.zero;
		
		[Header("Scale parameters")]
		[SerializeField]
		private AnimationCurve m_scaleCurve;
		[SerializeField]
		private float m_fullScaleValue = 3.2f;
		[SerializeField]
		private float m_minScaleValue = 1f;
		private Vector3 m_originalScale = Vector3.one;
		private Vector3 m_transformedOrigScale = Vector3.one;
		
		[Header("Movement parameters")]
		[SerializeField]
		private AnimationCurve m_velocityCurve;
		[SerializeField]
		private float m_fakeGravityForce = -8f;
		private Vector3 m_fakeGravity;
		private Vector3 m_fakeVelocity = new Vector3(0f, 0f, 0f);
		[SerializeField]
		private Vector2 m_impulseVector = new Vector2(.5f,6f);
		[SerializeField]
		private float m_animationDuration = 1f;
		
		[Header("Visual parameters")]
		[SerializeField]
		private AnimationCurve m_alphaCurve;

		private RectTransform m_rect;
		private Text m_textRef;
		private Vector3 m_poppedPosition;
		private Vector3 m_currentOffset;
		private float m_animationTimer;
		private Camera m_mainCameraRef;
		private Color m_textColor;


		private void Awake()
		{
			m_rect = GetComponent<RectTransform>();
			m_textRef = GetComponent<Text>();

			m_textColor = Color.red;
			m_originalScale = this.transform.localScale;

			m_mainCameraRef = Camera.main;
		}
		
		private void Initialize()
		{
			Canvas inWorldCanvas = SingletonMonoBehaviour<MightyBaseGame>.Instance.InWorldCanvas;
			if (null == inWorldCanvas)
			{
				throw new System.Exception("m_InWorldCanvas not set ?");
			}
			// Throws when the game has no in-world canvas; parenting keeps local values rather
			// than world position.
			this.transform.SetParent(inWorldCanvas.transform, false);
		}

		////////////////////////////////////////////////////////////////////////////////////
		
		// alternately popped to the left and to the right
		private static bool s_popLeft = false;
		public void StartPoping(Vector3 worldPosition, StringBuilder text, Color color, float scaleFactor = 1f)
		{
			// m_offset is in camera space, so it is turned into world space before being added.
			m_poppedPosition = worldPosition + m_mainCameraRef.transform.TransformDirection(m_offset);
			m_currentOffset = Vector3.zero;
			color.a = 0f;
			m_textColor = color;
			m_textRef.color = color;
			m_rect.position = m_poppedPosition;
			// This scale is stored as the base that Update multiplies each frame.
			this.transform.localScale = m_originalScale * m_minScaleValue * scaleFactor;
			m_transformedOrigScale = this.transform.localScale;
			m_textRef.text = text.ToString();
			m_animationTimer = 0f;

			s_popLeft = !s_popLeft;
			// The static toggle flips on every call across all instances, so successive pops go to
			// opposite sides; with impulse (0.5, 6) the start velocity is 6 along camera up plus
			// or minus 0.5 along camera right.
			m_fakeVelocity = m_mainCameraRef.transform.up * m_impulseVector.y + m_mainCameraRef.transform.right * (s_popLeft ? 1 : -1) * m_impulseVector.x;
			m_fakeGravity = m_mainCameraRef.transform.up * m_fakeGravityForce;
		}

		public override void OnBackFromPool()
		{
			Initialize();
			this.gameObject.SetActive(true);
		}
		public override void OnReturnToPool(bool populating)
		{	
			this.gameObject.SetActive(false);
		}

		public void Update()// = our "Animator" to make it easier (cuz we dont need to scale, rotate, etc a RectTransform dynamically in unity... )
		{
			float dt = TimeManager.GUIDeltaTime;
			// t is read before the timer advances, so the first frame evaluates every curve at 0.
			float t = Mathf.Clamp(m_animationTimer / m_animationDuration, 0f, 1f);

			//timer
			m_animationTimer += dt;

			//"internal" velocity of the anim, applied separately from the "external" offset
			float fakeVelocityVarRate = m_velocityCurve.Evaluate(t);
			// Gravity is scaled by the velocity curve, which sets how hard the pop is pulled back
			// over time.
			m_fakeVelocity += (m_fakeGravity * dt * fakeVelocityVarRate);
			m_currentOffset += (m_fakeVelocity * dt);

			//lerp positions
			m_rect.position = m_poppedPosition + m_currentOffset;

			//Color
			m_textColor.a = m_alphaCurve.Evaluate(t);
			m_textRef.color = m_textColor;

			//Scale
			float scaleVarRate = m_scaleCurve.Evaluate(t);
			// With min 1 and full 3.2, a scale curve value of 0.5 gives 1 + 2.2 × 0.5 = 2.1 times
			// the base scale.
			this.transform.localScale = m_transformedOrigScale * (m_minScaleValue + (((m_fullScaleValue - m_minScaleValue) * scaleVarRate)));

			//PoolElement part
			if (m_animationTimer > m_animationDuration)
			{
				ReturnToPool();
			}
		}

		private void LateUpdate()
		{
			//we want to look towards the camera...
			Transform cameraTransform = Camera.main.transform;
			transform.rotation = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
		}
	}
}
