/*
 * Asset that holds the list of daily quest descriptors.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
	public class DailyQuestsHolder : MightyScriptableObject
	{
			[SerializeField] public List<DailyQuestDescriptor> QuestList;
	}
}
