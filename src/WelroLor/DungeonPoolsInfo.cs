using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace WelroLor
{
	[Serializable]
	public sealed class DungeonPoolInfo
	{
		public GameObject prefab;
		public int count;
	}

	[Serializable]
	public sealed class DungeonPoolsInfo
	{
		[SerializeField]
		public List<DungeonPoolInfo> infos;

		public void PreparePools()
		{
			if(this.infos == null)
			{
				return;
			}

			foreach(DungeonPoolInfo poolInfo in this.infos)
			{
				WelroLorPoolManager._CreatePoolIfNeeded(poolInfo.prefab, null, PoolEmptyStrategy.Extend_Double, poolInfo.count);
			}
		}
	}
}
