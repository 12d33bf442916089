/*
 * Declares a pool element callback and four strategies for an empty pool.
 */
using UnityEngine;

namespace Rendavio
{
	public delegate void BeforeBackFromPoolDelegate(PoolElement poolElement);

	public enum PoolEmptyStrategy
	{
		Extend_Double,
		Crash,
		ReturnNull,
		ReturnOldest
	}
}
