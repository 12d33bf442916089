/*
 * Binds the menu's castle objects to their castle data on Awake, and can build the shared story
 * data from the same list. InitializeStoryData does nothing if story data already exists;
 * otherwise it adds each castle in list order, initializes the new data and only then stores it in
 * the global data.
 */
using Extension;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class MightyMetagame : MonoBehaviour
	{
		[Serializable]
		public struct StoryCastleBinding
		{
			public CastleData castleData;
			public MenuCastle menuCastle;
		}

		public List<StoryCastleBinding> m_storyCastles;

		public StoryData StoryData
		{
			get { return MightyGlobalData.Instance.StoryData; }
		}
		public void Awake()
		{
			InitializeStoryCastles();
		}
		protected void InitializeStoryCastles()
		{
			for ( int i = 0; i < m_storyCastles.Count; i++ )
			{
				m_storyCastles[ i ].menuCastle.Castle = m_storyCastles[ i ].castleData;
			}
		}
		public void InitializeStoryData()
		{
			if ( MightyGlobalData.Instance.StoryData != null )
				return;
			StoryData newStoryData = new StoryData();
			for ( int i = 0; i < m_storyCastles.Count; i++ )
			{
				newStoryData.CastleList.Add( m_storyCastles[ i ].castleData );
			}
			newStoryData.Initialize();
			MightyGlobalData.Instance.StoryData = newStoryData;
		}
	}
}
