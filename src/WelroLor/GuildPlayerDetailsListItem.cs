using UnityEngine;
using UnityEngine.UI;
using P31RestKit;

namespace WelroLor
{
/// <summary>
/// Plain data pair for one statistic row.
/// </summary>
public sealed class GuildPlayerDetailsListItem : MonoBehaviour
{
	public string StatName;
	public string StatValue;
}

}
