/*
 * Shows the application's version string in a text component when the object awakes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class VersionTextUI : MonoBehaviour
	{
		[SerializeField] private Text m_versionTextComponent;

		private void Awake()
		{
			m_versionTextComponent.text = $"{Application.version}";
		}
	} 
}
