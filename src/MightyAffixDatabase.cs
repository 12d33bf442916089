/*
 * Database asset for affixes, kept under Resources at Data/AffixDatabase. It holds a container of
 * affix data and a dictionary of upgrade descriptions keyed by affix Guid.
 */
using WelroLor;
using System;

public class MightyAffixDatabase : MightyDatabase<int, AffixDefinition, MightyAffixDataDictionary>
{
    public const string c_objectResourcePath = @"Data/AffixDatabase";
	public const string c_objectFullPath = @"Assets/Resources/" + c_objectResourcePath + @".asset";

    [UnityEngine.SerializeField]
    private MightyAffixDataContainer m_dbDictionary;
    public MightyAffixDataContainer DBDictionary { get { return m_dbDictionary; } }

    [UnityEngine.SerializeField]
    private MightyAffixDescriptionStringsDictionary m_descriptionsDictionary;
    public MightyAffixDescriptionStringsDictionary DescriptionsDictionary { get { return m_descriptionsDictionary; } }

    // Constructor
    public MightyAffixDatabase()
    {
        m_dbDictionary = new MightyAffixDataContainer();
    }

    protected override MightyAffixDataDictionary InternalGetAsset(int key)
    {
        // The int key is ignored, so every lookup returns the whole affix data dictionary.
        return m_dbDictionary.m_affixesDataDictionary;
    }

    public static string GetAffixDescription(string affixGUID, int affixUpgradeIndex)
    {
        // The database comes from the base class's static GetDatabase using this type's resource
        // path. A Guid with no descriptions throws ArgumentOutOfRangeException, and the upgrade
        // index must be 0 to 2.
        var affixDB = (MightyAffixDatabase)GetDatabase(MightyAffixDatabase.c_objectResourcePath);
        if (affixDB.DescriptionsDictionary.ContainsKey(affixGUID) == false)
            throw new ArgumentOutOfRangeException("affixGUID");

        return affixDB.DescriptionsDictionary[affixGUID].GetAffixUpgradeDescription(affixUpgradeIndex);        
    }   
}
