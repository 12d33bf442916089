using UnityEngine;
using Rendavio.Online;
using Rendavio.Online.UbiServices.Native;

namespace Rendavio {
	public class AndroidBackButton : MonoBehaviour {
		[SerializeField] GameObject m_quitPopup;

		public AndroidBackButtonCallback Callback;

		public void ShowPopup () { m_quitPopup.SetActive(true); }
		public void ClosePopup () { m_quitPopup.SetActive(false); }
		/// <summary>
		/// Releases the native service before quitting so it is not left holding resources.
		/// </summary>
		public void QuitApplication () {
			ManualSingleton<NativeUbiService>.Instance.Release();
			Application.Quit();
		}
		
		public void Update () {
			if (Input.GetKeyUp(KeyCode.Escape)) {
				// 현재 씬에서 안드로이드 백버튼 처리용 콜백이 등록되어 있다면
				if (Callback != null) {
					Callback.Invoke();
				}
				// 백버튼 콜백이 비어있다면: 기본 백버튼 처리 로직에 따라 "정말 종료할 건지" 팝업창을 띄워준다
				else {
					ShowPopup();
				}
			}
		}
	}
}
