/*
 * Keeps targetable entities grouped by integer side keys and picks targets for an entity.
 * MightyTargetManager is a static front that reaches the TargetManager owned by the
 * WelroLorEntitiesManager singleton on every call and casts TargetableSide values to int.
 * AppendTargetableEntities and GetTarget match keys as bit flags, so a query side matches any key
 * sharing a bit with it, while HasTargetable needs the exact key.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public static class MightyTargetManager
    {
        public static TargetManager Instance
        {
            get { return SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.TargetManager; }
        }

        /// <summary>
        /// Appends every list whose key shares a bit with eSide; keys 1 and 3, for example, both
        /// match side 1. An entity registered under several matching keys is appended more than
        /// once.
        /// </summary>
        public static void AppendTargetableEntities(TargetableSide eSide, List<Targetable> targets)
        {
            if(targets == null)
            {
                throw new Exception("targets must be defined!");
            }

            var iSide = (int)eSide;
            foreach (var kv in Instance.TargetableEntities)
            {
                var side = kv.Key;
                if ((side & iSide) != 0)
                {
                    targets.AddRange(Instance.TargetableEntities[side]);
                }
            }
        }

        public static Targetable GetTarget(Transform entity, TargetableSide eSide, TargetRule rule)
        {
            return Instance.GetTarget(entity, (int)eSide, rule);
        }

        public static void RegisterTargetable(Targetable targettable, TargetableSide eSide)
        {
            Instance.RegisterTargettable(targettable, (int)eSide);
        }

        public static void UnregisterTargetable(Targetable targettable, TargetableSide eSide)
        {
            Instance.UnregisterTargettable(targettable, (int)eSide);
        }

        public static bool HasTargetable(Targetable targetable, TargetableSide eSide)
        {
            List<Targetable> list;
            return Instance.TargetableEntities.TryGetValue((int)eSide, out list) && list.Contains(targetable);
        }

        public static void ClearTargettableEntities()
        {
            Instance.ClearTargettableEntities();
        }


    }

    public class TargetManager
    {
        Dictionary<int, List<Targetable>> m_targettableEntities;

        public TargetManager()
        {
            m_targettableEntities = new Dictionary<int, List<Targetable>>();
        }

        public Dictionary<int, List<Targetable>> TargetableEntities
        {
            get { return m_targettableEntities; }
        }

        /// <summary>
        /// Skips targets whose IsTargetable returns false and scores the rest as the rule result
        /// times PriorityFactor, keeping the lowest non-negative score. Ties keep the target found
        /// first, and null is returned when nothing qualifies. Rule results 10 and 6 with factors 1
        /// and 2 give scores 10 and 12, so the first target wins.
        /// </summary>
        public Targetable GetTarget(Transform entity, int side, TargetRule rule)
        {
            float bestScore = float.PositiveInfinity;
            Targetable bestTarget = null;

            var kvEnumerator = m_targettableEntities.GetEnumerator();
            while (kvEnumerator.MoveNext())
            {
                var currentSide = kvEnumerator.Current.Key;
                if ((currentSide & side) == 0)
                {
                    continue;
                }

                var objects = m_targettableEntities[currentSide];

                foreach (var target in objects)
                {
                    if (!target.IsTargetable.Invoke())
                    {
                        continue;
                    }

                    var value = rule.Invoke(entity, target) * target.PriorityFactor;
                    if (value < 0 || value >= bestScore)
                    {
                        continue;
                    }

                    bestScore = value;
                    bestTarget = target;
                }
            }
            kvEnumerator.Dispose();

            return bestTarget;
        }

        /// <summary>
        /// Creates the list for a new key and ignores a repeat registration under the same key.
        /// </summary>
        public void RegisterTargettable(Targetable targettable, int side)
        {
            if (!m_targettableEntities.ContainsKey(side))
            {
                m_targettableEntities[side] = new List<Targetable>();
            }

            if (!m_targettableEntities[side].Contains(targettable))
            {
                m_targettableEntities[side].Add(targettable);
            }
        }

        /// <summary>
        /// Unknown keys or entries are ignored, and a list emptied here stays in the dictionary.
        /// </summary>
        public void UnregisterTargettable(Targetable targettable, int side)
        {
            if (m_targettableEntities.ContainsKey(side) && m_targettableEntities[side].Contains(targettable))
            {
                m_targettableEntities[side].Remove(targettable);
            }
        }

        public void ClearTargettableEntities()
        {
            m_targettableEntities.Clear();
        }   
    }
}
