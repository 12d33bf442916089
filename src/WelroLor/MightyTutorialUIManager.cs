/*
 * Tutorial in-game UI: it plays animator-driven lessons for movement, attack, skill and dodge,
 * hides or lifts skill buttons over an overlay, and places a tap pointer on a skill. During the
 * movement lesson the real thumb handler is removed from ControlManager and fed synthetic inputs
 * with id -2, placed at an animated pointer's screen position. Meanwhile this class, registered as
 * an IControllable in Start, records the player's first press and latest move. That lets
 * StopMovementTutorialAnimation hand an ongoing gesture back to the thumb handler. Revives here
 * cost nothing, and the revive count is zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(Animator))]
    public sealed class MightyTutorialUIManager : MightyUIManager, IControllable
    {
        #region Animator

        /// <summary>
        /// Hashed once per type, so triggers and bools are set by int id instead of hashing a
        /// string on every call.
        /// </summary>
        private static int ANIMATOR_MOVEMENT = Animator.StringToHash("Movement");
        private static int ANIMATOR_ATTACK = Animator.StringToHash("Attack");
        private static int ANIMATOR_SKILL = Animator.StringToHash("Skill");
        private static int ANIMATOR_SKILL_FORCED = Animator.StringToHash("SkillForced");
        private static int ANIMATOR_DODGE = Animator.StringToHash("Dodge");
        private static int ANIMATOR_ABORT = Animator.StringToHash("Abort");
        private static int ANIMATOR_IS_INPUT_AREA_VISIBLE = Animator.StringToHash("IsInputAreaVisible");

        #endregion

        #region UI messages

        private const string UI_MSG_TUTORIAL_INTRO = "TutorialIntroduction";

        #endregion


        #region Animator

        private Animator m_tutorialAnimator;

        #endregion


        #region Skill buttons

        private SkillButtonGroup m_skillButtonGroup;
        /// <summary>
        /// Found in Start, not Awake, and hidden there through the added CanvasGroup until
        /// RestoreSkillButtonVisibility.
        /// </summary>
        private CanvasGroup m_skillButtonGroupCanvas;

        #endregion


        #region Tutorial mode specific UI elements

        private TutorialIntroductionUI m_tutorialIntroductionUI;

		#endregion

		#region Ingame contextuel message

		[SerializeField]
		private GameObject m_gameContextualMessagePrefab;
		private MightyTutorialContextualMessage m_gameContextualMessage;

		#endregion

		#region UI Elements

		[Header("UI Elements")]
		[SerializeField] private Button m_pauseButton;

		#endregion


		#region Input

		[SerializeField]
		private ThumbHandler m_thumbHandler;
		[SerializeField]
		private RectTransform m_thumbHandlerPointer;
		[SerializeField]
		private RectTransform m_tapPointer;
		private ParticleSystem m_tapPointerParticles;
		[SerializeField]
		private Image m_inputArea;
		private Animator m_inputAreaAnimator;
		
		#endregion


		#region UI prefabs

		[Header("UI Prefabs")]
		[SerializeField]
		private Color m_tutorialThumbColor = Color.white;

		#endregion


        #region Core elements

        [Header("Core Elements")]
        [SerializeField]
        private Text m_revivePriceText;

        #endregion


        #region Sampling notifier (delegated)

        /// <summary>
        /// Public so another component can replace it. It starts as the no-op
        /// NoticeInputPosition_Base set in Awake, and it receives the position of every tracked
        /// press, move and release and of any hold.
        /// </summary>
        public System.Action<Vector2> m_onInputPositionRefresh;

        public System.Action<Vector2> NoticeInputPosition { get { return m_onInputPositionRefresh; } }

        #endregion


        #region Screen conversion

        /// <summary>
        /// Factor to adapt the screen position to the canvas scale
        /// </summary>
        private Vector2 m_screenToCanvasFactor = Vector2.one;

        /// <summary>
        /// Multiplying a screen position by this per-axis factor gives canvas units; it is computed
        /// once in Start.
        /// </summary>
        public Vector2 ScreenToCanvasFactor { get { return m_screenToCanvasFactor; } }

        public Vector2 CanvasSize { get { return ScreenSizeCanvas.transform.GetRectTransform().sizeDelta; } }

        #endregion


        #region Inputs

        /// <summary>
        /// int.MinValue means no input is tracked; otherwise this holds the id of the captured
        /// press. The float.MinValue times likewise mean no press or move recorded.
        /// </summary>
        private int m_inputId = int.MinValue;
        private Vector2 m_inputPosition_Pressed = Vector2.zero;
        private Vector2 m_inputPosition_Moved = Vector2.zero;
        private float m_inputTime_Pressed = float.MinValue;
        private float m_inputTime_Moved = float.MinValue;

        #endregion


        #region Instantiation

        /// <summary>
        /// The contextual message is instantiated and attached to ScreenSizeCanvas here, and the
        /// input callback is assigned before any input notification can arrive.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

			m_tutorialIntroductionUI = m_gameUI.GetComponentInChildren<TutorialIntroductionUI>();
            m_tutorialAnimator = GetComponent<Animator>();


            m_tapPointerParticles = m_tapPointer.GetComponent<ParticleSystem>();
            var messageObject = Instantiate(m_gameContextualMessagePrefab);
			m_gameContextualMessage = messageObject.GetComponent<MightyTutorialContextualMessage>();
			m_gameContextualMessage.Attach(ScreenSizeCanvas.transform);

            m_inputAreaAnimator = m_inputArea.GetComponent<Animator>();
            m_onInputPositionRefresh = NoticeInputPosition_Base;
        }

        protected override void Start()
        {
            // Canvas size divided by screen size on each axis: a 1080x1920 canvas on a 540x960
            // screen gives (2, 2). This is computed before base.Start.
            m_screenToCanvasFactor = Vector2.Scale(CanvasSize, new Vector2(1f / Screen.width, 1f / Screen.height));
            
            base.Start();

            m_skillButtonGroup = m_gameUI.GetComponentInChildren<SkillButtonGroup>();
            // The added CanvasGroup hides the skill buttons with alpha 0 and lets touches pass
            // through until RestoreSkillButtonVisibility.
            m_skillButtonGroupCanvas = m_skillButtonGroup.gameObject.AddComponent<CanvasGroup>();
            m_skillButtonGroupCanvas.blocksRaycasts = false;
            m_skillButtonGroupCanvas.alpha = 0;

            // Registers this manager to receive input through the IControllable methods below.
            Singleton<ControlManager>.Instance.AddControllable(this);
        }

        #endregion

        public override void StartRevive()
        {
            base.StartRevive();
            // Written after base.StartRevive, so it replaces any price text the base set.
            m_revivePriceText.text = "FREE";
        }

        public void StartTutorialIntroduction()
        {
            m_tutorialIntroductionUI.ShowIntroduction();
            m_tutorialIntroductionUI.EnableIntroduction();

        }

        public void RestoreSkillButtonVisibility()
        {
            m_skillButtonGroupCanvas.blocksRaycasts = true;
            m_skillButtonGroupCanvas.alpha = 1;
        }

        public void RefreshSkillButtons()
        {
            // Empty skill slots are skipped; only filled buttons get QuickRefresh.
            for (int i = 0; i < m_skillButtonGroup.SkillButtons.Length; i++)
            {
                if (!m_skillButtonGroup.SkillButtons[i].IsEmpty)
                {
                    m_skillButtonGroup.SkillButtons[i].QuickRefresh();
                }
            }
        }

        public void PositionSkillButtonOverOverlay(int skillIndex)
        {
            // A nested Canvas with overrideSorting and sortingOrder 1 draws this button above its
            // parent canvas's content. The added GraphicRaycaster lets it still take clicks under
            // its own canvas. RestoreSkillButtonPosition removes both.
            var canvas = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = 1;
            m_skillButtonGroup.SkillButtons[skillIndex].gameObject.AddComponent<GraphicRaycaster>();
        }

        public void RestoreSkillButtonPosition(int skillIndex)
        {
            // The GraphicRaycaster, which requires a Canvas, is destroyed before the Canvas.
            // Object.Destroy takes effect at the end of the frame.
            GraphicRaycaster graphicRayCaster = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.GetComponent<GraphicRaycaster>();
            GameObject.Destroy(graphicRayCaster);

            Canvas canvas = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.GetComponent<Canvas>();

		    GameObject.Destroy(canvas);
        }

        public void SetTapPointerOnSkill(int skillIndex)
        {
            var skillButtonTransform = m_skillButtonGroup.SkillButtons[skillIndex].transform as RectTransform;
            // Copies the button's world position, so the pointer lands on the button whatever the
            // two parents' layouts are.
            m_tapPointer.position = skillButtonTransform.position;
        }

        public void UpdateTapPointerAnimation()
        {
            // Steps the particle system's playback time by hand with TimeManager.GUIDeltaTime; the
            // pointer only animates while something calls this each frame.
            m_tapPointerParticles.time += TimeManager.GUIDeltaTime;
        }

        #region Tutorial animation

        /// <summary>
        /// Tints the thumb and takes it out of ControlManager, so the player's touches stop
        /// reaching it. Only the -2 inputs below drive it until StopMovementTutorialAnimation
        /// restores control.
        /// </summary>
        public void StartMovementTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_MOVEMENT);
            m_thumbHandler.SetColor(m_tutorialThumbColor);

            PreventThumbHandlerControl();
        }

        /// <summary>
        /// Unlike the movement lesson, the thumb handler stays under player control here.
        /// </summary>
        public void StartAttackTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_ATTACK);
            m_thumbHandler.SetColor(m_tutorialThumbColor);
        }

        public void StartSkillTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_SKILL);
        }

        public void StartSkillForcedTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_SKILL_FORCED);
        }

        public void StartDodgeTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_DODGE);
        }

        /// <summary>
        /// Restores control and clears the handler, then replays the recorded press and, if one was
        /// recorded, the last move, so a finger already down keeps steering. Example: a press at
        /// (100, 200) then a move to (140, 200) during the lesson become NotifyInputPressed at
        /// (100, 200) and NotifyInputMoved at (140, 200).
        /// </summary>
        public void StopMovementTutorialAnimation()
        {
            StopTutorialAnimation();

            RestoreThumbHandlerControl();

            m_thumbHandler.ResetInputs();
            if (m_inputId != int.MinValue)
            {
                m_thumbHandler.NotifyInputPressed(m_inputId, m_inputPosition_Pressed, m_inputTime_Pressed);
                if (m_inputTime_Moved != float.MinValue)
                {
                    m_thumbHandler.NotifyInputMoved(m_inputId, m_inputPosition_Moved, m_inputTime_Moved);
                }
            }
        }

        /// <summary>
        /// Restores the thumb colour and fires the Abort trigger for whichever lesson is playing;
        /// StopMovementTutorialAnimation calls this first.
        /// </summary>
        public void StopTutorialAnimation()
        {
            m_thumbHandler.RestoreColor();

            m_tutorialAnimator.SetTrigger(ANIMATOR_ABORT);
        }

        /// <summary>
        /// Id -2 marks synthetic input from the animated pointer; clearing the handler first drops
        /// any earlier input before the new press.
        /// </summary>
        public void PressThumbHandler()
        {
            m_thumbHandler.ResetInputs();
            m_thumbHandler.NotifyInputPressed(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        public void ReleaseThumbHandler()
        {
            m_thumbHandler.NotifyInputReleased(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
            
        }

        public void StartMoveThumbHandler()
        {
            m_thumbHandler.ResetInputs();
            m_thumbHandler.NotifyInputPressed(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        public void MoveThumbHandler()
        {
            m_thumbHandler.NotifyInputMoved(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        public void StopMoveThumbHandler()
        {
            m_thumbHandler.NotifyInputReleased(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        /// <summary>
        /// Converts the pointer's world position to screen space with the first Camera found under
        /// this object, searched on every call.
        /// </summary>
        private Vector2 GetThumbHandlerPointerScreenPosition()
        {
            return RectTransformUtility.WorldToScreenPoint(GetComponentInChildren<Camera>(), m_thumbHandlerPointer.position);
        }

        #endregion


        #region Input handling

        private void RestoreThumbHandlerControl()
        {
            Singleton<ControlManager>.Instance.AddControllable(m_thumbHandler);
        }

        /// <summary>
        /// Inputs are cleared before removal, so the handler keeps no half-finished touch while it
        /// is cut off.
        /// </summary>
        private void PreventThumbHandlerControl()
        {
            m_thumbHandler.ResetInputs();
            Singleton<ControlManager>.Instance.RemoveControllable(m_thumbHandler);
        }

        #endregion


        #region Input zone animation

        public void ShowInputArea()
        {
            m_inputAreaAnimator.SetBool(ANIMATOR_IS_INPUT_AREA_VISIBLE, true);
        }
        public void HideInputArea()
        {
            m_inputAreaAnimator.SetBool(ANIMATOR_IS_INPUT_AREA_VISIBLE, false);
        }

        #endregion


        #region IControllable interface

        public bool IgnoreUI { get { return false; } }

        #region Listeners

        public void ResetInputs()
        {
            m_inputId = int.MinValue;
            m_inputPosition_Pressed = Vector2.zero;
            m_inputPosition_Moved = Vector2.zero;
            m_inputTime_Pressed = float.MinValue;
            m_inputTime_Moved = float.MinValue;
        }

        /// <summary>
        /// Only the first press is captured. Later presses with any id are ignored until a matching
        /// release or ResetInputs sets m_inputId back to int.MinValue.
        /// </summary>
        public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            if (m_inputId == int.MinValue)
            {
                m_inputId = inputId;
                m_inputPosition_Pressed = position;
                m_inputTime_Pressed = timeStamp;

                NoticeInputPosition(position);
            }
        }

        /// <summary>
        /// Forwards held positions for any input id, unlike move and release, which require the
        /// tracked id.
        /// </summary>
        public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
            NoticeInputPosition(position);
        }

        public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
            if (m_inputId == inputId)
            {
                m_inputPosition_Moved = position;
                m_inputTime_Moved = timeStamp;

                NoticeInputPosition(position);
            }
        }

        /// <summary>
        /// Clears the tracked state before notifying, so the released position is reported but not
        /// stored.
        /// </summary>
        public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            if (m_inputId == inputId)
            {
                ResetInputs();
                NoticeInputPosition(position);
            }
        }

        #endregion

        #region Sampling notifier (delegates)

        private void NoticeInputPosition_Base(Vector2 position)
        {
            // Do nothing!
        }

        #endregion

        #endregion


        public override int GetReviveCount()
        {
            return 0;
        }

        public void ShowInputMessage()
        {
            m_gameContextualMessage.ShowAgain(0);
        }

        public void HideInputMessage()
        {
            m_gameContextualMessage.Hide();
        }

		/// <summary>
		/// Closing the introduction goes through the game's StopTutorialIntroduction, which starts
		/// the initial floor intro.
		/// </summary>
		public void TutorialIntroductionButtonPressed()
		{
			GameMenuAudio.PlayButtonReleased(false);
			m_tutorialIntroductionUI.HideIntroduction();
			MightyTutorialGame.StopTutorialIntroduction();
		}


        #region UI interactions

        /// <summary>
        /// Toggles only the Button component; its GameObject and graphics are left as they are.
        /// </summary>
        public void EnablePauseButton()
        {
            m_pauseButton.enabled = true;
        }

        public void DisablePauseButton()
        {
            m_pauseButton.enabled = false;
        }

        #endregion

        private MightyTutorialGame MightyTutorialGame
        {
            // Null when the current game singleton is not a MightyTutorialGame.
            get { return SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame; }
        }
    }
}
