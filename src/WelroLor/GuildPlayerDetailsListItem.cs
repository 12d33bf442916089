/*
 * Holds two public string fields, StatName and StatValue, with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
public sealed class GuildPlayerDetailsListItem : MonoBehaviour
{
	public string StatName;
	public string StatValue;
}

}
