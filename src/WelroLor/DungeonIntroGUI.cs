/*
 * Shows a dungeon's name and highlights the current floor among the three child floor markers
 * found on Awake.
 */
using UnityEngine;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
	public class DungeonIntroGUI : MonoBehaviourExtended
	{
		[SerializeField]
		private Text m_dungeonName;

		private FloorComponent[] m_floors = new FloorComponent[3];

		private void Awake()
		{
			m_floors = GetComponentsInChildren<FloorComponent>();
		}

		public void SetDungeonName(string name)
		{
			m_dungeonName.text = name;
			
		}

		public void SetDungeonFloor(int floorIndex)
		{
			// Needs at least three FloorComponent children; an index outside 0 to 2 leaves every
			// floor shown as inactive.
			for(int i = 0; i < 3; ++i)
			{
				m_floors[i].SetDungeonInfo(floorIndex == i);
			}
		}
	}
}
