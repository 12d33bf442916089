/*
 * Game canvas for rift mode that connects the rift progress bar to the rift game system's timer
 * and completion watchers, and steps the bar once the canvas is initialized.
 */
using UnityEngine;

namespace WelroLor
{
	using Rendavio;

	public class RiftGameCanvas : GameCanvas
	{
		[SerializeField]
		private RiftProgressBar m_RiftProgressBar;
		
		void Awake()
		{
		}

		protected override void InitializeGameSystemWatchers()
		{
			// The global system must be a MightyRiftGameSystem here.
			MightyRiftGameSystem riftGameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance as MightyRiftGameSystem;

			riftGameSystem.RegisterTimerProgressWatcher(m_RiftProgressBar.OnTimerProgressChanged);
			riftGameSystem.RegisterCompletionProgressWatcher(m_RiftProgressBar.OnCompletionProgressChanged);
		}
		
		public override void ManualUpdate()
		{
			base.ManualUpdate();

			if (!IsInitialized)
			{
				return;
			}

			m_RiftProgressBar.ManualUpdate();
		}
	}
}
