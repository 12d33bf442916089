/*
 * Asset that describes an affliction: its effect list, icon, type and stack size.
 * GenerateAffliction builds a ComposedAffliction when there is more than one effect. Otherwise it
 * hands creation to the single effect's own generator.
 */
using System.Collections.Generic;
using System.Linq;
using Mighty.Tools;
using Rendavio;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace WelroLor
{
    public class AfflictionData : MightyScriptableObject
    {
        /// <summary>
        /// Used to apply multiple affliction effect on a character at once from a shared source
        /// </summary>
        [FormulaVariable(0)] 
        public List<AfflictionEffectData> m_EffectsData;

        public Sprite m_Icon;

        [SerializeField]
        private AfflictionType m_AfflictionType;

        public int m_StackSize = 1;
        
        public AfflictionType GetAfflictionType()
        {
            return m_AfflictionType;
        }
        
        public IAffliction GenerateAffliction()
        {
            if (IsComposedAffliction())
            {
                return new ComposedAffliction(this);
            }
            // An empty m_EffectsData reaches this indexer and makes List<T> throw
            // ArgumentOutOfRangeException.
            return m_EffectsData[0].GenerateAffliction(this);
        }

        public bool IsComposedAffliction()
        {
            return m_EffectsData.Count > 1;
        }
    }

    /// <summary>
    /// Carries the per-application duration into Affliction.Start, which stores it in
    /// m_afflictionDataModifiers.
    /// </summary>
    public struct AfflictionDataModifiers
    {
        public float Duration;

        public AfflictionDataModifiers(float duration)
        {
            Duration = duration;
        }
    }
}
