/*
 * Modal error popup. Show activates it, fills the title and message, and toggles optional module
 * objects from a bit mask; every way of closing it deactivates the GameObject. ManualStart must
 * run before Show, since it wires the OK button and builds the module table that Show iterates.
 */
using UnityEngine;
using UnityEngine.UI;
using System;



namespace WelroLor
{
	public class MightyErrorPopup : MonoBehaviour
	{
		[SerializeField]
		Button m_okButton;
		[SerializeField]
		Text m_titleText;
		[SerializeField]
		Text m_contentText;


		[SerializeField, Header( "Modules" )]
		GameObject m_stashRedirectionModule;


		static string s_defaultErrorName = "Oops...";

		public enum AdditionalModulesMask
		{
			None = 0,
			StashRedirection = 1 << 0,
			/// <summary>
			/// Sets every bit, so every module is enabled.
			/// </summary>
			All = ~0
		}

		struct AdditionalModule
		{
			AdditionalModulesMask m_mask;
			GameObject m_root;
			Action m_refresh;

			public AdditionalModule(AdditionalModulesMask mask, GameObject root, Action refresh)
			{
				m_mask = mask;
				m_root = root;
				m_refresh = refresh;
			}

			public System.Action Refresh { get { return m_refresh; } }

			public bool CheckEnable( AdditionalModulesMask mask )
			{
				// Any shared bit enables the module; e.g. StashRedirection (1) & 1 = 1.
				bool isEnabled = 0 < ( mask & m_mask );
				m_root.SetActive( isEnabled );
				return isEnabled;
			}
		}

		AdditionalModule[] m_additionalModules;
		AdditionalModulesMask m_currentModuleMask = 0;

		private void CheckEnableAdditionalModules()
		{
			for( int i = 0; i < m_additionalModules.Length; ++i )
			{
				if( m_additionalModules[i].CheckEnable( m_currentModuleMask ) )
				{
					// Only enabled modules are refreshed; the stash module has no refresh action,
					// so nothing is invoked for it.
					m_additionalModules[i].Refresh?.Invoke();
				}
			}
		}

		public void ManualStart()
		{
			// Clearing listeners first keeps a repeated ManualStart from adding a second handler.
			m_okButton.onClick.RemoveAllListeners();
			m_okButton.onClick.AddListener( OnUserValidates );

			m_additionalModules = new AdditionalModule[]
			{
				new AdditionalModule( 
					AdditionalModulesMask.StashRedirection,
					m_stashRedirectionModule, null),
			};
		}

		void OnUserValidates()
		{
			_Quit();
		}

		public void OnUserCancels()
		{
			_Quit();
		}

		void _Quit()
		{
			gameObject.SetActive( false );
		}

		public void Show( string errorMsg, string errorName = null, AdditionalModulesMask additionalModulesMask = AdditionalModulesMask.None )
		{
			if( errorName == null )
			{
				errorName = s_defaultErrorName;
			}

			gameObject.SetActive( true );
			m_titleText.text = errorName;
			m_contentText.text = errorMsg;

			m_currentModuleMask = additionalModulesMask;
			CheckEnableAdditionalModules();

			// Rebuilds the layout of the title's grandparent, so the new text sizes apply within
			// the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate( m_titleText.rectTransform.parent.parent as RectTransform );
		}

		public void RedirectToStash()
		{
			// The popup closes before the stash opens.
			_Quit();

			StashButton._ShowStash();
		}
	}
}
