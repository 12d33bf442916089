/*
 * Declares HistoryCallback, a callback that takes nothing and returns nothing.
 */
using UnityEngine;

namespace WelroLor
{
	public delegate void HistoryCallback();
}
