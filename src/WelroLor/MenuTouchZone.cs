/*
 * Turns touch drags into a scroll position for the menu animators. The input callbacks track the
 * first and previous touch positions and flag a drag once movement passes a threshold in
 * screen-fraction units. They also store a per-move velocity. ManualUpdate advances a normalized
 * animation time from that velocity with damping, pulls it back inside the margins, and eases it
 * toward any focus target. It then plays every scroll animator at that time. A release without a
 * drag, while active, raycasts from the main camera to press an unlocked MenuCastle.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor 
{
	public sealed class MenuTouchZone : TouchZone, IControllable
	{		
		#region * Constants *
		private const string SCROLL_ANIMATION_NAME = "ScrollAnimation";
		#endregion

		#region * Properties *
		[SerializeField] private List<Animator> m_scrollAnimators = new List<Animator>();

		/// <summary>
		/// Compared against the squared distance in screen fractions: 0.001 means about 0.0316 of
		/// the screen, roughly 32 px on a 1000 px screen.
		/// </summary>
		[SerializeField]
		[Range( 0.0f, 0.1f )]
		private float m_scrollThreshold = 0.001f;
		[Range( 0, float.PositiveInfinity )]
		[SerializeField] private float m_dragSpeed = 0.5f;
		[SerializeField] private float m_minVelocity = 0.0f;
		[SerializeField] private float m_maxVelocity = 0.1f;
		[SerializeField] private float m_scrollDamping = 0.2f;
		/// <summary>
		/// The margins bound where the time settles when not dragging; a drag itself may move it
		/// anywhere in 0..0.99999.
		/// </summary>
		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float m_minMargin = 0.01f;
		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float m_maxMargin = 0.99f;
		[SerializeField] private float m_marginDampingTime = 0.2f;
		public float DragSpeed
		{
			get{ return m_dragSpeed; }
			set{ m_dragSpeed = value; }
		}
		public float MinVelocity
		{
			get{ return m_minVelocity; }
			set{ m_minVelocity = value; }
		}
		public float MaxVelocity
		{
			get{ return m_maxVelocity; }
			set{ m_maxVelocity = value; }
		}
		public float ScrollDamping
		{
			get{ return m_scrollDamping; }
			set{ m_scrollDamping = value; }
		}
		private Vector2 m_prevTouchPosition = Vector2.zero;
		private Vector2 m_firstTouchPosition = Vector2.zero;
		private Vector2 m_velocity = Vector2.zero;
		private RaycastHit m_hit = new RaycastHit();
		#endregion

		#region * Game Loop *
		public void Awake()
		{
			ResetAnimationNormTime();
		}

		public void SetActive( bool isActive )
		{
			m_isActive = isActive;
		}
		#endregion
		#region * Controls & Inputs *
		public bool IgnoreUI
		{
			get
			{
				return false;
			}
		}

		public void NotifyInputHeld( int inputId, Vector2 position, float timeStamp )
		{
		}

		public void NotifyInputMoved( int inputId, Vector2 position, float timeStamp )
		{
			// A zero previous position means no press is in progress, so moves without a press
			// inside the zone are ignored.
			if( m_prevTouchPosition == Vector2.zero )
			{
				return;
			}

			Vector2 posDiff = ( position - m_firstTouchPosition );
			// Dividing by the screen size makes the values resolution independent; e.g. 100 px
			// across a 1000 px wide screen is 0.1.
			Vector2 pixelDiff = new Vector2( posDiff.x / Screen.width, posDiff.y / Screen.height );
			if( !m_isDragging )
			{
				float sqrDist = pixelDiff.sqrMagnitude; 
				if( sqrDist >= m_scrollThreshold )
				{
					m_isDragging = true;
				}
			}

			// Velocity uses the delta since the last move event, not since the first touch, and it
			// is per event rather than per second.
			posDiff = ( position - m_prevTouchPosition );
			pixelDiff = new Vector2( posDiff.x / Screen.width, posDiff.y / Screen.height );
			m_velocity = pixelDiff * m_dragSpeed;
			m_prevTouchPosition = position;

			// The callback only fires once the movement has crossed the threshold.
			if( m_isDragging && InputMoveCallback != null )
			{
				InputMoveCallback();
			}
		}

		public void NotifyInputPressed( int inputId, Vector2 position, float timeStamp )
		{
			// A press outside the zone leaves m_hasPressed false, so its release cannot touch a
			// castle.
			if( base.Contains( position ) )
			{
				m_prevTouchPosition = position;
				m_firstTouchPosition = position;
				m_hasPressed = true;
				// A new press cancels any pending Focus tween.
				m_targetNormTime = -1.0f;
			}
		}

		public void NotifyInputReleased( int inputId, Vector2 position, float timeStamp )
		{
			TryTouchCastle( position );
			ResetInputs();
		}

		public void ResetInputs()
		{
			m_isDragging = false;
			m_hasPressed = false;
			m_prevTouchPosition = Vector3.zero;
			m_firstTouchPosition = Vector3.zero;
			m_targetNormTime = -1.0f;
		}

		private void ResetAnimationNormTime()
		{
			m_animationNormTime = m_minMargin;
			for (int i = 0; i < m_scrollAnimators.Count; i++) 
			{
				m_scrollAnimators[i].Play(SCROLL_ANIMATION_NAME, -1, m_animationNormTime);
			}
		}
		public InputMoveCallback InputMoveCallback;

		bool m_hasPressed = false;
		bool m_isDragging = false;
		#endregion
		bool m_isActive = false;
		private void TryTouchCastle( Vector3 position )
		{
			// Only a tap counts: it must have started inside the zone, never turned into a drag,
			// and the zone must be active.
			if (!m_hasPressed || m_isDragging || !m_isActive)
				return;

			Ray ray = Camera.main.ScreenPointToRay( position );
			// The ray reaches 100 units; hits without a MenuCastle, or on a locked one, are
			// ignored.
			if (Physics.Raycast(ray, out m_hit, 100.0f)) 
			{
				MenuCastle menuCastle = m_hit.collider.gameObject.GetComponent<MenuCastle>();
				if (menuCastle == null || !menuCastle.IsUnlocked())
					return;
				
				menuCastle.NoticePress();
			}
		}
		#region * Scroll Update *
		float m_animationNormTime = 0.0f;
		float m_targetNormTime = -1.0f;
		/// <summary>
		/// Sets a target that ManualUpdate eases toward, even while the zone is inactive.
		/// </summary>
		public void Focus( Transform focusTransform )
		{
			var minMargin = 0.0f;
			var maxMargin = 109.0f;
			var y = Mathf.Clamp( focusTransform.position.y, minMargin, maxMargin );
			// Maps world y 0..109 onto time 0..1, e.g. y = 54.5 gives 0.5 and y = 0 gives 0.
			m_targetNormTime = 1 - ( y - maxMargin ) / ( minMargin - maxMargin );
		}

		public void Reset()
		{
			ResetAnimationNormTime();
			m_velocity = Vector2.zero;
			ResetInputs();
		}

		public override void ManualUpdate()
		{
			// Runs while active, or while a focus target is still pending.
			if ( !m_isActive && m_targetNormTime < 0.0f )
			{
				return;
			}

			if( m_isDragging )
			{
				// A positive y velocity lowers the time.
				m_animationNormTime = Mathf.Clamp( m_animationNormTime - m_velocity.y, 0.0f, 0.99999f );
			}
			else
			{
				float newAnimTime = Mathf.Clamp( m_animationNormTime, m_minMargin, m_maxMargin );
				if( newAnimTime != m_animationNormTime )
				{
					m_velocity = Vector2.zero;
					// currentVelocity restarts at zero each frame, and the fling velocity is
					// cleared so it does not fight the return into the margins.
					float currentVelocity = 0.0f;
					m_animationNormTime = Mathf.SmoothDamp( m_animationNormTime, newAnimTime, ref currentVelocity, m_marginDampingTime );
				}

				float sqrMag = m_velocity.sqrMagnitude;
				// Both thresholds are compared with the squared magnitude.
				if( sqrMag > m_minVelocity )
				{
					if( sqrMag > m_maxVelocity )
					{
						// The capped length equals m_maxVelocity squared; e.g. 0.1 gives a
						// velocity of length 0.01.
						m_velocity = ( Vector3.Normalize( m_velocity ) * m_maxVelocity * m_maxVelocity );
					}

					m_animationNormTime = Mathf.Clamp( m_animationNormTime - m_velocity.y, 0.0f, 0.99999f );
					m_velocity = ExtendedMath.Damping( m_velocity, Vector2.zero, Time.deltaTime, m_scrollDamping );
					// Snaps to rest once the damped velocity falls to the minimum.
					if( m_velocity.sqrMagnitude <= m_minVelocity )
					{
						m_velocity = Vector2.zero;
					}
				}
			}

			// A target of -1 means none. A pending target overrides the other motion each frame
			// and snaps in once it is within 0.001.
			if( m_targetNormTime >= 0.0f )
			{
				m_animationNormTime = ExtendedMath.Damping(m_animationNormTime, m_targetNormTime, Time.deltaTime, m_scrollDamping);
				if( Mathf.Abs( m_animationNormTime - m_targetNormTime ) < 0.001f )
				{
					m_animationNormTime = m_targetNormTime;
					m_targetNormTime = -1.0f;
				}
			}

			for (int i = 0; i < m_scrollAnimators.Count; i++) 
			{
				m_scrollAnimators[i].Play(SCROLL_ANIMATION_NAME, -1, m_animationNormTime);
			}
			// Billboards are refreshed on every frame the scroll runs.
			MightyMenuSystem.Instance.UpdateCastleUI_Billboards();
		}
		#endregion
	}
}
