/*
 * Contract for objects driven by a single parameterless Update call.
 */
using UnityEngine;

namespace Rendavio.Online
{
	public interface IUpdateable
	{
		void Update();
	}
}
