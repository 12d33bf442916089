/*
 * Saves only a pet data GUID; Load resolves it through the asset database into Data and loads that
 * asset, while Unload unloads it and clears Data.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class Pet
    {
        [NonSerialized]
        public PetData Data;

        [SerializeField]
        private string m_dataGuid;

        public Pet() { }

        public void Load()
        {
            Data = (PetData)MightyDatabase<string,string,MightyScriptableObject>.GetAsset(m_dataGuid, "Data/AssetDatabase");
            Data.Load();
        }

        public void Unload()
        {
            Data.Unload();
            Data = null;
        }
    }
}
