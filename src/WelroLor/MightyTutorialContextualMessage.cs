/*
 * Drives one contextual tutorial text box whose visibility is animated through an Animator bool,
 * with a queued next text and an optional auto-hide duration. Show either reveals the box with the
 * pending text, swaps the text while a hide is pending, or hides the visible box first. In that
 * last case the Hide-complete notifier calls Show again, so the queued text appears afterwards.
 * Animator state notifiers set the transition flags on state entry and completion, and the
 * countdown starts only once the Show animation finishes. The owner must call ManualUpdate for the
 * timer to advance, and it counts in unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(Animator))]
	public sealed class MightyTutorialContextualMessage : MonoBehaviourExtended
	{
        private static int ANIMATOR_HASH_IS_VISIBLE = Animator.StringToHash("IsVisible");

        private const string ANIMATOR_STATE_SHOW = "Show";
        private const string ANIMATOR_STATE_HIDE = "Hide";

        private Animator m_animator;
        [SerializeField] private Text m_message;
        private float m_timer;
        private float m_timerLatest;
        private string m_text;
        private bool m_isTransitionRequested;
        private bool m_isTransitionInProgress;

        private bool IsVisible
        {
            get { return m_animator.GetBool(ANIMATOR_HASH_IS_VISIBLE); }
            set
            {
                // The getter runs before SetBool, so it compares against the old value: on a
                // visible box with no pending request, setting false marks a request; setting any
                // value again before the Hide state is entered flips the flag back to false.
                m_isTransitionRequested = !m_isTransitionRequested && !(IsVisible == value);
                m_animator.SetBool(ANIMATOR_HASH_IS_VISIBLE, value);
            }
        }

        public string NextMessage
        {
            set { m_text = value; }
        }

        private bool HasMessage
        {
            // Null means nothing is queued, and SetMessage consumes the text by nulling it.
            get { return m_text != null; }
        }

		private void Awake ()
		{
            m_animator = GetComponent<Animator>();
            InitializeAnimatorStateNotifiers();
		}

        private void InitializeAnimatorStateNotifiers()
        {
            InitializeAnimatorStateEnterNotifiers();
            InitializeAnimatorStateCompleteNotifiers();
        }

        private void InitializeAnimatorStateEnterNotifiers()
        {
            // Notifiers are matched to handlers by animator state name, and names other than Show
            // and Hide are left unwired.
            var notifiers = m_animator.GetBehaviours<StateEnterNotifier>();
            foreach (var notifier in notifiers)
            {
                switch (notifier.StateName)
                {
                    case ANIMATOR_STATE_SHOW:
                        notifier.StateEnterFct = NoticeShowStart;
                        break;
                    case ANIMATOR_STATE_HIDE:
                        notifier.StateEnterFct = NoticeHideStart;
                        break;
                    default:
                        break;
                }
            }
        }

        private void InitializeAnimatorStateCompleteNotifiers()
        {
            var notifiers = m_animator.GetBehaviours<StateCompleteNotifier>();
            foreach (var notifier in notifiers)
            {
                switch (notifier.StateName)
                {
                    case ANIMATOR_STATE_SHOW:
                        notifier.StateCompleteFct = NoticeShowComplete;
                        break;
                    case ANIMATOR_STATE_HIDE:
                        notifier.StateCompleteFct = NoticeHideComplete;
                        break;
                    default:
                        break;
                }
            }
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            UpdateTimer();
        }

        public void ShowAgain(float duration = 0f)
        {
            // Re-queues the text currently displayed, so it can go through the normal Show path
            // again.
            NextMessage = m_message.text;
            Show(duration);
        }

        public void Show(float duration = 0f)
        {
            if (!HasMessage)
            {
                return;
            }

            if (IsVisible)
            {
                // While a hide is already requested, the text is swapped directly; otherwise the
                // box is hidden first, and the hide completion re-enters Show with the queued
                // text.
                if (m_isTransitionRequested)
                {
                    SetMessage();
                }
                else
                {
                    Hide();
                }
            }
            else if (!m_isTransitionRequested && !m_isTransitionInProgress)
            {
                // Hide completion deactivates the GameObject, so it is reactivated before the
                // Animator is driven.
                gameObject.SetActive(true);
                InitializeAnimatorStateEnterNotifiers();
                SetMessage();
                IsVisible = true;
            }

            // The duration is only stored as pending and any running countdown is stopped;
            // TryStartTimer moves it into m_timer when the Show animation completes, and 0 means
            // the box stays until hidden.
            m_timerLatest = duration;
            m_timer = 0f;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void Attach()
        {
            Attach(SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.transform.root);
        }

        public void Attach(Transform parent)
        {
            transform.SetParent(parent, false);
        }

        public void Detach()
        {
            transform.SetParent(SingletonMonoBehaviour<MightyTutorialManager>.Instance.transform, false);
        }

        public void ReplaceText(string text)
        {
            m_text = text;
            SetMessage();
        }

        private void SetMessage()
        {
            m_message.text = m_text;
            // Consuming the text makes later Show calls do nothing until a new message is queued.
            m_text = null;
        }

        private void TryStartTimer()
        {
            if (IsVisible)
            {
                m_timer = m_timerLatest;
                m_timerLatest = 0f;
            }
        }

        private void UpdateTimer()
        {
            // With m_timer 3 and a 0.5 s frame, the timer becomes 2.5; from 0.2 it clamps to 0,
            // and because the previous value was above 0, Hide fires once; on later frames m_timer
            // is already 0, so nothing repeats.
            float timer = Mathf.Max(0f, m_timer - Time.unscaledDeltaTime);

            if (timer == 0f && m_timer > 0f && IsVisible)
            {
                Hide();
            }

            m_timer = timer;
        }

        private void NoticeShowStart()
        {
            // The Show-complete notifiers are wired each time the Show state is entered.
            InitializeAnimatorStateCompleteNotifiers();
            NoticeTransitionStart();
        }

        private void NoticeHideStart()
        {
            NoticeTransitionStart();
        }

        private void NoticeTransitionStart()
        {
            m_isTransitionRequested = false;
            m_isTransitionInProgress = true;
        }

        private void NoticeShowComplete()
        {
            NoticeTransitionComplete();
            TryStartTimer();
        }

        private void NoticeHideComplete()
        {
            // Re-showing with the pending duration displays any queued text; with nothing queued,
            // Show returns early and the box stays hidden.
            gameObject.SetActive(false);
            NoticeTransitionComplete();
            Show(m_timerLatest);
        }

        private void NoticeTransitionComplete()
        {
            m_isTransitionInProgress = false;
        }
	}
}
