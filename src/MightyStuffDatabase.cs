/*
 * Database asset for stuff data that holds one MightyStuffDataContainer per GearType value, found
 * by using the key cast to int as a list index.
 */
using WelroLor;
using System.Collections.Generic;

public class MightyStuffDatabase : MightyDatabase<GearType, StuffVisual, MightyStuffDataDictionary>
{
    public const string c_objectResourcePath = @"Data/StuffDatabase";
    public const string c_objectFullPath = @"Assets/Resources/" + c_objectResourcePath + @".asset";

    [UnityEngine.SerializeField]
    private List<MightyStuffDataContainer> m_dbDictionary;
    public List<MightyStuffDataContainer> DBDictionary { get { return m_dbDictionary; } }

    private MightyStuffDataContainer m_legacyDbDictionary;
    public MightyStuffDataContainer LegacyDBDictionary { get { return m_legacyDbDictionary; } }

    // Constructor
    public MightyStuffDatabase()
    {
        m_dbDictionary = new List<MightyStuffDataContainer>();
        // ndx runs from 0 through 15 inclusive, so sixteen containers exist, one for each GearType
        // value from 0 to 15.
        for (int ndx = 0; ndx <= 15; ++ndx)
            m_dbDictionary.Add(new MightyStuffDataContainer());

        m_legacyDbDictionary = new MightyStuffDataContainer();
    }

    protected override MightyStuffDataDictionary InternalGetAsset(GearType key)
    {
        // Any key that casts to 15 or less passes this check, and 16 or more throws with the key
        // in the message.
        if (m_dbDictionary.Count <= (int)key)
            throw new System.Exception("Asset with guid not found: " + key);

        return m_dbDictionary[(int)key].m_stuffsData;
    }
}
