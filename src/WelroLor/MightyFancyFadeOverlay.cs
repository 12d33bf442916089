/*
 * Drives a full-screen loading transition through a four-state machine: Stopped, FadeIn (a growing
 * circle and fading-in titles), Faded (held for a freeze time) and FadeOut (the decal scales up
 * while the background alpha drops). Each state copies its duration from the overlay when it is
 * built, so the private duration properties also push new values into the state objects.
 * Initialize must run first; the Request methods then set the titles, the operation and the
 * FancyFadeData, whose callbacks fire once as phases start or end. Update advances the machine
 * only while the component is enabled, which the states toggle to park or stop the fade.
 */
using Extension;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class MightyFancyFadeOverlay : MonoBehaviourExtended
	{
		public enum FadeState
		{
			Stopped,
			FadeIn,
			Faded,
			FadeOut		
		}

		/// <summary>
		/// FullFade and FadeOut continue from Faded into FadeOut, while FadeIn stays in Faded.
		/// </summary>
		private enum FadeOperation
		{
			FullFade,
			FadeIn,
			FadeOut
		}

		#region FiniteStateMachine
		/// <summary>
		/// Registers one state per FadeState and keeps the three timed states so the duration
		/// setters can update them.
		/// </summary>
		private class FancyFadeFSM : FSM<FadeState>
		{
			public FadeInState m_fadeIn;
			public FadedState m_faded;
			public FadeOutState m_fadeOut;

			public FancyFadeFSM( MightyFancyFadeOverlay parent )
			{
				m_StateMap.Add( FadeState.Stopped, new StoppedState( parent ) );
				m_fadeIn = new FadeInState( parent );
				m_StateMap.Add( FadeState.FadeIn, m_fadeIn );
				m_faded = new FadedState( parent );
				m_StateMap.Add( FadeState.Faded, m_faded );
				m_fadeOut = new FadeOutState( parent );
				m_StateMap.Add( FadeState.FadeOut, m_fadeOut );
			}
		}

		/// <summary>
		/// Entering hides and disables the whole overlay and resets the visuals through SetupStart;
		/// leaving reactivates the world fade, the overlay object and the decal, and enables the
		/// component so Update runs again.
		/// </summary>
		private class StoppedState : FSMState<FadeState>
		{
			private MightyFancyFadeOverlay m_parent;

			public StoppedState( MightyFancyFadeOverlay parent ) 
			{
				m_parent = parent;
				// Built inside Initialize, so m_circle must already be assigned.
				m_parent.m_circle.gameObject.SetActive( false );
			}

			public override void Enter()
			{
				m_parent.m_worldFade.gameObject.SetActive( false );
				m_parent.gameObject.gameObject.SetActive( false );
				m_parent.enabled = false;
				m_parent.SetupStart();
			}

			public override void Exit()
			{
				m_parent.m_worldFade.gameObject.SetActive( true );
				m_parent.gameObject.SetActive( true );
				m_parent.m_decal.gameObject.SetActive( true );
				m_parent.enabled = true;
			}
		}

		private class FadeInState : FSMState<FadeState>
		{
			private MightyFancyFadeOverlay m_parent;
			public float m_duration = 1.0f;
			private float m_timer;
			private float m_targetScale;
			private Transform m_circleTransform;

			/// <summary>
			/// Copies the duration and target scale when the machine is built, which is why
			/// Initialize sets m_targetScaleFactor before creating it.
			/// </summary>
			public FadeInState( MightyFancyFadeOverlay parent )
			{
				m_parent = parent;
				m_duration = m_parent.m_fadeInDuration;
				m_timer = 0.0f;
				m_targetScale = m_parent.m_targetScaleFactor;
				m_circleTransform = m_parent.m_circle.transform;
			}

			public override void Enter()
			{
				m_timer = 0.0f;

				m_parent.enabled = true;
				m_parent.m_circle.SetActive( true );

				m_parent.m_decalBackground.SetActive( true );
				m_parent.m_title.gameObject.SetActive( true );
				m_parent.m_subtitle.gameObject.SetActive( true );

				m_parent.m_mainTitleColor.a = 0.0f;
				m_parent.m_title.color = m_parent.m_mainTitleColor;
				m_parent.m_secondaryColor.a = 0.0f;
				m_parent.m_subtitle.color = m_parent.m_secondaryColor;

				m_parent.m_decalBackgroundMat.color = m_parent.m_backgroundColor;

				// Each callback is cleared after it runs, so re-entering a state does not fire it
				// again for the same fade data.
				if ( m_parent.m_currentFadeData.startFadeInCallback != null )
				{
					m_parent.m_currentFadeData.startFadeInCallback();
					m_parent.m_currentFadeData.startFadeInCallback = null;
				}
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;
				// With a 0.5 s duration and 0.2 s elapsed, progression is 0.4 and the circle scale
				// is 400 times the curve value at 0.4.
				float progression = Mathf.Clamp01( m_timer / m_duration );

				float scaleMultiplier = m_parent.m_circleAnimationCurve.Evaluate( progression );
				m_circleTransform.localScale = ( Vector3.one * m_targetScale ) * scaleMultiplier; 

				float fadeIn = m_parent.m_FadeInCurve.Evaluate( progression );

				// Until the curve rises above zero, the titles and background keep the colors set
				// in Enter.
				if ( fadeIn > 0.0f )
				{
					m_parent.m_mainTitleColor.a = fadeIn;
					m_parent.m_title.color = m_parent.m_mainTitleColor;

					m_parent.m_secondaryColor.a = fadeIn;
					m_parent.m_subtitle.color = m_parent.m_secondaryColor;

					if ( !m_parent.m_decal.gameObject.activeSelf )
					{
						m_parent.m_decal.gameObject.SetActive( true );
						m_parent.m_decalBackground.gameObject.SetActive( true );
					}

					// Blends from the background color toward the secondary color at full opacity;
					// a curve value of 0.25 is a quarter of the way.
					Color bgColor = Color.Lerp( m_parent.m_backgroundColor, m_parent.m_secondaryColor, fadeIn );
					bgColor.a = 1.0f;

					m_parent.m_decalBackgroundMat.color = bgColor;
				}
			}

			public override bool GetNextState( ref FadeState nextState )
			{
				nextState = FadeState.Faded;
				return ( m_timer >= m_duration );
			}
		}

		private class FadedState : FSMState<FadeState>
		{
			private MightyFancyFadeOverlay m_parent;
			public float m_duration = 1.0f;

			private float m_timer;

			public FadedState( MightyFancyFadeOverlay parent )
			{
				m_parent = parent;
				m_duration = m_parent.m_freezDuration;
				m_timer = 0.0f;
			}

			/// <summary>
			/// Applies the end-of-fade-in look by evaluating both curves at 1, so a fade-out or
			/// instant request can start here without running FadeIn.
			/// </summary>
			public override void Enter()
			{
				m_timer = 0.0f;

				m_parent.enabled = true;
				m_parent.m_circle.gameObject.SetActive( true );
				m_parent.m_title.gameObject.SetActive( true );
				m_parent.m_subtitle.gameObject.SetActive( true );
				m_parent.m_decal.gameObject.SetActive( true );

				float scaleMultiplier = m_parent.m_circleAnimationCurve.Evaluate( 1.0f );
				m_parent.m_circle.transform.localScale = ( Vector3.one * m_parent.m_targetScaleFactor ) * scaleMultiplier; 

				float fadeIn = m_parent.m_FadeInCurve.Evaluate( 1.0f );
				m_parent.m_mainTitleColor.a = fadeIn;
				m_parent.m_title.color = m_parent.m_mainTitleColor;
				m_parent.m_secondaryColor.a = fadeIn;
				m_parent.m_subtitle.color = m_parent.m_secondaryColor;

				m_parent.m_decal.gameObject.SetActive( true );

				m_parent.m_decalBackground.gameObject.SetActive( true );

				Color bgColor = Color.Lerp( m_parent.m_backgroundColor, m_parent.m_secondaryColor, fadeIn );
				bgColor.a = 1.0f;
				m_parent.m_decalBackgroundMat.color = bgColor;

				if ( m_parent.m_currentFadeData.startFreezeCallback != null )
				{
					m_parent.m_currentFadeData.startFreezeCallback();
					m_parent.m_currentFadeData.startFreezeCallback = null;
				}
			}

			public override void ManualUpdate()
			{
				m_timer += Time.deltaTime;

				// For a FadeIn operation, the component stops updating once the freeze time has
				// elapsed, parking the overlay in Faded until a later request restarts the
				// machine.
				if ( m_timer >= m_duration )
				{
					if ( m_parent.m_currentOperation == FadeOperation.FadeIn )
						m_parent.enabled = false;
				}
			}

			/// <summary>
			/// Never leaves Faded during a FadeIn operation; FullFade and FadeOut move on once the
			/// freeze time has elapsed.
			/// </summary>
			public override bool GetNextState( ref FadeState nextState )
			{
				nextState = FadeState.FadeOut;

				if ( m_parent.m_currentOperation == FadeOperation.FullFade || m_parent.m_currentOperation == FadeOperation.FadeOut )
					return ( m_timer >= m_duration );

				return false;
			}
		}

		private class FadeOutState : FSMState<FadeState>
		{
			private MightyFancyFadeOverlay m_parent;
			public float m_duration = 1.0f;
			private float m_timer;
			private float m_targetScale;

			private const int c_frameWait = 2;  // For some obscur reason Application.LoadLevel happens one frame before the GC init, which means the 1rst update will arrive and send us all the time spent for the switch
			private int nbFrameWaited;

			private bool m_decalBgVisible = true;

			public FadeOutState( MightyFancyFadeOverlay parent )
			{
				m_parent = parent;
				m_duration = m_parent.m_fadeoutDuration;
				// Growth added to the decal's original scale when the scale curve reaches 1.
				m_targetScale = 200.0f;
			}

			public override void Enter()
			{
				m_timer = 0.0f;

				m_parent.enabled = true;

				m_decalBgVisible = true;

				if ( m_parent.m_currentFadeData.startFadeOutCallback != null )
				{
					m_parent.m_currentFadeData.startFadeOutCallback();
					m_parent.m_currentFadeData.startFadeOutCallback = null;
				}

				// Hides the titles and turns off the tips and loading texts before the decal
				// animation starts.
				m_parent.m_title.gameObject.SetActive( false );
				m_parent.m_subtitle.gameObject.SetActive( false);

				m_parent.m_tips.enabled = false;

				m_parent.m_downloadingLabel.enabled = false;
				m_parent.m_downloadingValue.enabled = false;
				m_parent.m_loadingLabel.enabled = false;
				m_parent.m_loadingValue.enabled = false;

				// Restarts the wait, so the first two updates after entering add no time.
				nbFrameWaited = 0;
			}

			public override void ManualUpdate()
			{
				if ( nbFrameWaited < c_frameWait )
				{
					nbFrameWaited++;
					return;
				}
				m_timer += Time.deltaTime;

				float progression = Mathf.Clamp01( m_timer / m_duration );

				// The curve value becomes the alpha of the secondary color, which is then copied
				// to the decal background material.
				float fade = m_parent.m_fadeOutAlphaCurve.Evaluate( progression );
				m_parent.m_secondaryColor.a = fade;

				// The flag makes sure the decal background is deactivated only once, the first
				// time the alpha reaches zero.
				if ( fade <= 0.0f )
				{
					if ( m_decalBgVisible )
					{
						m_parent.m_decalBackground.gameObject.SetActive( false );
						m_decalBgVisible = false;
					}
				}

				Color finalBackgroundColor = m_parent.m_secondaryColor;
				m_parent.m_decalBackgroundMat.color = finalBackgroundColor;

				// Example: a curve value of 0.5 adds 100 on every axis to the decal's original
				// scale.
				float scaleMultiplier = m_parent.m_fadeOutScaleCurve.Evaluate( progression ) * m_targetScale;
				m_parent.m_decal.transform.localScale = m_parent.m_decalOriginalSize + ( Vector3.one * scaleMultiplier );
			}

			/// <summary>
			/// The end callback fires when FadeOut is left for Stopped, and is then cleared.
			/// </summary>
			public override void Exit()
			{
				if ( m_parent.m_currentFadeData.endFadeCallback != null )
				{
					m_parent.m_currentFadeData.endFadeCallback();
					m_parent.m_currentFadeData.endFadeCallback = null;
				}
			}

			public override bool GetNextState( ref FadeState nextState )
			{
				nextState = FadeState.Stopped;
				return ( m_timer >= m_duration );
			}
		}
		#endregion FiniteStateMachine

		private FancyFadeFSM m_FSM;

		#region WorldFade
		[SerializeField] private GameObject m_worldFade;
		#endregion WorldFade

		/// <summary>
		/// Default durations in seconds, replaced only by positive times from fade data.
		/// </summary>
		private float m_fadeInDuration = 1.0f;
		private float m_freezDuration = 1.0f;
		private float m_fadeoutDuration = 1.0f;

		#region Circle
		[SerializeField] [Header( "Circle" ) ] private GameObject m_circle;
		/// <summary>
		/// Set to 400 in Initialize; the circle's full scale is this value times the circle curve
		/// value.
		/// </summary>
		private float m_targetScaleFactor;
		[SerializeField]
		AnimationCurve m_circleAnimationCurve;

		#endregion Circle

		#region Texts
		[Header( "Texts" )]
		[SerializeField]
		Text m_title;
		[SerializeField]
		Text m_subtitle;
		[SerializeField]
		Text m_tips;

		[SerializeField]
		Text m_downloadingLabel;
		[SerializeField]
		Text m_downloadingValue;
		[SerializeField]
		Text m_loadingLabel;
		[SerializeField]
		Text m_loadingValue;

		[SerializeField]
		AnimationCurve m_FadeInCurve;
		#endregion Texts

		#region Decal
		[Header( "Decal" )]
		[SerializeField] 
		GameObject m_decal;
		/// <summary>
		/// Captured in Initialize so that SetupStart and the fade-out scale relative to the decal's
		/// authored size.
		/// </summary>
		private Vector3 m_decalOriginalSize;
		[SerializeField] 
		GameObject m_decalBackground;
		/// <summary>
		/// Material taken from the decal background renderer in Initialize and recolored by every
		/// state.
		/// </summary>
		private Material m_decalBackgroundMat;
		#endregion Decal

		#region Background
		[Header( "Colors" )]
		[SerializeField] 
		private Color m_mainTitleColor = Color.white;
		[SerializeField]
		private Color m_secondaryColor = Color.white;
		[SerializeField]
		private Color m_backgroundColor = Color.white;

		[SerializeField] [Header( "FadeOut" )] private AnimationCurve m_fadeOutAlphaCurve;
		[SerializeField]
		private AnimationCurve m_fadeOutScaleCurve;
		#endregion Background

		public MightyLoadingErrorPopup ErrorPopup
		{
			get { return m_errorPopup; }
		}
		public MightyLoadingDownloadPopup DownLoadPopup
		{
			get { return m_downloadPopup; }
		}

		[SerializeField] MightyLoadingErrorPopup m_errorPopup;
		[SerializeField] MightyLoadingDownloadPopup m_downloadPopup;
		/// <summary>
		/// Read by Faded to decide whether to hold or continue into FadeOut.
		/// </summary>
		private FadeOperation m_currentOperation;

		/// <summary>
		/// Shared by all states; a null passed to StartFade keeps the previous value.
		/// </summary>
		private FancyFadeData m_currentFadeData;

		public Text Title
		{
			get { return m_title; }
		}

		public Text Subtitle
		{
			get { return m_subtitle; }
		}

		public Text Tips
		{
			get { return m_tips; }
		}

		public Text DownloadingLabel
		{
			get { return m_downloadingLabel; }
		}

		public Text DownloadingValue
		{
			get { return m_downloadingValue; }
		}

		public Text LoadingLabel
		{
			get { return m_loadingLabel; }
		}

		public Text LoadingValue
		{
			get { return m_loadingValue; }
		}

		/// <summary>
		/// Each setter writes both the overlay's value and the matching state's copy, because the
		/// states read durations only when they are built.
		/// </summary>
		private float FadeInDuration
		{
			get { return m_fadeInDuration; }
			set { m_fadeInDuration = value; m_FSM.m_fadeIn.m_duration = value; }
		}

		private float FreezDuration
		{
			get { return m_freezDuration; }
			set { m_freezDuration = value; m_FSM.m_faded.m_duration = value; }
		}

		private float FadeOutDuration
		{
			get { return m_fadeoutDuration; }
			set { m_fadeoutDuration = value; m_FSM.m_fadeOut.m_duration = value; }
		}

		/// <summary>
		/// Must run before any request. The target scale is set before the states copy it, and the
		/// decal size and background material are captured before the machine starts in Stopped,
		/// whose Enter calls SetupStart, which uses both.
		/// </summary>
		public void Initialize()
		{
			m_targetScaleFactor = 400.0f;
			m_FSM = new FancyFadeFSM( this );
			m_decalOriginalSize = m_decal.transform.localScale;
			m_decalBackgroundMat = m_decalBackground.GetComponent<Renderer>().material;
			m_FSM.Start( FadeState.Stopped );
		}

		/// <summary>
		/// Returns every visual to its hidden start: circle scaled to zero, titles and decal
		/// hidden, title alphas at zero, background at its base color, decal at its original size.
		/// </summary>
		private void SetupStart()
		{
			m_circle.gameObject.SetActive( false );
			m_circle.transform.localScale = Vector3.zero;
			m_title.gameObject.SetActive( false );
			m_subtitle.gameObject.SetActive( false );
			m_decal.gameObject.SetActive( false );

			m_mainTitleColor.a = 0.0f;
			m_secondaryColor.a = 0.0f;

			m_title.color = m_mainTitleColor;
			m_subtitle.color = m_secondaryColor;

			m_decalBackgroundMat.color = m_backgroundColor;

			m_decal.transform.localScale = m_decalOriginalSize;

			m_tips.enabled = false;
		}

		/// <summary>
		/// Only positive times override durations; zero keeps the previous setting. FadeOut begins
		/// at Faded, so the screen holds for the freeze time before fading out. A null fadeData
		/// relies on data stored by an earlier request.
		/// </summary>
		private void StartFade( FancyFadeData fadeData, FadeOperation fadeOperation )
		{
			if ( fadeData != null )
				m_currentFadeData = fadeData;

			if ( m_currentFadeData.fadeInTime > 0.0f )
			{
				FadeInDuration = m_currentFadeData.fadeInTime;
			}
			if ( m_currentFadeData.freezeTime > 0.0f )
			{
				FreezDuration = m_currentFadeData.freezeTime;
			}
			if ( m_currentFadeData.fadeOutTime > 0.0f )
			{
				FadeOutDuration = m_currentFadeData.fadeOutTime;
			}

			switch ( fadeOperation )
			{
				case FadeOperation.FullFade:
					m_FSM.Start( FadeState.FadeIn );
					break;
				case FadeOperation.FadeIn:
					m_FSM.Start( FadeState.FadeIn );
					break;
				case FadeOperation.FadeOut:
					m_FSM.Start( FadeState.Faded );
					break;
			}
		}

		/// <summary>
		/// Ignores fadeInTime because the machine starts directly in Faded.
		/// </summary>
		private void InstantFade( FancyFadeData fadeData )
		{
			if ( fadeData.freezeTime > 0.0f )
			{
				FreezDuration = fadeData.freezeTime;
			}
			if ( fadeData.fadeOutTime > 0.0f )
			{
				FadeOutDuration = fadeData.fadeOutTime;
			}
			m_FSM.Start( FadeState.Faded );
		}

		/// <summary>
		/// Only stores the data and durations; it changes neither the operation nor the current
		/// state.
		/// </summary>
		public void RequestFullFade( FancyFadeData fadeData )
		{
			m_currentFadeData = fadeData;

			if ( fadeData.fadeInTime > 0.0f )
			{
				FadeInDuration = fadeData.fadeInTime;
			}
			if ( fadeData.freezeTime > 0.0f )
			{
				FreezDuration = fadeData.freezeTime;
			}
			if ( fadeData.fadeOutTime > 0.0f )
			{
				FadeOutDuration = fadeData.fadeOutTime;
			}
		}

		public void RequestFadeIn( FancyFadeData fadeData, string title, string subtitle )
		{
			Title.text = title;
			Subtitle.text = subtitle;

			m_currentOperation = FadeOperation.FadeIn;
			StartFade( fadeData, m_currentOperation );
		}

		public void RequestInstantFaded( FancyFadeData fadeData, string title, string subtitle )
		{
			Title.text = title;
			Subtitle.text = subtitle;

			// Uses the FadeIn operation so it parks in Faded, but snaps there without animating.
			m_currentOperation = FadeOperation.FadeIn;
			m_currentFadeData = fadeData;
			InstantFade( fadeData );
		}

		/// <summary>
		/// Called with no argument, it reuses the fade data and remaining callbacks from the
		/// previous request.
		/// </summary>
		public void RequestFadeOut( FancyFadeData fadeData = null )
		{
			m_currentOperation = FadeOperation.FadeOut;
			StartFade( fadeData, m_currentOperation );
		}

		void Update()
		{
			m_FSM.ManualUpdate();
		}
	}
}
