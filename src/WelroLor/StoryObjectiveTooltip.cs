/*
 * Tooltip that starts hidden and, when asked, moves to a world position, shows a message and fires
 * its ShowTooltip animation trigger; the trigger hash is computed once per instance.
 */
namespace WelroLor
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class StoryObjectiveTooltip : MonoBehaviour
	{
		private Text m_text;
		private Animator m_animator;
		private RectTransform m_transform;
		private int m_triggerHash;

		public StoryObjectiveTooltip()
		{
			m_triggerHash = Animator.StringToHash("ShowTooltip");
		}

		private void Awake()
		{
			m_text = GetComponentInChildren<Text>();
			m_animator = GetComponent<Animator>();
			m_transform = (RectTransform) transform;
			
			// Hidden from Awake, so only ShowTooltip makes it visible.
			gameObject.SetActive(false);
		}

		public void ShowTooltip(string message, Vector3 position)
		{
			gameObject.SetActive(true);
			m_transform.position = position;
			m_text.text = message;
			m_animator.SetTrigger(m_triggerHash);
		}

		public void HideTooltip()
		{
			gameObject.SetActive(false);
		}
	}
}
