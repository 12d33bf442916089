/*
 * A collectible that runs a MightyAction on the character who picks it up and plays it out over
 * game time. While it is out of the pool it registers with CollectibleManager, which calls
 * ManualUpdate each frame. Collect starts the action only when the collector has a GameCharacter
 * and action data exists. ManualUpdate then advances m_ActionTime up to the action's custom
 * duration and feeds the normalized progress to the action. IsCollectVFXPlaying reports playing
 * until that time is reached.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class EffectiveCollectible : Collectible
    {
        [SerializeField]
        private MightyActionData m_ActionData;
        private MightyAction m_Action;
        private bool m_IsActionStarted;
        private float m_ActionTime;
        private ushort m_CharacterId;

        public float m_AutoCollectThresholdTimer;

        protected override void Awake()
        {
            base.Awake();
            // The auto-collect threshold is set once per instance from the serialized value and is
            // not changed on Reset.
            FSM.SetAutoCollectThresholdTimer(m_AutoCollectThresholdTimer);
            if (m_ActionData != null)
            {
                // One action instance is built per collectible and reused each time the
                // collectible comes back from the pool.
                m_Action = new MightyAction(m_ActionData);
            }
        }

        public override void Reset(Vector3 position, Vector3 destination)
        {
            // The action progress is cleared before reuse, so a recycled collectible never resumes
            // an old action.
            m_IsActionStarted = false;
            m_ActionTime = 0f;
            base.Reset(position, destination);
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            WelroLorSystem.Instance.CollectibleManager.RegisterCollectible(this);
        }

        public override void OnReturnToPool(bool populating)
        {
            if (!populating)
            {
                WelroLorSystem.Instance.CollectibleManager.UnregisterCollectible(this);
            }
            m_IsActionStarted = false;
            m_CharacterId = 0;
            base.OnReturnToPool(populating);
        }

        public override void Collect()
        {
            base.Collect();
            // The collector may not be a GameCharacter; in that case the pickup is collected but
            // no action runs.
            GameCharacter character = FSM.CollectorTransform.gameObject.GetComponent<GameCharacter>();
            if (character != null && m_Action != null)
            {
                StartAction(character);
            }
        }

        /// <summary>
        /// The gatherer is always the human player, whoever is nearby.
        /// </summary>
        public override Transform GetGatherer()
        {
            return WelroLorEntitiesManager.Instance.HumanPlayer.transform;
        }

        public override bool IsCollectVFXPlaying()
        {
            if (base.IsCollectVFXPlaying())
            {
                return true;
            }

            // Without action data there is no action effect to wait for.
            if (m_Action == null || m_Action.ActionEffect.m_effectVfx == null)
            {
                return false;
            }

            // The action still counts as playing while time is below the duration; with a 2 s
            // duration and 0.5 s elapsed this returns true.
            return m_ActionTime < m_Action.AnimationCustomDuration;
        }

        private void StartAction(GameCharacter character)
        {
            // Only the id is kept. ManualUpdate looks the character up again each frame, so it can
            // see when the character is gone.
            m_CharacterId = character.GetCharacterId();
            m_Action.Initialize(character);
            bool isFollowingTarget;
            m_Action.StartAction(character, out isFollowingTarget);
            m_IsActionStarted = true;
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            if (!m_IsActionStarted)
            {
                return;
            }

            GameCharacter character = WelroLorEntitiesManager.Instance.GetCharacter(m_CharacterId);
            if (character == null)
            {
                // When the character is gone, the time jumps to the full duration so that
                // IsCollectVFXPlaying stops reporting the effect.
                m_ActionTime = m_Action.AnimationCustomDuration;
                m_IsActionStarted = false;
                return;
            }

            // Time is clamped to the duration. With a duration of 1.0, 0.95 elapsed and a delta of
            // 0.1, the time becomes 1.0 and the action receives progress 1.0. The division needs a
            // non-zero duration.
            m_ActionTime = Mathf.Min(m_Action.AnimationCustomDuration, m_ActionTime + TimeManager.GameDeltaTime);
            m_Action.OnNormalizedTimeUpdate(m_ActionTime / m_Action.AnimationCustomDuration, character);
        }
    }
}
