/*
 * Pairs a character action with a skill index and forwards the action's cooldown, effect-progress
 * and activity notifications to indexed watchers, so one listener can tell which skill changed.
 * Initialize must run before the notifications flow, because it registers this skill's methods as
 * the action's single watchers, replacing any set earlier. Each indexed watcher slot also holds
 * one delegate, which is checked for null before being invoked.
 */
using System;

namespace WelroLor
{
    public class MightySkill
    {
        public MightySkill(MightyCharacterAction action)
        {
            m_SkillAction = action;
        }

        public MightyCharacterAction SkillAction
        {
            get { return m_SkillAction; }
        }
        
        /// <summary>
        /// Without a skillIndex, the index is Int32.MinValue. The action is initialized before the
        /// watchers are hooked up.
        /// </summary>
        public void Initialize(GameCharacter character, int skillIndex = Int32.MinValue)
        {
            m_SkillAction.Initialize(character);
            m_SkillAction.RegisterActionCooldownProgressWatcher(NoticeActionCooldownProgressChanged);
            m_SkillAction.RegisterActionEffectProgressWatcher(NoticeActionEffectProgressChanged);
            m_SkillAction.RegisterActionActivityWatcher(NoticeActionActivityChanged);
            // The index is stored after registration. Callbacks raised during this call would
            // still use the previous index, which is 0 on the first call.
            m_SkillIndex = skillIndex;
        }

        public void RegisterIndexedSkillCooldownProgressWatcher(OnIndexedSkillCooldownProgressChanged onIndexedSkillCooldownProgressChanged)
        {
            // Replaces any earlier watcher.
            m_OnIndexedSkillCooldownProgressChanged = onIndexedSkillCooldownProgressChanged;
        }
        
        protected void NoticeActionCooldownProgressChanged()
        {
            if (m_OnIndexedSkillCooldownProgressChanged != null)
            {
                m_OnIndexedSkillCooldownProgressChanged.Invoke(m_SkillIndex);
            }
        }

        public void RegisterIndexedSkillEffectProgressWatcher(OnIndexedSkillEffectProgressChanged onIndexedSkillEffectProgressChanged)
        {
            m_OnIndexedSkillEffectProgressChanged = onIndexedSkillEffectProgressChanged;
        }
        
        protected void NoticeActionEffectProgressChanged(bool isActive, float progress)
        {
            if (m_OnIndexedSkillEffectProgressChanged != null)
            {
                m_OnIndexedSkillEffectProgressChanged.Invoke(m_SkillIndex, isActive, progress);
            }
        }

        public void RegisterIndexedSkillActivityWatcher(OnIndexedSkillActivityChanged onIndexedSkillActivityChanged)
        {
            m_OnIndexedSkillActivityChanged = onIndexedSkillActivityChanged;
        }
        
        protected void NoticeActionActivityChanged(bool isActive)
        {
            if (m_OnIndexedSkillActivityChanged != null)
            {
                m_OnIndexedSkillActivityChanged.Invoke(m_SkillIndex, isActive);
            }
        }
        
        private int m_SkillIndex;
        private MightyCharacterAction m_SkillAction;
        
        
        protected OnIndexedSkillCooldownProgressChanged m_OnIndexedSkillCooldownProgressChanged;
        protected OnIndexedSkillEffectProgressChanged m_OnIndexedSkillEffectProgressChanged;
        protected OnIndexedSkillActivityChanged m_OnIndexedSkillActivityChanged;
    }
}
