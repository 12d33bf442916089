/*
 * A list entry that, when its button is clicked, reports its stored country code and displayed
 * name to the assigned listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
public sealed class GuildLocationListItem : MonoBehaviour
{

public string CountryCode {
	get;
	set;
}

/// <summary>
/// Reads and writes the serialized label directly, so the name is whatever text the label currently
/// shows.
/// </summary>
public string CountryName {
	get {
		return m_countryNameText.text;
	}
	set {
		m_countryNameText.text = value;
	}
}

[SerializeField]
private Text m_countryNameText;
public ILocationSelectionListener Listener;

public void OnButtonClicked() {
	Listener.OnLocationSelected(CountryCode, CountryName);
}

}

}
