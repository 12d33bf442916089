/*
 * Supplies the prefab a pool instantiates: an assigned m_prefab is returned as is, otherwise it is
 * looked up by alias and index in the current level's preset.
 */
namespace Rendavio
{
    using WelroLor;
    using UnityEngine;

    public class WelroLorPoolData : MightyPoolData
    {
        public PresetObject m_presetObject;

        /// <summary>
        /// Gets the prefab in the level.
        /// </summary>
        public override GameObject GetPrefab()
        {
            if (m_prefab != null)
            {
                return m_prefab;
            }

            return SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.Preset.GetPrefab(m_presetObject.Alias, m_presetObject.Index, true);
        }
    }
}
