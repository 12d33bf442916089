/*
 * Keeps, for each activation event, a list of affix upgrade instances, and hands every raised
 * event to the instances registered for it. Plugging an affix picks one of its levels and
 * registers that level's upgrade instance under each of the affix's activation events. Then it
 * calls that instance's OnPlugged. Each Trigger_ method wraps its arguments in a report and
 * broadcasts it to the event's list. The constructor must have filled the dictionary before any
 * plug or trigger, since adding and broadcasting throw for an event that has no list.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// This component maintains a list of AffixUpgrade for every AffixActivationEvent.
    /// When broadcasting an event, all AffixUpgrade under it will have their TryStart method invoked.
    /// They should themselves decide if they should go off or not.
    /// </summary>
    public class AffixEventListenerComponent : CharacterGameComponent
    {
        /// <summary>
        /// Keyed by the int value of AffixActivationEvent. The constructor creates one list per
        /// enum value, so any declared member always finds a list.
        /// </summary>
        private Dictionary<int, List<AffixUpgrade>> m_affixEventListeners = new Dictionary<int, List<AffixUpgrade>>();

        /// <summary>
        /// AddEvent skips a value that is already a key, so enum members that share a numeric value
        /// also share a single list.
        /// </summary>
        public AffixEventListenerComponent(GameCharacter character) : base(character)
        {
            // for every event, a dictionary with a list of listeners
            foreach (AffixActivationEvent affixEvent in Enum.GetValues(typeof(AffixActivationEvent)))
            {
                this.AddEvent(affixEvent);
            }
        }

        /// <summary>
        /// Throws only when the int value has no list, which given the constructor means a value
        /// that is not a declared member, such as a cast of 999. The same listener can be added
        /// more than once, because nothing removes duplicates.
        /// </summary>
        public void AddAffixEventListener(AffixActivationEvent affixEvent, AffixUpgrade listener)
        {
            int container = (int)affixEvent;
            if (!m_affixEventListeners.ContainsKey(container))
            {
                throw new ArgumentOutOfRangeException("Unknown event " + affixEvent);
            }

            m_affixEventListeners[container].Add(listener);
        }

        /// <summary>
        /// Here affixLevel counts from 1. Zero is rejected before the decrement, so the byte cannot
        /// wrap to 255; for example, level 3 becomes index 2 for the overload below.
        /// </summary>
        public void PlugAffix(string affixGUID, byte affixLevel)
        {
            if (affixLevel == 0)
            {
                throw new IndexOutOfRangeException("affixLevel must be strictly positive");
            }

            affixLevel--;
            AffixDefinition affix = AffixDefinition.LoadAffixDefinition(affixGUID);
            PlugAffix(affix, affixLevel);
        }

        /// <summary>
        /// Here affixLevel is a zero-based index into AffixLevels. With three levels, indices 0 to
        /// 2 are valid and 3 throws.
        /// </summary>
        public void PlugAffix(AffixDefinition affix, byte affixLevel)
        {
            if (affix.AffixLevels.Length <= affixLevel)
            {
                throw new IndexOutOfRangeException("affixLevel must be < " + affix.AffixLevels.Length);
            }

            // The upgrade object stored in the definition's array is registered directly; nothing
            // in this method creates a new instance.
            AffixUpgrade affixInstance = affix.AffixLevels[affixLevel];

            AffixActivationEvent[] activationEvents = affix.ActivationEvents;
            // If an event appears twice in ActivationEvents, the instance is added twice and gets
            // TryStart twice for each broadcast of that event.
            foreach (AffixActivationEvent affixEvent in activationEvents)
            {
                this.AddAffixEventListener(affixEvent, affixInstance);
            }

            // Runs after every registration. Because of the `as` cast, it receives null when the
            // character is not a HumanGamePlayer.
            affixInstance.OnPlugged(this.character as HumanGamePlayer);
        }

        public void Trigger_OnLoad()
        {
            // Each trigger returns early when nobody listens, so no report object is allocated for
            // an event with an empty list.
            if (!this.AnyListener(AffixActivationEvent.OnLoad)) return;

            AffixEventReport_Base report = new AffixEventReport_Base(AffixActivationEvent.OnLoad, this.character);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnEnemyHit(GameCharacter enemy)
        {
            if (!this.AnyListener(AffixActivationEvent.OnEnemyHit)) return;

            AffixEventReport_WithEnemy report = new AffixEventReport_WithEnemy(AffixActivationEvent.OnEnemyHit, this.character, enemy);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnComboLastHit(GameCharacter enemy)
        {
            if (!this.AnyListener(AffixActivationEvent.OnComboLastHit)) return;

            AffixEventReport_WithEnemy report = new AffixEventReport_WithEnemy(AffixActivationEvent.OnComboLastHit, this.character, enemy);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnEnemyKilled(GameCharacter enemy)
        {
            if (!this.AnyListener(AffixActivationEvent.OnEnemyKilled)) return;

            AffixEventReport_WithEnemy report = new AffixEventReport_WithEnemy(AffixActivationEvent.OnEnemyKilled, this.character, enemy);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnPlayerHit(GameCharacter enemy)
        {
            if (!this.AnyListener(AffixActivationEvent.OnPlayerHit)) return;

            AffixEventReport_WithEnemy report = new AffixEventReport_WithEnemy(AffixActivationEvent.OnPlayerHit, this.character, enemy);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnPlayerKilled(GameCharacter enemy)
        {
            if (!this.AnyListener(AffixActivationEvent.OnPlayerKilled)) return;

            AffixEventReport_WithEnemy report = new AffixEventReport_WithEnemy(AffixActivationEvent.OnPlayerKilled, this.character, enemy);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnSkillUsed(string skill)
        {
            if (!this.AnyListener(AffixActivationEvent.OnSkillUsed)) return;

            AffixEventReport_OnSkillUsed report = new AffixEventReport_OnSkillUsed(AffixActivationEvent.OnSkillUsed, this.character, skill);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnRevived()
        {
            if (!this.AnyListener(AffixActivationEvent.OnPlayerRevived)) return;

            AffixEventReport_Base report = new AffixEventReport_Base(AffixActivationEvent.OnPlayerRevived, this.character);
            this.BroadcastEventReport(report);
        }

        public void Trigger_OnCollectedDrop(Drop drop)
        {
            if (!this.AnyListener(AffixActivationEvent.OnCollectedDrop)) return;

            AffixEventReport_Base report = new AffixEventReport_Base(AffixActivationEvent.OnCollectedDrop, this.character);
            this.BroadcastEventReport(report);
        }

        private void AddEvent(AffixActivationEvent affixEvent)
        {
            int container = (int)affixEvent;
            if (!m_affixEventListeners.ContainsKey(container))
            {
                m_affixEventListeners.Add(container, new List<AffixUpgrade>());
            }
        }

        /// <summary>
        /// Unlike AddAffixEventListener and BroadcastEventReport, this returns false instead of
        /// throwing when the event has no list.
        /// </summary>
        private bool AnyListener(AffixActivationEvent affixEvent)
        {
            int container = (int)affixEvent;
            if (!m_affixEventListeners.ContainsKey(container))
            {
                return false;
            }

            return m_affixEventListeners[container].Count > 0;
        }

        private void BroadcastEventReport(IBaseAffixEventReport report)
        {
            AffixActivationEvent affixEvent = report.Event;
            int container = (int)affixEvent;
            if (!m_affixEventListeners.ContainsKey(container))
            {
                throw new ArgumentOutOfRangeException("Unknown event " + affixEvent);
            }

            List<AffixUpgrade> listeners = m_affixEventListeners[container];
            // Walks the list from last to first, so the most recently registered upgrade gets the
            // report first. Each upgrade's TryStart decides by itself whether it fires.
            for (int index = listeners.Count - 1; index >= 0; index--)
            {
                listeners[index].TryStart(report);
            }
        }
    }
}
