/*
 * Keeps per-affix data keyed by the affix definition's Guid string. MightyAffixDataContainer adds
 * or refreshes a MightyAffixData for each AffixDefinition passed to Update, and drops it on
 * Remove. Each MightyAffixData copies the definition's assignment parameters and tests them
 * against an IAffixMatchComparable.
 */
using WelroLor;

[System.Serializable]
public class MightyAffixDataDictionary : SerializableDictionary<string, MightyAffixData>
{
}

[System.Serializable]
public class MightyAffixDataContainer
{
    public MightyAffixDataDictionary m_affixesDataDictionary;

    public MightyAffixDataContainer()
    {
        m_affixesDataDictionary = new MightyAffixDataDictionary();
    }

    public void Clear()
    {
        m_affixesDataDictionary.Clear();
    }

    public void Update(AffixDefinition affixDefinition)
    {
        string affixGUID = affixDefinition.Guid;
        // The public dictionary field may have been set to null, so Update recreates it here,
        // while Remove just does nothing when it is null.
        if(m_affixesDataDictionary == null)
            m_affixesDataDictionary = new MightyAffixDataDictionary();

        // A Guid already present is refreshed in place, so passing the same definition twice keeps
        // a single entry.
        if(m_affixesDataDictionary.ContainsKey(affixGUID))
            m_affixesDataDictionary[affixGUID].Update(affixDefinition);
        else
            m_affixesDataDictionary.Add(affixGUID, new MightyAffixData(affixDefinition));
    }

    public void Remove(AffixDefinition affixDefinition)
    {
        if(m_affixesDataDictionary != null)
            m_affixesDataDictionary.Remove(affixDefinition.Guid);
    }
}

[System.Serializable]
public class MightyAffixData
{
    // Compare condition for file in which this affix is written to (affix file --ex. Mods/Weapon--).
    public AffixAssignmentParameters AssignmentParameters;

    // Constructor
    public MightyAffixData(AffixDefinition affixDefinition)
    {                
        Update(affixDefinition);
    }

    public void Update(AffixDefinition affixDefinition)
    {
        AssignmentParameters.Copy(affixDefinition.AssignmentParams);        
    }

    public bool Matches(IAffixMatchComparable affixMatchComparable)
    {
        return AssignmentParameters.Matches(affixMatchComparable);        
    }    
}
