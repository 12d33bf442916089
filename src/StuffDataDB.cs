/*
 * Keeps stuff data keyed by a StuffVisual's Guid. The container adds, refreshes or removes one
 * MightyStuffData per visual. Each MightyStuffData copies the visual's rank range, quality range,
 * element and reward sources. Its Matches method then checks a given rank, affix level, element
 * and reward source against those values.
 */
using WelroLor;
using System;
using System.Collections.Generic;

[System.Serializable]
public class MightyStuffDataDictionary : SerializableDictionary<string, MightyStuffData>
{
}

[System.Serializable]
public class MightyStuffDataContainer
{
    public MightyStuffDataDictionary m_stuffsData;

    public MightyStuffDataContainer()
    {
        m_stuffsData = new MightyStuffDataDictionary();
    }

    public void Clear()
    {
        m_stuffsData.Clear();
    }

    public bool Exists(StuffVisual visual)
    {
        string stuffGUID = visual.Guid;
        // A null dictionary counts as "not present" and is not created, unlike in Update.
        if (m_stuffsData == null)
            return false;

        return m_stuffsData.ContainsKey(stuffGUID);
    }

    public void Update(StuffVisual visual)
    {
        string stuffGUID = visual.Guid;
        if (m_stuffsData == null)
            m_stuffsData = new MightyStuffDataDictionary();

        if (m_stuffsData.ContainsKey(stuffGUID))
            m_stuffsData[stuffGUID].Update(visual);
        else
            m_stuffsData.Add(stuffGUID, new MightyStuffData(visual));
    }

    public void Remove(StuffVisual visual)
    {
        if (m_stuffsData != null)
            m_stuffsData.Remove(visual.Guid);
    }
}

[System.Serializable]
public class MightyStuffData
{
    public byte RankMax_min;
    public byte RankMax_max;
    public byte Quality_min = 1;
    public byte Quality_max = 4;
    public GearElement Element;
    public RewardSource[] RewardSources;

    // Constructor
    public MightyStuffData(StuffVisual visual)
    {                
        Update(visual);
    }

    public void Update(StuffVisual visual)
    {
        RankMax_min = visual.m_rankMax_min;
        RankMax_max = visual.m_rankMax_max;
        Quality_min = visual.m_qualityMin;

        Quality_max = visual.m_qualityMax;
        Element = visual.m_element;
        if(visual.m_rewardSources == null)
            RewardSources = null;
        else
            RewardSources = (RewardSource[])visual.m_rewardSources.Clone();
    }

    public bool Matches(byte rankMax, byte affixLevelMax, GearElement element, RewardSource rewardSource = null)
    {
        // Match rank data.
        if(rankMax < RankMax_min)
            return false;
        if(rankMax > RankMax_max)
            return false;

        // Match affix level (+1 because affix level has a few less possible values than rank).
        var affixLevelFixed = (byte)(affixLevelMax + 1);
        if(affixLevelFixed < Quality_min)
            return false;
        if(affixLevelFixed > Quality_max)
            return false;

        // Match Element.
        if(element != Element)
            return false;

        // Match Reward Source.
        if(rewardSource != null && RewardSources != null && RewardSources.Length > 0)
        { 
            for(int ndx = 0; ndx < RewardSources.Length; ++ndx)
            {
                if (RewardSources[ndx] == rewardSource)
                    return true;
            }

            return false;
        }            

        return true;
    }
}
