/*
 * Shows a read-only list of the target profile's editable properties. Start takes the profile from
 * OnlineMainProcess and clones one row template per property name. It caches each row's name and
 * value Text components in two arrays that share the name list's indices. Update fills in the
 * player name and the values once, gated by the m_updated flag that Start sets last. The back
 * button returns to the profile view for the same profile id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{

public sealed class GuildPlayerDetailsMenu : MonoBehaviour
{

private void Start() {
	m_targetProfile = OnlineMainProcess.Instance.TargetProfile;
	m_propertyNames = m_targetProfile.GetEditablePropertyNames();

	// Detaching and disabling the template keeps it from showing as an extra row; each clone is
	// switched back on individually below.
	m_statTemplate.transform.SetParent(null);
	m_statTemplate.SetActive(false);

	m_statValues = new Text[m_propertyNames.Count];
	m_statNames = new Text[m_propertyNames.Count];

	for (var i = 0; i < m_propertyNames.Count; ++i) {		
		var instantiatedTemplate = Instantiate(m_statTemplate, this.transform.position, this.transform.rotation);
		instantiatedTemplate.transform.SetParent(m_statsContainer.transform, false);

		m_statValues[i] = instantiatedTemplate.transform.Find("StatValue").GetComponent<Text>();
		m_statNames[i] = instantiatedTemplate.transform.Find("StatName").GetComponent<Text>();
		var statName = m_propertyNames[i];

		// An empty property name gives a blank row here and in Update.
		if (statName != string.Empty)
			m_statNames[i].text = statName + ":";
		else
			m_statNames[i].text = string.Empty;

		instantiatedTemplate.transform.localScale = Vector3.one;
		instantiatedTemplate.SetActive(true);
	}
	
	m_updated = true;
}

private void Update() {
	// This runs only once after Start, so later profile changes are not shown unless m_updated is
	// set again.
	if (m_updated && m_targetProfile != null) {
		m_updated = false;
		m_playerNameText.text = m_targetProfile.Name;
		for (var i = 0; i < m_propertyNames.Count; ++i) {
			var propertyName = m_propertyNames[i];
			m_statValues[i].text = propertyName != string.Empty ? Convert.ToString(m_targetProfile[propertyName]) : string.Empty;
		}
	}
}

public void OnBackButtonClicked() {
	OnlineMainProcess.Instance.ViewProfile(m_targetProfile.ProfileId);
}

[SerializeField]
private GameObject m_statTemplate;
[SerializeField]
private GameObject m_statsContainer;
[SerializeField]
private Text m_playerNameText;
private List<string> m_propertyNames;
private MightyOnlineProfile m_targetProfile;
private bool m_updated;
private Text[] m_statNames;
private Text[] m_statValues;
}

}
