/*
 * Two I_Condition implementations evaluated against the live objective manager. One compares a
 * tracked dungeon value with a reference using the chosen comparator; the other checks that kills
 * of enemies matching a flag mask reached a target.
 */
using System;
using UnityEngine;

using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class ValueCheckCondition : I_Condition
    {
        public StoryTrackedValueType m_trackedValue;
        public StoryComparator m_comparator;
        public float m_referenceValue;

        public ValueCheckCondition(StoryTrackedValueType trackedValue,StoryComparator comparator, float referenceValue)
        {
            m_trackedValue = trackedValue;
            m_comparator = comparator;
            m_referenceValue = referenceValue;
        }


        /// <summary>
        /// Reads the value on every call, so the result follows the current dungeon. Equal is an
        /// exact float test; tracked values start from whole counts and change by steps of 1, so
        /// they stay exact. An unknown comparator gives false.
        /// </summary>
        public bool Evaluate()
        {
            float trackedValue = SingletonMonoBehaviour<WelroLorSystem>.Instance.ObjectiveManager.TrackedValues[m_trackedValue];

            switch (m_comparator)
            {
                case StoryComparator.Inferior:
                    return trackedValue < m_referenceValue;
                case StoryComparator.InferiorEqual:
                    return trackedValue <= m_referenceValue;
                case StoryComparator.Equal:
                    return trackedValue == m_referenceValue;

                case StoryComparator.SuperiorEqual:
                    return trackedValue >= m_referenceValue;

                case StoryComparator.Superior:
                    return trackedValue > m_referenceValue;

                default:
                    return false;
            }

        }
    }


    [Serializable]
    public class EnemyDeathCheckCondition : I_Condition
    {
        /// <summary>
        /// This field has no SerializeField, so Unity serialization keeps only m_deathTarget; the
        /// mask comes from the constructor.
        /// </summary>
        private int m_enemyFlags;
        [SerializeField]
        private float m_deathTarget;

        public EnemyDeathCheckCondition(int enemyFlags,float deathTarget)
        {
            m_enemyFlags = enemyFlags;
            m_deathTarget = deathTarget;
        }

        public bool Evaluate()
        {
            int killCount = SingletonMonoBehaviour<WelroLorSystem>.Instance.ObjectiveManager.GetKillCountByFlag(m_enemyFlags);
            // Example: with a target of 3, two matching kills give false and three or more give
            // true.
            return killCount >= m_deathTarget;
        }
    }


}
