/*
 * Draws a touch indicator. On press it fades in at the touch point; while the finger moves it
 * turns toward the drag and stretches the right sprite by the drag length; on release it animates
 * out. A small state machine runs these animations and is stepped by ManualUpdate. Press and
 * release jump it to a state, and each state names its successor through GetNextState. Colour
 * changes go through one delegate that each fading state joins, so a new tint keeps the running
 * fade's alpha.
 */
using Rendavio;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class ThumbHandler : MonoBehaviourExtended, IControllable
	{
		/// <summary>
		/// Paths: Hidden, FadeIn, then Hold on press. On release: Retract, Bounce, FadeOut, Hidden
		/// for a drag; FadeOut then Hidden for a slow tap; ExpandFade then Hidden for a quick tap.
		/// </summary>
		private enum ThumbStateIndex
		{
			None = 0,
			Hidden,
			FadeIn,
			Hold,
			Retract,
			Bounce,
			FadeOut,
			ExpandFade
		}

		private FSM<ThumbStateIndex> m_thumbFSM;

		//-- Variables for all states

		/// <summary>
		/// Fade in/out time in seconds
		/// </summary>
		[SerializeField]
		private float m_fadeTime = 0.1f;

		//-- Variables for the Retracting and Bouncing states

		/// <summary>
		/// Retracting time in seconds
		/// </summary>
		[SerializeField]
		private float m_retractTime = 0.1f;

		[SerializeField]
		private AnimationCurve m_RetractCurve;

		/// <summary>
		/// Time in seconds to flip the sprite one time
		/// </summary>
		[SerializeField]
		private float m_bouncingTime = 0.5f;

		[SerializeField]
		private AnimationCurve m_bounceCurve;

		//-- Variables for the ExpandFade

		/// <summary>
		/// Release distance threshold
		/// </summary>
		[SerializeField]
		private float m_tapDragDistanceThreshold = 5f;

		/// <summary>
		/// Release time threshold
		/// </summary>
		[SerializeField]
		private float m_tapTimeThreshold = 0.5f;

		/// <summary>
		/// Expanding time
		/// </summary>
		[SerializeField]
		private float m_expandTime = 1f;

		//-- Internal variables

		private GameObject m_ThumbParent;

		private GameObject m_leftSprite;
		private GameObject m_rightSprite;

		/// <summary>
		/// Canvas units per screen pixel on each axis. Example: a 1080-wide canvas on a
		/// 2160-pixel-wide screen gives 0.5, so touch x 1000 becomes 500.
		/// </summary>
		private Vector2 m_screenSizeFactor;

		/// <summary>
		/// Only the input that started the press drives moves and releases; the value is -1 before
		/// any press.
		/// </summary>
		private int m_inputId = -1;
		private bool m_pressed;

		private float m_initialWidth;
		/// <summary>
		/// Distance in canvas units from the press point at the last move; Retract shrinks the
		/// stretch back from it.
		/// </summary>
		private float m_stretchLength;

		private Material m_thumbMaterial;
		private Color m_thumbMaterialColorBackup = Color.white;
		/// <summary>
		/// Starts as the empty RefreshColor; each fading state adds its own handler when the FSM is
		/// built.
		/// </summary>
		private Action m_refreshColorMethod;

		private Vector2 m_startPosition;
		private Vector2 m_currentPosition;

		/// <summary>
		/// Time.fixedTime at the press, compared on release against m_tapTimeThreshold.
		/// </summary>
		private float m_tapDate;

		//----------------------------------------------------------------

		public void Initialize(Canvas canvas)
		{
			// Must be assigned before ThumbFSM is built, because the state constructors add to
			// this delegate and read the sprites and m_ThumbParent found below. Assigning it later
			// would drop their handlers.
			m_refreshColorMethod = RefreshColor;

			m_ThumbParent = transform.FindChild("ThumbIndicator").gameObject;

			Vector2 lCanvasSize = ((RectTransform)canvas.transform).sizeDelta;
			Vector2 lScreenSize = new Vector2(Screen.width, Screen.height);
			m_screenSizeFactor = new Vector2(lCanvasSize.x / lScreenSize.x, lCanvasSize.y / lScreenSize.y);

			//-- Get the sprite objects

			m_leftSprite = m_ThumbParent.transform.Find("LeftThumb").gameObject;
			m_rightSprite = m_ThumbParent.transform.Find("RightThumb").gameObject;

			m_leftSprite.SetActive(false);
			m_rightSprite.SetActive(false);

			//-- Get/Setup the sprite variables

			m_thumbMaterial = m_leftSprite.GetComponent<Image>().material;
			// Kept so RestoreColor can put the original tint back.
			m_thumbMaterialColorBackup = m_thumbMaterial.color;

			//-- Setup FSM
			m_thumbFSM = new ThumbFSM(this);

			//-- Start the FSM
			m_thumbFSM.Start(ThumbStateIndex.Hidden);

			//-- Register with ControlManager
			ControlManager.Instance.AddControllable(this);

			//-- Get the intial width (not expanded)
			m_initialWidth = ((RectTransform)m_leftSprite.transform).rect.width;
		}

		/// <summary>
		/// Steps the state machine one frame; the state timers advance by TimeManager.GUIDeltaTime.
		/// </summary>
		public void ManualUpdate()
		{
			m_thumbFSM.ManualUpdate();
		}

		public void SetColor(Color color)
		{
			m_thumbMaterial.color = color;
			// Lets each fading state copy the new RGB into its working colour while keeping its
			// alpha; otherwise its next frame would write the old tint back.
			m_refreshColorMethod();
		}

		public void RestoreColor()
		{
			m_thumbMaterial.color = m_thumbMaterialColorBackup;
			m_refreshColorMethod();
		}

		public void RefreshColor()
		{
		}

		//----------------------------------------------------------------

		public bool IgnoreUI
		{
			get { return false; }
		}

		public void ResetInputs()
		{
			// Drops any running animation and ignores moves and releases until a new press.
			m_thumbFSM.Start(ThumbStateIndex.Hidden);
			m_pressed = false;
		}

		public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
		{
			// The press point, in canvas units, anchors the indicator and is the origin for the
			// stretch and the angle.
			m_startPosition = m_currentPosition = new Vector2(position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);

			// FadeIn's Enter resets alpha to 0, moves the indicator to m_startPosition and resets
			// the stretch.
			m_thumbFSM.Start(ThumbStateIndex.FadeIn);

			m_tapDate = Time.fixedTime;
			m_pressed = true;
			m_inputId = inputId;
		}

		public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
		{

		}

		public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
		{
			if (!m_pressed || (inputId != m_inputId))
			{
				return;
			}

			position.Set(position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);

			m_currentPosition = position;

			Vector2 lDirectionVec = (m_currentPosition - m_startPosition);

			// Example: pressing at (100, 100) and moving to (130, 140) gives 50, so the right
			// sprite becomes 50 units wider than its initial width.
			m_stretchLength = lDirectionVec.magnitude;

			RectTransform lRightSpriteTransform = m_rightSprite.transform as RectTransform;
			lRightSpriteTransform.sizeDelta = new Vector2(m_initialWidth + m_stretchLength, lRightSpriteTransform.sizeDelta.y);


			// Both axes are divided by the same value before normalizing, so only the direction is
			// kept.
			lDirectionVec.x /= Screen.height;
			lDirectionVec.y /= Screen.height;
			lDirectionVec.Normalize();

			// Angle in degrees from the +x axis, signed by y. Example: direction (0, 1) gives acos
			// 0 = 90 degrees; (0.6, -0.8) gives about -53 degrees. Mathf.Sign(0) is 1, and a zero
			// direction gives 90.
			float lAngle = Mathf.Acos(lDirectionVec.x) * Mathf.Sign(lDirectionVec.y) / Mathf.PI * 180;

			m_ThumbParent.transform.rotation = Quaternion.Euler(0f, 0f, lAngle);
		}

		public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
		{
			if (!m_pressed || (inputId != m_inputId))
			{
				return;
			}

			position.Set(position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);

			// Elapsed press time, measured on Time.fixedTime, the same clock used for m_tapDate.
			bool lHasBelowTimeThreshold = ((Time.fixedTime - m_tapDate) < m_tapTimeThreshold);

			// Retract is the default for a drag. A release closer than m_tapDragDistanceThreshold
			// canvas units counts as a tap. Example with thresholds 5 and 0.5: moving 3 units in
			// 0.3 s picks ExpandFade, 3 units in 0.8 s picks FadeOut, and 20 units picks Retract.
			ThumbStateIndex lNextState = ThumbStateIndex.Retract;

			//-- If it is a release/up event
			if ((position - m_startPosition).magnitude < m_tapDragDistanceThreshold)
			{
				if (lHasBelowTimeThreshold)
				{
					lNextState = ThumbStateIndex.ExpandFade;
				}
				else
				{
					lNextState = ThumbStateIndex.FadeOut;
				}
			}

			m_thumbFSM.Start(lNextState);
			// From here, moves and releases are ignored until the next press.
			m_pressed = false;
		}

		/// <summary>
		/// Builds one state object per non-None index, each holding a reference to the handler.
		/// </summary>
		class ThumbFSM : FSM<ThumbStateIndex>
		{
			public ThumbFSM(ThumbHandler handler)
			{
				//Having the logic in here is bit cleaner
				m_StateMap.Add(ThumbStateIndex.Hidden, new HiddenState(handler));
				m_StateMap.Add(ThumbStateIndex.FadeIn, new FadeInState(handler));
				m_StateMap.Add(ThumbStateIndex.Hold, new HoldState(handler));
				m_StateMap.Add(ThumbStateIndex.Retract, new RetractState(handler));
				m_StateMap.Add(ThumbStateIndex.Bounce, new BounceState(handler));
				m_StateMap.Add(ThumbStateIndex.FadeOut, new FadeOutState(handler));
				m_StateMap.Add(ThumbStateIndex.ExpandFade, new ExpandFadeState(handler));
			}
		}

		abstract class ThumbState : FSMState<ThumbStateIndex>
		{
			protected ThumbHandler handlerRef;

			public ThumbState(ThumbHandler handler)
			{
				handlerRef = handler;
			}

			public virtual void RefreshColor(Color color) {}
		}

		class HiddenState : ThumbState
		{
			public HiddenState(ThumbHandler handler)
				: base(handler)
			{
				handlerRef = handler;
			}

			public override void Enter()
			{
				// Both sprites are hidden while in this state and shown again on Exit, so a state
				// reached from Hidden starts visible.
				handlerRef.m_rightSprite.SetActive(false);
				handlerRef.m_leftSprite.SetActive(false);
			}

			public override void Exit()
			{
				handlerRef.m_rightSprite.SetActive(true);
				handlerRef.m_leftSprite.SetActive(true);
			}
		}

		class FadeInState : ThumbState
		{
			private float currentTimer;

			private Material thumbMaterial;
			private Color baseColor;
			private RectTransform rectRef;

			public FadeInState(ThumbHandler handler)
				: base(handler)
			{
				handlerRef = handler;
				// Joins the handler's colour delegate, so SetColor and RestoreColor update
				// baseColor's RGB.
				handlerRef.m_refreshColorMethod += RefreshColor;
				var img = handler.m_rightSprite.GetComponent<Image>();
				thumbMaterial = img.material;
				baseColor = thumbMaterial.color;
				rectRef = handlerRef.m_ThumbParent.GetComponent<RectTransform>();
			}

			public override void Enter()
			{
				currentTimer = 0f;

				// Fades from fully transparent; the press sets m_startPosition before this runs.
				baseColor.a = 0f;
				thumbMaterial.color = baseColor;

				rectRef.anchoredPosition = handlerRef.m_startPosition;

				RectTransform lSpriteTransform = handlerRef.m_rightSprite.transform as RectTransform;
				lSpriteTransform.sizeDelta = new Vector2(handlerRef.m_initialWidth, lSpriteTransform.sizeDelta.y);
			}

			public override void ManualUpdate()
			{
				currentTimer += TimeManager.GUIDeltaTime;

				// Example: with m_fadeTime 0.1, alpha is 0.5 after 0.05 s and caps at 1.
				baseColor.a = Mathf.Min(currentTimer / handlerRef.m_fadeTime, 1f);
				thumbMaterial.color = baseColor;
			}

			public override void Exit() {}

			public override bool GetNextState(ref ThumbStateIndex nextState)
			{
				// Once the fade completes, the indicator waits in Hold until release.
				if (currentTimer >= handlerRef.m_fadeTime)
				{
					nextState = ThumbStateIndex.Hold;
					return true;
				}
				return false;
			}

			//Catch other refresh and take the alpha
			private void RefreshColor()
			{
				var color = thumbMaterial.color;
				baseColor = new Color(color.r, color.g, color.b, baseColor.a);
			}
		}

		// Classic pendling state, nothing to do here
		class HoldState : ThumbState
		{
			public HoldState(ThumbHandler handler)
				: base(handler) {}
		}

		class RetractState : ThumbState
		{
			private float animationTimer;

			public RetractState(ThumbHandler handler)
				: base(handler) {}

			public override void Enter()
			{
				animationTimer = 0f;
			}

			public override void ManualUpdate()
			{
				animationTimer += TimeManager.GUIDeltaTime;
				// Normalized progress, clamped to 1, fed to m_RetractCurve.
				float lAnimationValue = Mathf.Min(animationTimer / handlerRef.m_retractTime, 1f);

				RectTransform lSpriteTransform = handlerRef.m_rightSprite.transform as RectTransform;
				// Width = initial width + stretch length × curve value, with the added part
				// floored at -0.5. Example: initial 40, stretch 50 and curve 0.2 give 50; a curve
				// value of 0 returns to 40.
				lSpriteTransform.sizeDelta = new Vector2(handlerRef.m_initialWidth + Mathf.Max(handlerRef.m_stretchLength * handlerRef.m_RetractCurve.Evaluate(lAnimationValue), -0.5f), lSpriteTransform.sizeDelta.y);
			}

			public override void Exit() {}

			public override bool GetNextState(ref ThumbStateIndex nextState)
			{
				if (animationTimer > handlerRef.m_retractTime)
				{
					nextState = ThumbStateIndex.Bounce;
					return true;
				}
				return false;
			}
		}

		class BounceState : ThumbState
		{
			private float animationTime;

			public BounceState(ThumbHandler handler)
				: base(handler) {}

			public override void Enter()
			{
				animationTime = 0f;
			}

			public override void ManualUpdate()
			{
				animationTime += TimeManager.GUIDeltaTime;
				float lAnimationValue = animationTime / handlerRef.m_bouncingTime;

				float lScaleBounceValue = handlerRef.m_bounceCurve.Evaluate(lAnimationValue);

				Vector3 lLocalScale = Vector3.one;

				// The right sprite rests mirrored (x scale -1, as Exit restores), so it takes
				// minus the curve value while the left takes 2 minus it. Example: a value of 0.5
				// gives right -0.5 and left 1.5; a value of 1 is the rest pose.
				lLocalScale.x *= -lScaleBounceValue;
				handlerRef.m_rightSprite.transform.localScale = lLocalScale;

				lLocalScale = Vector3.one;
				lLocalScale.x *= 2 - lScaleBounceValue;
				handlerRef.m_leftSprite.transform.localScale = lLocalScale;
			}

			public override void Exit()
			{
				// Reset the original values
				handlerRef.m_leftSprite.transform.localScale = Vector3.one;
				// Restores the rest pose even if the curve did not end at 1.
				handlerRef.m_rightSprite.transform.localScale = new Vector3(-1f, 1f, 1f);
			}

			public override bool GetNextState(ref ThumbStateIndex nextState)
			{
				if (animationTime >= handlerRef.m_bouncingTime)
				{
					nextState = ThumbStateIndex.FadeOut;
					return true;
				}
				return false;
			}
		}

		class FadeOutState : ThumbState
		{
			private Material thumbMaterial;
			private Color baseColor;
			private float currentTimer;

			public FadeOutState(ThumbHandler handler)
				: base(handler)
			{
				handlerRef = handler;
				handlerRef.m_refreshColorMethod += RefreshColor;
				var img = handler.m_rightSprite.GetComponent<Image>();
				thumbMaterial = img.material;
				baseColor = thumbMaterial.color;
			}

			public override void Enter()
			{
				currentTimer = 0f;

				// Starts at full alpha, so a release during FadeIn jumps to opaque before fading.
				baseColor.a = 1f;
				thumbMaterial.color = baseColor;
			}

			public override void ManualUpdate()
			{
				currentTimer += TimeManager.GUIDeltaTime;

				// Alpha goes from 1 to 0 over m_fadeTime.
				baseColor.a = 1 - Mathf.Min(currentTimer / handlerRef.m_fadeTime, 1f);
				thumbMaterial.color = baseColor;
			}

			public override void Exit() {}

			public override bool GetNextState(ref ThumbStateIndex nextState)
			{
				if (currentTimer >= handlerRef.m_fadeTime)
				{
					nextState = ThumbStateIndex.Hidden;
					return true;
				}

				return false;
			}

			//Catch other refresh and take the alpha
			private void RefreshColor()
			{
				var color = thumbMaterial.color;
				baseColor = new Color(color.r, color.g, color.b, baseColor.a);
			}
		}

		class ExpandFadeState : ThumbState
		{
			private float animationTime;

			private Material thumbMaterial;
			private Color baseColor;

			public ExpandFadeState(ThumbHandler handler)
				: base(handler)
			{
				thumbMaterial = handlerRef.m_rightSprite.GetComponent<Image>().material;
				baseColor = thumbMaterial.color;
				handlerRef.m_refreshColorMethod += RefreshColor;
			}

			public override void Enter()
			{
				animationTime = 0;
			}

			public override void ManualUpdate()
			{
				animationTime += TimeManager.GUIDeltaTime;
				float lAnimationValue = Mathf.Min(animationTime / handlerRef.m_expandTime, 1f);

				// Scale goes from 1 to 2 while alpha goes from 1 to 0. Example: with m_expandTime
				// 1, after 0.25 s scale is 1.25 and alpha is 0.75.
				handlerRef.m_ThumbParent.transform.localScale = Vector3.one * (1 + lAnimationValue);
				baseColor.a = 1f - lAnimationValue;
				thumbMaterial.color = baseColor;
			}

			public override void Exit()
			{
				//Reset the local scale
				handlerRef.m_ThumbParent.transform.localScale = new Vector3(1f, 1f, 1f);
			}

			public override bool GetNextState(ref ThumbStateIndex nextState)
			{
				if (animationTime >= handlerRef.m_expandTime)
				{
					nextState = ThumbStateIndex.Hidden;
					return true;
				}

				return false;
			}

			//Catch other refresh and take the alpha
			private void RefreshColor()
			{
				var color = thumbMaterial.color;
				baseColor = new Color(color.r, color.g, color.b, baseColor.a);
			}
		}
	}
}
