/*
 * Endless page of the guild season. It keeps a single instance of the war effort prefab under
 * m_content, rebuilt whenever the page is enabled or Populate is called and removed when the page
 * is disabled. It also runs in edit mode, where the same enable and disable steps apply.
 */
using Rendavio;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent (typeof (GuildDefaultPage))]
	[ExecuteInEditMode]
	public sealed class GuildWarEffortMenu : GuildTargetClanBaseMenu
	{
		[Header ("Content")]
		[SerializeField] private GameObject m_guildWarEffortPrefab = null;
		[SerializeField] private GameObject m_content = null;

		public override void OnEnable ()
		{
			base.OnEnable ();
			
			// Clearing before instantiating keeps exactly one copy when the page is enabled again.
			m_content.transform.DestroyChildren ();
			InstantiateInGameObject (m_content, m_guildWarEffortPrefab);
		}

		public override void OnDisable ()
		{
			base.OnDisable ();

			m_content.transform.DestroyChildren ();
		}

		public void Start ()
		{
			base.gameObject.GetComponent<GuildDefaultPage> ().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
		}

		public void Populate ()
		{
			m_content.transform.DestroyChildren ();
			InstantiateInGameObject (m_content, m_guildWarEffortPrefab);
		}
	}
}
