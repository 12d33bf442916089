/*
 * Serializable description of one story objective condition that builds a runtime I_Condition on
 * request. It yields either a comparison of a tracked dungeon value against m_targetValue, or a
 * check that kills of enemies carrying a set of flags reached m_targetValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class ConditionFactory
    {
        public enum StoryCondition
        {
            ValueChecker,
            EnemyDeathObjective
        }

        public StoryCondition m_condition;



        public StoryTrackedValueType m_trackedValueType;
        public float m_targetValue;
        public StoryComparator m_comparator;

        public List<EnemyFlag> m_enemyFlags = new List<EnemyFlag>();

        public I_Condition GetCondition()
        {
            switch (m_condition)
            {
                case StoryCondition.ValueChecker:
                    return new ValueCheckCondition(m_trackedValueType, m_comparator, m_targetValue);
                case StoryCondition.EnemyDeathObjective:
                    // The flags are OR-ed into one bit mask, so duplicates change nothing. An
                    // empty list gives 0, which GetKillCountByFlag treats as matching every
                    // recorded key.
                    int enemyFlagsInt = 0;
                    for (int i = 0; i < m_enemyFlags.Count; i++)
                    {
                        enemyFlagsInt |= (int)m_enemyFlags[i];
                    }
                    return new EnemyDeathCheckCondition(enemyFlagsInt, m_targetValue);
                default:
                    return null;
            }
        }
    }
}
