/*
 * Static shortcuts that route each pool request to the PoolManager of the MightyMenuSystem
 * singleton, passing their arguments through unchanged.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[System.Serializable]
	public class MightyMenuPoolManager : PoolManager
	{
		#region Static Access

		/// <summary>
		/// Looks up a pool by name; the overload below looks it up by prefab, and both forward the
		/// optional delegate as given.
		/// </summary>
		public static GameObject GetFreeElement( string poolname, BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.GetElement( poolname, beforeBackFromPool );
		}

		public static GameObject GetFreeElement( GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.GetElement( prefab, beforeBackFromPool );
		}

		public static ComponentType GetFreeElement<ComponentType>( string poolname, BeforeBackFromPoolDelegate beforeBackFromPool = null ) 
		{			
			return SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.GetElement<ComponentType>( poolname, beforeBackFromPool );
		}

		public static ComponentType GetFreeElement<ComponentType>( GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null ) 
		{			
			return SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.GetElement<ComponentType>( prefab, beforeBackFromPool );
		}

		public static void ReturnUsedPoolElements()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.ReturnUsedElements();
		}


		/// <summary>
		/// With no arguments beyond the prefab, this forwards a null pool name, the Extend_Double
		/// strategy and a size of 5.
		/// </summary>
		public static void _CreatePoolIfNeeded(GameObject prefab, string poolName=null, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Extend_Double, int poolSize = 5 )
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.PoolManager.CreatePoolIfNeeded( prefab, poolName, poolEmptyStrategy, poolSize );
		}

		#endregion
	}
}
