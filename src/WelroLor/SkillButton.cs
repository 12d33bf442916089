/*
 * Skill button that casts its skill through a commands receiver and shows cooldown and effect
 * progress on two bars and an animator. The watcher methods receive cooldown, effect and disabled
 * state and only store the latest values. ManualUpdate passes them to Refresh, which triggers
 * animator changes when a value differs from the applied one and enables the button only when the
 * skill is ready, not disabled and not in effect. Refresh also feeds the bars and steps the
 * animator by GUI delta time. Initialize must run before use, and QuickRefresh applies the latest
 * values at once without easing.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	[RequireComponent(typeof(CommandsEmitter))]
	[RequireComponent(typeof(Button))]
	[RequireComponent(typeof(Animator))]
	public class SkillButton : MonoBehaviourExtended
	{
		private CommandsEmitter m_CommandsEmitter;

		private Button m_Button;

		public RuntimeAnimatorController m_AnimatorAsset;
		public ProgressBar m_MainBar;
		public ProgressBar m_SecondaryBar;

		private float m_MainBarProgress;
		private float m_SecondaryBarProgress;
		
		/// <summary>
		/// int.MinValue marks a button with no skill; Initialize sets it when given null skill
		/// data.
		/// </summary>
		private int m_SkillIndex = int.MinValue;
		
		[SerializeField]
		private Image[] m_skillIconContainers = new Image[4];

		public bool IsEnabled
		{
			get
			{
				return m_Button.enabled;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return m_SkillIndex == int.MinValue;
			}
		}
		public int SkillIndex
		{
			get
			{
				return m_SkillIndex;
			}
		}

		private Animator m_Animator;
		
		public bool IsReady
		{
			get
			{
				// Ready only at exactly 1.0, so a cooldown reported as 0.999 keeps the button
				// disabled.
				return m_CooldownProgress == 1.0f;
			}
		}

		private bool ShouldBeEnabled
		{
			get
			{
				return (!m_IsDisabled && !m_IsEffectActive && IsReady);
			}
		}
		
		void Awake()
		{
			m_Button = GetComponent<Button>();
			m_CommandsEmitter = GetComponent<CommandsEmitter>();
			m_Animator = GetComponent<Animator>();
		}

		public void Initialize(int skillIndex, SkillData skillData)
		{
			if (skillData != null)
			{
				m_SkillIndex = skillIndex;
				Initialize_Enabled(skillData);
			}
			else
			{
				m_SkillIndex = int.MinValue;
				Initialize_Disabled();
			}
		}

		/// <summary>
		/// Puts the icon on every container, then binds the animator, freezes it for manual
		/// stepping and applies the latest state at once.
		/// </summary>
		protected void Initialize_Enabled(SkillData skillData)
		{
			if (skillData.m_icon != null)
			{
				for (int i = 0; i < m_skillIconContainers.Length; i++)
				{
					m_skillIconContainers[i].sprite = skillData.m_icon;
				}
			}

			m_Animator.runtimeAnimatorController = m_AnimatorAsset;
			m_Animator.speed = 0.0f;

			// Force refresh
			QuickRefresh();
		}

		/// <summary>
		/// An empty slot plays the hide trigger and disables the button.
		/// </summary>
		protected void Initialize_Disabled()
		{
			m_Animator.runtimeAnimatorController = m_AnimatorAsset;

			m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONHIDE);
			
			m_Button.enabled = false;
		}
		
		public void TryCastSkill()
		{
			// Try get Commands Controller
			CommandsReceiver commandsControllerRef = m_CommandsEmitter.CommandsController;
			// Without a receiver the press is ignored; progression is reported only when the
			// receiver says the skill was cast.
			if (commandsControllerRef == null)
			{
				return;
			}

			// Try cast skill
			bool casted = commandsControllerRef.NotifySkill(m_SkillIndex, false);

			if (casted)
			{
				SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.SkillUsed, null, false);
			}
		}

		#region Skill Button Refresh Watchers

		private float m_CooldownProgressLatest;

		/// <summary>
		/// Called by MainGameCanvas to notify the update of the skill cooldown progress.
		/// </summary>
		public void OnSkillCooldownProgressChanged(float progress)
		{
			m_CooldownProgressLatest = progress;
		}

		#endregion

		#region Skill Button Refresh Watchers

		private bool m_IsEffectActiveLatest;
		private float m_EffectProgressLatest;

		/// <summary>
		/// Called by MainGameCanvas to notify the update of the skill effect progress.
		/// </summary>
		public void OnSkillEffectProgressChanged(bool isActive, float progress)
		{
			m_IsEffectActiveLatest = isActive;
			// Stored inverted so the bars drain as the effect runs: reported progress 0.25 shows
			// as 0.75.
			m_EffectProgressLatest = 1.0f - progress;
		}

		#endregion

		#region Skill Button Refresh Watchers

		private bool m_IsDisabledLatest;

		/// <summary>
		/// Called by MainGameCanvas to notify the control state of the Skill Component.
		/// </summary>
		public void InSkillDisabledChanged(bool isDisabled)
		{
			m_IsDisabledLatest = isDisabled;
		}

		#endregion

		private float m_CooldownProgress;

		private bool m_IsEffectActive;
		private float m_EffectProgress;

		private bool m_IsDisabled;

		public override void ManualUpdate()
		{
			Refresh(m_CooldownProgressLatest, m_IsEffectActiveLatest, m_EffectProgressLatest, m_IsDisabledLatest);
		}

		public void Refresh(float cooldownProgressValue, bool isEffectActiveValue, float effectProgressValue, bool isDisabledValue)
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0.0f || !gameObject.activeInHierarchy)
			{
				return;
			}
			
			// The disabled and effect flags reach the animator only when they change, so the bools
			// are not rewritten every frame.
			if (m_IsDisabled != isDisabledValue)
			{
				m_IsDisabled = isDisabledValue;
				m_Animator.SetBool(SkillButtonConstants.ANIMATOR_PARAMETER_ISDISABLE, m_IsDisabled);
			}

			if (m_IsEffectActive != isEffectActiveValue)
			{
				m_IsEffectActive = isEffectActiveValue;
				m_Animator.SetBool(SkillButtonConstants.ANIMATOR_PARAMETER_ISEFFECTINPROGRESS, m_IsEffectActive);
			}

			// While an effect runs, the bars follow effect progress and cooldown updates are not
			// applied; the cooldown is compared again once the effect ends.
			if (m_IsEffectActive)
			{
				if (m_EffectProgress != effectProgressValue)
				{
					m_EffectProgress = effectProgressValue;

					m_MainBarProgress = m_EffectProgress;
					m_SecondaryBarProgress = m_EffectProgress;
				}
			}
			else if (m_CooldownProgress != cooldownProgressValue)
			{
				// A drop in cooldown, such as 1.0 to 0.0 after a cast, fires OnCooldown; a change
				// that lands on exactly 1.0 fires OnReady.
				if (m_CooldownProgress > cooldownProgressValue)
				{
					m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONCOOLDOWN);
				}

				m_CooldownProgress = cooldownProgressValue;
				if (m_CooldownProgress > 0.0f && IsReady)
				{
					m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONREADY);
				}

				m_MainBarProgress = m_CooldownProgress;
				m_SecondaryBarProgress = m_CooldownProgress;
			}

			m_Button.enabled = ShouldBeEnabled;

			// The bars are fed every frame, not just on change, so their damping keeps advancing.
			m_MainBar.Update(m_MainBarProgress);
			m_SecondaryBar.Update(m_SecondaryBarProgress);

			m_Animator.speed = 1.0f;
			m_Animator.Update(dt);
			m_Animator.speed = 0.0f;
		}

		/// <summary>
		/// Copies the latest values straight into the applied state and picks the ready or cooldown
		/// animation without easing. The bars are filled at once to the cooldown value, even when
		/// an effect is active.
		/// </summary>
		public void QuickRefresh()
		{
			m_CooldownProgress = m_CooldownProgressLatest;

			m_IsEffectActive = m_IsEffectActiveLatest;
			m_EffectProgress = m_EffectProgressLatest;

			m_IsDisabled = m_IsDisabledLatest;

			if (IsReady)
			{
				m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONQUICKREADY);
			}
			else
			{
				m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONCOOLDOWN);
			}

			m_Button.enabled = ShouldBeEnabled;

			m_MainBar.QuickFill(m_CooldownProgress);
			m_SecondaryBar.QuickFill(m_CooldownProgress);
			
			m_Animator.speed = 1.0f;
			m_Animator.Update(0.01f);
			m_Animator.speed = 0.0f;
		}

		/// <summary>
		/// Animator parameter names, hashed once for the trigger and bool calls above.
		/// </summary>
		protected static class SkillButtonConstants
		{
			public static int ANIMATOR_PARAMETER_ONHIDE = Animator.StringToHash("OnHide");

			public static int ANIMATOR_PARAMETER_ONCOOLDOWN = Animator.StringToHash("OnCooldown");
			public static int ANIMATOR_PARAMETER_ONREADY = Animator.StringToHash("OnReady");
			public static int ANIMATOR_PARAMETER_ONQUICKREADY = Animator.StringToHash("OnQuickReady");
			
			public static int ANIMATOR_PARAMETER_ISEFFECTINPROGRESS = Animator.StringToHash("IsEffectInProgress");
			
			public static int ANIMATOR_PARAMETER_ISDISABLE = Animator.StringToHash("IsDisable");
		}

		[SerializeField]
		[Header("Highlight")]
		private Image m_highlightImage;

		/// <summary>
		/// Throws if no highlight image is assigned; StopHighlight has no such check.
		/// </summary>
		public void StartHighlight()
		{
			if (null == m_highlightImage)
			{
				throw new System.Exception("m_highlightImage not set!");
			}
			m_highlightImage.gameObject.SetActive(true);
		}

		public void StopHighlight()
		{
			m_highlightImage.gameObject.SetActive(false);
		}
	}
}
