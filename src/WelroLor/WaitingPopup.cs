/*
 * Spinner popup whose content stays hidden after ShowPopup until the delay, 0.5 seconds by
 * default, has passed. The spinner turns by m_spinSpeed degrees about Z every frame, independent
 * of frame time, and the timer stops growing once the delay is reached.
 */
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
	public class WaitingPopup : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_content;
		[SerializeField]
		private RectTransform m_spinnerTransform;

		private float m_timer;
		[SerializeField]
		private float m_delayBeforeFullDisplay = 0.5f;
		[SerializeField]
		private float m_spinSpeed = 5.0f;

		public void ShowPopup()
		{
			gameObject.SetActive( true );
			m_content.SetActive( false );
			m_timer = 0.0f;
		}

		public void HidePopup()
		{
			gameObject.SetActive( false );
		}

		private void Update()
		{
			if ( m_timer < m_delayBeforeFullDisplay )
			{
				m_timer += Time.deltaTime;
				if ( m_timer >= m_delayBeforeFullDisplay )
					m_content.SetActive( true );				
			}
			m_spinnerTransform.Rotate( new Vector3( 0.0f, 0.0f, m_spinSpeed ) );
		}
	}
}
