/*
 * Top-level in-game UI. On Awake it finds its Animator and Canvas in parents and its thumb handler
 * and game canvas in children, then it forwards initialization, reset, per-frame updates and
 * effect toggles to them.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class InGameUI : MonoBehaviourExtended
    {
        private Animator m_transitioner;
        private ThumbHandler m_thumbHandler;
        private Canvas m_ingameCanvas;

        private GameCanvas m_GameCanvas;
        public GameCanvas GameCanvas
        {
            get { return m_GameCanvas; }
        }

        [SerializeField]
        private StoryReviveUI m_reviveUI;

        private void Awake()
        {
            m_transitioner = GetComponentInParent<Animator>();
            m_ingameCanvas = GetComponentInParent<Canvas>();
            m_thumbHandler = GetComponentInChildren<ThumbHandler>();
            // Passing true also finds a GameCanvas on an inactive object.
            m_GameCanvas = GetComponentInChildren<GameCanvas>(true);
        }

        private void Start()
        {
		    // Runs in Start so it can use the canvas reference found in Awake.
		    m_thumbHandler.Initialize(m_ingameCanvas);
        }

        public void Initialize()
        {
            m_GameCanvas.Initialize();
        }

        public void ResetGUI()
		{
			m_GameCanvas.ResetGUI();
		}

        // Allows to point out a certain graphic layer
        // default layer index = 0
        public void SendUIMessage(string message, int layer = 0)
        {
            // The message is both a trigger name and a state name: the trigger is set only when
            // that layer is not already in that state, so repeated messages do not leave a pending
            // trigger behind.
            if (!m_transitioner.GetCurrentAnimatorStateInfo(layer).IsName(message))
            {
                m_transitioner.SetTrigger(message);
            }
        }

        public override void ManualUpdate()
        {
            m_thumbHandler.ManualUpdate();
            m_GameCanvas.ManualUpdate();
        }



        public void ShowHudEffects()
        {
            m_GameCanvas.ShowEffects();
        }

        public void HideHudEffects()
        {
            m_GameCanvas.HideEffects();
        }

        public void SetStoryReviveUI()
        {
            m_reviveUI.SetReviveButtonInteractable();
        }
    }
}
