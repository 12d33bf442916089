/*
 * Names the two player resource kinds: energy at 0 and raid_tickets at 1.
 */
using SimpleJSON;

namespace Rendavio.Online.Player
{
	public enum ResourceType
	{
		energy,
		raid_tickets
	}
}
