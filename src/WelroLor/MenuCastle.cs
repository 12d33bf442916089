/*
 * Drives a menu castle mesh and its progress canvas. Awake caches the mesh renderer and its
 * current material, starts the castle animation part-way through, and takes the first two child
 * transforms as canvas anchors. Start then creates the shared castle canvas under the first anchor
 * and applies whatever visibility was last requested. Subclasses decide unlocking and press
 * handling, and they pass a completed-objective count to Refresh to fill the progress text.
 */
using Rendavio;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(MeshRenderer))]
	public abstract class MenuCastle : MonoBehaviourExtended
	{
		/// <summary>
		/// Subclasses read this in Start and Refresh, so it must be assigned before Start runs.
		/// </summary>
		[NonSerialized]
		public CastleData Castle;

		/// <summary>
		/// Fraction of the clip length: 0.5 starts the animation halfway through.
		/// </summary>
		[SerializeField, Range(0.0f, 1.0f)] protected float m_animationOffset = 0.0f;
		[SerializeField] protected Material m_MaterialDisabled;
		protected Material m_MaterialEnabled;
		protected Transform m_castleCanvasParent;
		protected Transform m_levelSelectionCanvasParent;
		protected GameObject m_castleCanvas;
		protected CanvasGroup m_castleCanvasGroup;
		protected MeshRenderer m_MeshRenderer;
		protected Text m_progressionText;

		private const string MENU_CASTLE_ANIMATION = "MenuCastle";

		/// <summary>
		/// Stores the requested state so that a SetVisible call made before Start is applied once
		/// the canvas exists.
		/// </summary>
		protected bool m_isVisible = true;

		public abstract bool IsUnlocked();
		public abstract void NoticePress();

		protected virtual void Awake()
		{
			m_MeshRenderer = GetComponent<MeshRenderer>();
			m_MaterialEnabled = m_MeshRenderer.material;

			// Offset animation time to begin playing mid-way.
			Animation animation = GetComponent<Animation>();
			if (animation)
			{
				AnimationState animationState = animation[MENU_CASTLE_ANIMATION];
				// For example, an offset of 0.25 on a 4-second clip starts playback at 1 second.
				animationState.time = m_animationOffset * animationState.length;
			}

			// Find castle canvas parents
			m_castleCanvasParent = gameObject.transform.GetChild(0);
			m_levelSelectionCanvasParent = gameObject.transform.GetChild(1);
		}

		protected virtual void Start()
		{
			// Instantiate castle canvas, then set canvas parent
			m_castleCanvas = GameObject.Instantiate(SingletonMonoBehaviour<MightyMenuSystem>.Instance.CastleCanvas);
			// Passing false keeps the prefab's local transform rather than its world position.
			m_castleCanvas.transform.SetParent(m_castleCanvasParent, false);

			m_castleCanvasGroup = m_castleCanvas.GetComponent<CanvasGroup>();
			m_progressionText = m_castleCanvas.GetComponentInChildren<Text>();

			// Update to default state
			SetVisible(m_isVisible);
		}

		protected void Refresh(int objectivesCompleted)
		{
			// Update quest completion
			int totalQuestCount = Castle.Quests.Count * 3;
			// Clamps the count, so 15 completed with a total of 12 shows "12/12".
			objectivesCompleted = Math.Min(objectivesCompleted, totalQuestCount);

			m_progressionText.text = String.Format("{0}/{1}", objectivesCompleted, totalQuestCount);
		}

		public void AttachQuestSelectionCanvas(GameObject questSelection)
		{
			// Set canvas parent
			questSelection.transform.SetParent(m_levelSelectionCanvasParent, false);
		}

		public virtual void SetVisible(bool isVisible)
		{
			m_isVisible = isVisible;

			if (isVisible)
			{
				m_MeshRenderer.material = m_MaterialEnabled;

				// The canvas group is null until Start, so earlier calls only swap the material.
				if(m_castleCanvasGroup != null)
				{
					m_castleCanvasGroup.alpha = 1.0f;
				}
			}
			else
			{
				m_MeshRenderer.material = m_MaterialDisabled;

				if (m_castleCanvasGroup != null)
				{
					m_castleCanvasGroup.alpha = 0.0f;
				}
			}
		}

		/// <summary>
		/// The castle's on-screen rectangle in viewport units (0 to 1) for the main camera: the
		/// smallest rectangle holding the eight corners of the mesh bounds, for anchoring UI on it.
		/// </summary>
		public void GetTransform2D(out Vector2 cornerMin, out Vector2 cornerMax)
		{
			Bounds bounds = m_MeshRenderer.bounds;
			Camera camera = Camera.main;

			// Starting from the extreme values lets the first projected corner replace both
			// bounds.
			cornerMin = new Vector2(float.MaxValue, float.MaxValue);
			cornerMax = new Vector2(float.MinValue, float.MinValue);
			for (int corner = 0; corner < 8; ++corner)
			{
				// Bits 0, 1 and 2 of the index choose max over min for x, y and z, so corner 5
				// (binary 101) is (max.x, min.y, max.z).
				Vector3 point = new Vector3((corner & 1) == 0 ? bounds.min.x : bounds.max.x,
				                            (corner & 2) == 0 ? bounds.min.y : bounds.max.y,
				                            (corner & 4) == 0 ? bounds.min.z : bounds.max.z);
				// The depth in z is ignored, and only x and y widen the rectangle.
				Vector3 viewportPoint = camera.WorldToViewportPoint(point);
				cornerMin = new Vector2(Mathf.Min(cornerMin.x, viewportPoint.x), Mathf.Min(cornerMin.y, viewportPoint.y));
				cornerMax = new Vector2(Mathf.Max(cornerMax.x, viewportPoint.x), Mathf.Max(cornerMax.y, viewportPoint.y));
			}
		}

		public void UpdateBillboards(Vector3 targetPosition)
		{
		}
	}
}
