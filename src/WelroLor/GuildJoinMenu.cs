/*
 * Forwards the search and create button clicks to the shared OnlineMainProcess instance and does
 * nothing else.
 */
using UnityEngine;

namespace WelroLor
{
public sealed class GuildJoinMenu : MonoBehaviour
{

public void OnSearchButtonClicked() {
	OnlineMainProcess.Instance.SearchGuild();
}

public void OnCreateButtonClicked() {
	OnlineMainProcess.Instance.Create();
}

}

}
