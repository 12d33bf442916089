/*
 * Serializable data types for dungeons. They cover preset elements with alternative prefabs,
 * preset object lists keyed by EnvironmentAliases, and game event trigger lists nested under int
 * keys.
 */
namespace WelroLor
{
using Rendavio;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PresetAlternativeElement
{
	public GameObject Prefab;
	public int Probability;
	
	public PresetAlternativeElement(GameObject prefab, float proba = 1f)
	{
		Prefab = prefab;
		Probability = 1;
	}
}

[System.Serializable]
public class PresetElement
{
	public GameObject Prefab;
	public int MainProbability = 100;
	public List<PresetAlternativeElement> AlternativeElements = new List<PresetAlternativeElement>();
	public MightyMaterialAlias MaterialAlias;
	public OrientationConstraint OrientationConstraint;
	public bool Caster;
}

[System.Serializable]
public class PresetDictionary : SerializableDictionary<EnvironmentAliases, PresetGameObjectList>
{
}

[System.Serializable]
public class PresetGameObjectList
{
	public List<PresetGameObject> ObjectList;
	
	public PresetGameObjectList()
	{
		ObjectList = new List<PresetGameObject>();
	}
}

[System.Serializable]
public class PresetObject
{
	public EnvironmentAliases Alias;
	public int Index;
}

[System.Serializable]
public class PresetGameObject
{
	public GameObject Object;
	public MightyMaterialAlias MaterialAlias;
}

[System.Serializable]
public class RoomGameEventTriggerList
{
	/// <summary>
	/// The list is private but marked SerializeField, so Unity still saves it while other code goes
	/// through the members below.
	/// </summary>
	[SerializeField]
	private List<RoomGameEventTriggerInfo> m_objectList;
	
	public RoomGameEventTriggerList()
	{
		m_objectList = new List<RoomGameEventTriggerInfo>();
	}
	
	public RoomGameEventTriggerInfo this[int i]
	{
		get { return m_objectList[i]; }
		set { m_objectList[i] = value;}
	}
	
	public void Add(RoomGameEventTriggerInfo item)
	{
		m_objectList.Add(item);
	}
	
	public void Remove(RoomGameEventTriggerInfo item)
	{
		// Removes the first equal entry, and an item that is not present leaves the list
		// unchanged.
		m_objectList.Remove(item);
	}
	
	public void RemoveAt(int index)
	{
		m_objectList.RemoveAt(index);
	}
	
	public int Count
	{
		get { return m_objectList.Count; }
	}
	
	/// <summary>
	/// Returning List's own struct enumerator lets foreach run over this type directly without
	/// boxing.
	/// </summary>
	public List<RoomGameEventTriggerInfo>.Enumerator GetEnumerator ()
	{
		return m_objectList.GetEnumerator();
	}
}

[System.Serializable]
public class FloorGameEventTriggerDictionary : SerializableDictionary<int, RoomGameEventTriggerList>
{
}

/// <summary>
/// The outer int key selects a FloorGameEventTriggerDictionary, whose own int key selects a
/// RoomGameEventTriggerList.
/// </summary>
[System.Serializable]
public class DungeonGameEventTriggerDictionary : SerializableDictionary<int, FloorGameEventTriggerDictionary>
{
}
}
