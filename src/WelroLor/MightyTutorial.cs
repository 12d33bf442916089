/*
 * Base type for tutorials, and the pooled overlay button they use. Each tutorial owns a finite
 * state machine that its subclass builds in the constructor. The manager drives that machine
 * through ManualUpdate, and the tutorial ends by asking the manager to record completion and start
 * the next primary tutorial. The button wraps a Unity Button, a CanvasGroup and a child particle
 * renderer. The manager hands the button out, reparents it over a target and returns it to its
 * pool, resetting the click handler each time.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// The tutorial management class, use to handle any tutorial in the application.
	/// Each tutorial will inherit from it.
	/// </summary>
	public abstract class MightyTutorial
    {
        protected MightyTutorialManager m_managerReference;
        public MightyTutorialManager TutorialManager { get { return m_managerReference; } }

        protected FlexibleFSM m_FSM;

        /// <summary>
        /// CreateFSM is called from this constructor, so a subclass override runs before that
        /// subclass's own constructor body. The override can rely only on field initializers and
        /// the arguments, not on state set later.
        /// </summary>
        public MightyTutorial(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
        {
            m_managerReference = managerReference;
            m_FSM = CreateFSM(shouldSkipSceneInitilizationWaiting);
        }

        public void ManualUpdate()
        {
            m_FSM.ManualUpdate();
        }

		/// <summary>
		/// Start the tutorial.
		/// </summary>
        public void Start()
        {
            m_FSM.Start();
        }

        public abstract bool IsPrimaryTutorial();
        public abstract bool IsTutorialReady();
        public abstract int GetTutorialId();

		/// <summary>
		/// Factory method that's build the specified tutorial Finite State Machine.
		/// </summary>
		/// <returns>The FS.</returns>
		/// <param name="shouldSkipSceneInitilizationWaiting">If set to <c>true</c> is should skip scene initilization waiting.</param>
        protected abstract FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting);

        /// <summary>
        /// Order matters here. The manager first records completion and clears its current
        /// tutorial, so StartNextTutorial asks the progression for the next unfinished primary
        /// tutorial rather than this one again.
        /// </summary>
        protected void CompleteTutorial()
        {
            m_managerReference.CompleteTutorial();
            m_managerReference.StartNextTutorial();
        }
    }

	/// <summary>
	/// A class to manage the tutorial buttons.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup), typeof(Button))]
    public sealed class MightyTutorialButton : MonoBehaviourExtended
    {
        private Button m_button;

        public Button.ButtonClickedEvent ButtonClickedEvent { get { return this.m_button.onClick; } }

        private ParticleSystemRenderer m_buttonParticlesRenderer;
        private CanvasGroup m_canvasGroup;

        public Action<MightyTutorialButton> onButtonClick;

        /// <summary>
        /// GetComponentInChildren also searches this object itself. The particle renderer starts
        /// disabled, so particles show only after Activate.
        /// </summary>
        private void Awake()
        {
            this.m_button = this.GetComponent<Button>();
            this.m_canvasGroup = this.GetComponent<CanvasGroup>();

            ParticleSystem ps = this.GetComponentInChildren<ParticleSystem>();
            ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
            this.m_buttonParticlesRenderer = renderer;
            this.m_buttonParticlesRenderer.enabled = false;

            this.ResetEventHandlers();
        }

        public void Attach(Transform button)
        {
            this.transform.SetParent(button, false);
        }

        public void AttachTo3D(Transform canvas, Vector2 anchorMin2D, Vector2 anchorMax2D)
        {
            RectTransform rt = (RectTransform)this.transform;
            rt.anchorMin = anchorMin2D;
            rt.anchorMax = anchorMax2D;
            
            this.transform.SetParent(canvas, false);
        }

        /// <summary>
        /// Restores the full-stretch anchors (0,0)-(1,1) that AttachTo3D may have changed, and
        /// parks the button under the manager object.
        /// </summary>
        public void Detach()
        {
            RectTransform rt = (RectTransform)this.transform;
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);

            this.transform.SetParent(MightyTutorialManager.Instance.transform, false);
        }

        /// <summary>
        /// Activate makes the button catch input through blocksRaycasts and shows its particles.
        /// Deactivate undoes both, while Hide only stops the particles and leaves raycast blocking
        /// as it was.
        /// </summary>
        public void Activate()
        {
            this.m_canvasGroup.blocksRaycasts = true;
            this.m_buttonParticlesRenderer.enabled = true;
        }

        public void Deactivate()
        {
            this.m_canvasGroup.blocksRaycasts = false;
            this.m_buttonParticlesRenderer.enabled = false;
        }

        public void Hide()
        {
            this.m_buttonParticlesRenderer.enabled = false;
        }

        /// <summary>
        /// Wires the chain onClick → parameterless OnButtonClick_Base → onButtonClick → the no-op
        /// overload that takes the button. AddListener binds the parameterless overload, and the
        /// Action field binds the one-parameter overload. Callers replace onButtonClick to react to
        /// clicks. Calling this again drops any listeners that were added directly on onClick.
        /// </summary>
        public void ResetEventHandlers()
        {
            this.ButtonClickedEvent.RemoveAllListeners();
            this.ButtonClickedEvent.AddListener(this.OnButtonClick_Base);

            this.onButtonClick = this.OnButtonClick_Base;
        }

        private void OnButtonClick_Base()
        {
            this.onButtonClick(this);
        }

        private void OnButtonClick_Base(MightyTutorialButton mightyTutorialButton)
        {

        }
    }
}
