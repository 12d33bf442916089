/*
 * Builds and runs the in-game HUD: skill buttons, player health, currency, DPS, alteration display
 * and buff icons. Awake creates the skill button group. Initialize fills the buttons from the
 * player's equipped skills and subscribes each HUD element to the human player, the reward pack
 * and the buff watchers. Until Initialize finishes, ManualUpdate and ResetGUI do nothing; after
 * that, ManualUpdate ticks every child element in a fixed order. Subclasses can extend the watcher
 * setup and the effect hooks through the virtual methods.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class GameCanvas : MonoBehaviourExtended
	{
		[SerializeField]
		[Header("UI Prefabs")]
		protected GameObject m_SkillButtonGroupPrefab;

		[SerializeField]
		[Header("UI Elements")]
		protected HealthBar m_PlayerHealthBar;

		[SerializeField]
		protected CurrencyCounter m_CurrencyCounter;

		[SerializeField]
		protected DpsCounter m_DpsCounter;

		protected SkillButtonGroup m_SkillButtonGroup;

		[SerializeField]
		protected Transform m_skillButtonGroupBaseTransform;

		[SerializeField]
		protected AlterationCoordinator m_AfflictionCoordinator;

		[SerializeField]
		protected BuffIconsManager m_buffIconsManager;

		protected bool m_IsInitialized = false;
		public bool IsInitialized
		{
			get { return m_IsInitialized; }
		}

		private WelroLorPlayerInfo m_gamePlayerInfo = new WelroLorPlayerInfo();

		#region variable accessors
		public BuffIconsManager BuffIconsManager
		{
			get { return m_buffIconsManager; }
		}
		#endregion

		

		private void Awake()
		{
			GameObject skillButtonGroupGO = Object.Instantiate(m_SkillButtonGroupPrefab);
			// Passing false keeps the prefab's local layout relative to the new parent instead of
			// preserving its world position.
			skillButtonGroupGO.transform.SetParent(m_skillButtonGroupBaseTransform, false);

			m_SkillButtonGroup = skillButtonGroupGO.GetComponent<SkillButtonGroup>();
		}

		void Start()
		{

		}

		public void Initialize()
		{
			// Runs first so the buff icon pool and its watchers, which are null until now, exist
			// before the manager is handed to the player's target component.
			m_buffIconsManager.Initialize();

			// Fills m_gamePlayerInfo, whose EquippedSkills feed the skill buttons on the next
			// line.
			SingletonMonoBehaviour<MightyGlobalData>.Instance.UpdateGamePlayerInfo(m_gamePlayerInfo);
			InitializeSkillButtons(m_gamePlayerInfo.EquippedSkills);

			HumanGamePlayer player = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
			// Without a human player, the character watchers, HUD delegates and command emitters
			// are skipped; currency watching is still set up.
			if (player != null)
			{
				InitializeCharacterWatchers(player);
				InitializeCharacterDelegates(player);

				// Passing true includes inactive children, so emitters on hidden controls are
				// registered too.
				CommandsEmitter[] emitters = GetComponentsInChildren<CommandsEmitter>(true);
				player.AddCommandsEmitter(emitters);
            }

			InitializePlayerProfileWatchers();
			InitializeGameSystemWatchers();

			// Set last so per-frame updates begin only after every subscription exists.
			m_IsInitialized = true;
		}

		protected void InitializeSkillButtons(SkillData[] skills)
		{
			// Stops at the shorter of the two arrays: extra skills get no button and extra buttons
			// stay uninitialized.
			for (int i = 0; i < skills.Length && i < m_SkillButtonGroup.SkillButtons.Length; ++i)
			{
                SkillData skillData = skills[i];
				SkillButton skillButton = m_SkillButtonGroup.SkillButtons[i];
                skillButton.Initialize(i,skillData);
			}
		}

		protected virtual void InitializeCharacterWatchers(GameCharacter character)
		{
			for (int i = 0; i < m_SkillButtonGroup.SkillButtons.Length; ++i)
			{
				SkillButton skillButton = m_SkillButtonGroup.SkillButtons[i];
				// Empty buttons get no skill watchers; health, alteration and buff watchers are
				// registered regardless.
				if (skillButton.IsEmpty)
				{
					continue;
				}

				character.RegisterSkillCooldownProgressWatcher(skillButton.SkillIndex, new OnSkillCooldownProgressChanged(skillButton.OnSkillCooldownProgressChanged));
				character.RegisterSkillEffectProgressWatcher(skillButton.SkillIndex, new OnSkillEffectProgressChanged(skillButton.OnSkillEffectProgressChanged));
				character.RegisterSkillDisabledWatcher(skillButton.SkillIndex, new IsSkillDisabledChanged(skillButton.InSkillDisabledChanged));
			}

			character.RegisterHealthProgressWatcher(new OnHealthChanged(m_PlayerHealthBar.OnHealthProgressChanged));
			character.AfflictionComponent.RegisterAlterationStartedWatcher(new OnAlterationStarted(m_AfflictionCoordinator.OnAlterationStarted));
			character.TargetComponent.RegisterBuffWatchers(m_buffIconsManager);
		}

		private void InitializeCharacterDelegates(HumanGamePlayer player)
		{
			player.HUD_Delegates.RegisterDelegate(HumanGamePlayer.PlayerHudDelegates.HudDelegateTypes.StartHighlightSkillButtons, m_SkillButtonGroup.StartHighlight);
			player.HUD_Delegates.RegisterDelegate(HumanGamePlayer.PlayerHudDelegates.HudDelegateTypes.StopHighlightSkillButtons, m_SkillButtonGroup.StopHighlight);
		}

		protected virtual void InitializePlayerProfileWatchers()
		{
			WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
			gameSystem.RewardPack.RegisterCurrencyDropWatcher(new OnCurrencyGathered(m_CurrencyCounter.OnCurrencyGathered));

			HumanGamePlayer player = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
			if (player != null)
			{
				player.RegisterHitLandedWatcher(new OnPlayerHitLanded(m_DpsCounter.OnPlayerAttack));
			}
		}

		protected virtual void InitializeGameSystemWatchers()
		{

		}

		public virtual void ResetGUI()
		{
			if (!IsInitialized)
			{
				return;
			}

			m_CurrencyCounter.Reset();
		}

		public override void ManualUpdate()
		{
			if (!IsInitialized)
			{
				return;
			}

			m_SkillButtonGroup.ManualUpdate();
			m_PlayerHealthBar.ManualUpdate();
			m_CurrencyCounter.ManualUpdate();
			m_DpsCounter.ManualUpdate();
			m_AfflictionCoordinator.ManualUpdate();
			m_buffIconsManager.ManualUpdate();
		}

		public virtual void ShowEffects()
		{

		}

		public virtual void HideEffects()
		{

		}
	}
}
