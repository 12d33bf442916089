/*
 * Empty JSONClass subclass that types clan profile data.
 */
using SimpleJSON;

namespace Rendavio.Online.RendezVous
{
	public sealed class ClanProfile:JSONClass
	{
	}
}
