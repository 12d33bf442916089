/*
 * Maps string keys to Resources paths through a serialized dictionary, loads the
 * MightyScriptableObject found at a key's path, and unloads it again on release.
 */
using WelroLor;
using UnityEngine;


[System.Serializable]
public class MightyAssetDatabaseDictionary : SerializableDictionary<string, string>
{
}

public class MightyAssetDatabase : MightyDatabase<string, string, MightyScriptableObject>
{
    public const string c_objectResourcePath = @"Data/AssetDatabase";
    /// <summary>
    /// Works out to Assets/Resources/Data/AssetDatabase.asset.
    /// </summary>
    public const string c_objectFullPath = @"Assets/Resources/" + c_objectResourcePath + @".asset";

    [UnityEngine.SerializeField]
    private MightyAssetDatabaseDictionary m_dbDictionary;

    public MightyAssetDatabase()
    {
        m_dbDictionary = new MightyAssetDatabaseDictionary();
    }

    protected override MightyScriptableObject InternalGetAsset(string key)
    {
        // An unknown key throws instead of returning null. A known key whose path holds no asset
        // gives null, and one whose path holds another type fails the cast.
        if(m_dbDictionary.ContainsKey(key) == false)
            throw new System.Exception("Asset with guid not found: " + key);

        return (MightyScriptableObject)Resources.Load(m_dbDictionary[key]);       
    }

    protected override void InternalReleaseAsset(MightyScriptableObject asset)
    {
        Resources.UnloadAsset(asset);
    }
}
