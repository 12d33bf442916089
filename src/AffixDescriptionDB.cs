/// <summary>
/// Stores three upgrade-level description strings per affix, indexed 0 to 2, in a serializable
/// dictionary of these records.
/// </summary>
[System.Serializable]
public class MightyAffixDescriptionStringsDictionary : SerializableDictionary<string, MightyAffixDescriptionStrings>
{
}

[System.Serializable]
public class MightyAffixDescriptionStrings
{
    [UnityEngine.SerializeField]
    private string[] m_affixUpgradeDescriptions = new string[3];

    public void SetAffixUpgradeDescription(int upgradeLevel, string description)
    {        
        // Null and empty are both rejected, and a level outside 0 to 2 throws
        // IndexOutOfRangeException.
        if (string.IsNullOrEmpty(description))
            throw new System.ArgumentNullException("description");

        m_affixUpgradeDescriptions[upgradeLevel] = description;
    }

    public string GetAffixUpgradeDescription(int upgradeLevel)
    {
        return m_affixUpgradeDescriptions[upgradeLevel];
    }    
}
