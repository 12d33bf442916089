/*
 * Builds an editor with one labelled input field per editable property of m_profile, which comes
 * from the base menu, and writes the edits back to the profile. Awake detaches the row template.
 * Each OnEnable destroys the previous rows and rebuilds them sorted by property name, keyed in
 * m_fields by that name. RefreshUi copies the current values into the fields. OK parses each field
 * by its content type, assigns it, commits and returns to the profile view, while Cancel reverts
 * the profile instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{

public sealed class GuildPlayerEditMenu : GuildPlayerTargetClanBaseMenu
{

public override void Awake() {
	base.Awake();
	m_inputFieldTemplate.transform.SetParent(null);
	m_inputFieldTemplate.SetActive(false);
}

public override void OnEnable() {
	base.OnEnable();
	// Clearing the old rows first keeps repeated enables from stacking duplicate fields.
	var destroyables = TransformHelper.ToList(m_scrollViewContent.transform);
	destroyables.ForEach(Destroy);

	var propertyNames = m_profile.GetEditablePropertyNames();
	propertyNames.Sort();
	m_fields = new Dictionary<string, GameObject>(propertyNames.Count);

	foreach(var propertyName in propertyNames) {
		var instantiated = GuildBaseMenu.InstantiateInGameObject(m_scrollViewContent, m_inputFieldTemplate);
		m_fields[propertyName] = instantiated;
		instantiated.transform.Find("LabelText").GetComponent<Text>().text = propertyName;
		instantiated.SetActive(true);
	}
}

public override void RefreshUi() {
	base.RefreshUi();
	if (m_profile != null) {
		foreach (var entry in m_fields) {
			var propertyName = entry.Key;
			var propertyValue = m_profile[propertyName];
			var propertyInfo = m_profile.GetPropertyType(propertyName);
			// Int, String and Float values are formatted the same way; for any other content type
			// the field keeps its existing text.
			if (propertyInfo.ContentType == ContentType.Int)
				entry.Value.transform.Find("InputField").GetComponent<InputField>().text = Convert.ToString(propertyValue);
			else if (propertyInfo.ContentType == ContentType.String)
				entry.Value.transform.Find("InputField").GetComponent<InputField>().text = Convert.ToString(propertyValue);
			else if (propertyInfo.ContentType == ContentType.Float)
				entry.Value.transform.Find("InputField").GetComponent<InputField>().text = Convert.ToString(propertyValue);
		}
	}
}

public void OnFromPlayerProfileButtonClicked() {
	if (m_profile != null) {
		OnlineMainProcess.Instance.SaveProfile();
		ContentUpdated();
	}
}

public void OnOkButtonClicked() {
	if (m_profile != null) {
		foreach(var entry in m_fields) {
			var propertyName = entry.Key;
			object updatedValue = null;
			var propertyInfo = m_profile.GetPropertyType(propertyName);
			// Int and Float text goes through Convert, so empty or non-numeric input throws before
			// Commit is reached. For any other content type, updatedValue stays null and the
			// property is set to null.
			if (propertyInfo.ContentType == ContentType.Int)
				updatedValue = Convert.ToInt32(entry.Value.transform.Find("InputField").GetComponent<InputField>().text);
			else if (propertyInfo.ContentType == ContentType.Float)
				updatedValue = (float) Convert.ToDouble(entry.Value.transform.Find("InputField").GetComponent<InputField>().text);
			else if (propertyInfo.ContentType == ContentType.String)
				updatedValue = entry.Value.transform.Find("InputField").GetComponent<InputField>().text;
			m_profile[propertyName] = updatedValue;
		}

		m_profile.Commit();
		OnlineMainProcess.Instance.ViewProfile(m_profile.ProfileId);
	}
}

public void OnCancelButtonClicked() {
	if (m_profile != null) {
		m_profile.Revert();
		OnlineMainProcess.Instance.ViewProfile(m_profile.ProfileId);
	}
}

[SerializeField]
private GameObject m_scrollViewContent;
[SerializeField]
private GameObject m_inputFieldTemplate;
private Dictionary<string, GameObject> m_fields;
}

}
