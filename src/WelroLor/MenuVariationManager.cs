/*
 * Picks one menu variation at random and lets it apply itself. OnMenuVariationApplied receives a
 * variation and uses it to build the clouds, weather and menu elements from the scene references
 * held here. The instance fields are passed by ref, so the variation can create or replace the
 * objects this manager keeps.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;


namespace WelroLor
{
    [System.Serializable]
    public class MenuVariationManager : MonoBehaviour
    {
        [SerializeField] MenuVariationInfo[] m_variations;
        
        [Header("Static refs")]
        public List<Material> EnvironmentMaterials;
        [SerializeField]
        GameObject m_cloudsPrefab;
        public Material CharacterMenuMaterial;
        public Material MenuDisabledMaterial;
        public Material VignettingMaterial;

        [Header("Scene Refs")]
        public Camera Camera3D;
        public Sky Sky;
        [SerializeField]
        Light m_directionalLight;
        [SerializeField]
        Transform m_scene3D;

        MenuVariationInfo m_menuVariationInfo;
        GameObject m_weather;
        GameObject m_cloudsInstance;
        List<GameObject> m_menuElements;

        /// <summary>
        /// An unseeded System.Random, created once per manager instance.
        /// </summary>
        Random RNG = new Random();
        public void ApplyMenuVariation()
        {
            if( m_variations == null || m_variations.Length == 0)
            {
                return;
            }
            
            int variationIndex;
            // Next(n) returns 0..n-1; e.g. with three variations the index is 0, 1 or 2.
            variationIndex = RNG.Next(m_variations.Length); 
            m_variations[variationIndex].ApplyVariation();
        }

        public void OnMenuVariationApplied(MenuVariationInfo menuVariationInfo)
        {
            m_menuVariationInfo = menuVariationInfo;
            m_menuVariationInfo.CreateClouds(m_scene3D, m_cloudsPrefab, ref m_cloudsInstance);
            m_menuVariationInfo.CreateWeather(Camera3D.transform, m_directionalLight, ref m_weather);
            // Only the first environment material is passed, so the list needs at least one entry.
            m_menuVariationInfo.CreateMenuElements(m_scene3D, EnvironmentMaterials[0], ref m_menuElements);
        }
    }
}
