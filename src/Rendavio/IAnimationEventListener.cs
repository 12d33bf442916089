/*
 * Lets an object receive animation events identified by a string event name.
 */
using UnityEngine;
using Rendavio;

namespace Rendavio
{
	public interface IAnimationEventListener
	{
		void OnAnimationEvent(string eventName);
	}
}
