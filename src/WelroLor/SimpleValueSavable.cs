/*
 * Saved form of a counter watcher: one int plus its type.
 */
using System;
using Rendavio;

namespace WelroLor
{
	[Serializable]
	class SimpleValueSavable : WatcherData
	{
		public int Value;
		
		public SimpleValueSavable(Type t, int v) : base (t)
		{
			Value = v;
		}
	}
}
