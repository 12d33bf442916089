using System;
using System.Collections.Generic;
using Rendavio;
using WelroLor.Cheats;

namespace WelroLor
{
	/// <summary>
	/// The player's energy: a stock spent to start quests that refills by one point every
	/// c_refillDelaySecs up to MaxEnergy (player level + 25, as on the server), a hard-currency
	/// refill that also gives bonus raid tickets, and listeners told whenever the stock changes.
	/// Created by the player profile; the last one created is the static Instance.
	/// </summary>
	public class EnergyManager
	{
		public enum EnergyError
		{
			NotEnoughEnergy,
			NotEnoughCurrency,
			AlreadyFull,
		}

		public const int c_refillDelaySecs			= 600;
		public const int c_maxEnergyBase			= 25;
		public const int c_hardCurrencyPerEnergy	= 1;
		public const int c_bonusRaidTickets			= 1;

		private static EnergyManager s_instance = null;

		private int			m_energyStock;
		private DateTime	m_lastRefillTime;
		private bool		m_initialized = false;
		private readonly List<Action> m_refreshListeners = new List<Action>();

		public static EnergyManager Instance
		{
			get { return s_instance; }
		}

		public static bool IsCreated()
		{
			return s_instance != null;
		}

		public EnergyManager()
		{
			s_instance = this;
		}

		/// <summary>
		/// Starts with a full stock.
		/// </summary>
		public void Initialize()
		{
			s_instance			= this;
			m_energyStock		= MaxEnergy;
			m_lastRefillTime	= DateTime.UtcNow;
			m_initialized		= true;
			NotifyListeners();
		}

		/// <summary>
		/// The stock and the time of its last refill, as kept with the player's saves.
		/// </summary>
		public int EnergyStock
		{
			get { return m_energyStock; }
		}

		public DateTime LastRefillTime
		{
			get { return m_lastRefillTime; }
		}

		/// <summary>
		/// Takes back the stock of the player's saves; the refills due since its last refill come when it is
		/// next read (a save that kept none, e.g. an older one, refills it to full).
		/// </summary>
		public void Restore(int energyStock, DateTime lastRefillTime)
		{
			m_energyStock		= energyStock;
			m_lastRefillTime	= lastRefillTime;
			m_initialized		= true;
			NotifyListeners();
		}

		public int MaxEnergy
		{
			get
			{
				int level = MightyPlayerExperience.c_firstLevel;
				if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null)
					level = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;
				return level + c_maxEnergyBase;
			}
		}

		public int CurrentEnergy
		{
			get
			{
				ApplyTimedRefills();
				return m_energyStock;
			}
		}

		/// <summary>
		/// UTC time of the next point of energy (meaningful only while not full).
		/// </summary>
		public DateTime NextRefill
		{
			get
			{
				ApplyTimedRefills();
				return m_lastRefillTime.AddSeconds(c_refillDelaySecs);
			}
		}

		public bool IsFull()
		{
			return CurrentEnergy >= MaxEnergy;
		}

		public int GetRefillQuantity()
		{
			return Math.Max(0, MaxEnergy - CurrentEnergy);
		}

		public int GetBonusRaidTicketsQuantity()
		{
			return c_bonusRaidTickets;
		}

		public int GetRefillCost()
		{
			return GetRefillQuantity() * c_hardCurrencyPerEnergy;
		}

		/// <summary>
		/// Fills the stock for hard currency and gives the bonus raid tickets.
		/// </summary>
		public void RequestRefillEnergy(Action onSuccess, Action<EnergyError> onFail)
		{
			if (IsFull())
			{
				if (onFail != null) onFail(EnergyError.AlreadyFull);
				return;
			}

			MightyResourcesPack resources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
			uint cost = (uint)GetRefillCost();
			if (!resources.SpendCurrency(MightyCurrencyType.Hard, cost, "EnergyRefill", "EnergyPopup"))
			{
				if (onFail != null) onFail(EnergyError.NotEnoughCurrency);
				return;
			}

			resources.AddCurrency(MightyCurrencyType.RaidTicket, (uint)GetBonusRaidTicketsQuantity());
			m_energyStock		= MaxEnergy;
			m_lastRefillTime	= DateTime.UtcNow;
			NotifyListeners();
			if (onSuccess != null) onSuccess();
		}

		/// <summary>
		/// Spends energy, e.g. to start a quest; nothing is spent while the cheat disables the check.
		/// </summary>
		public void RequestConsumeEnergy(int amount, Action onSuccess, Action<EnergyError> onFail)
		{
			if (MightyCheats.SR_IsEnergyCheckDisabled())
			{
				if (onSuccess != null) onSuccess();
				return;
			}

			if (CurrentEnergy < amount)
			{
				if (onFail != null) onFail(EnergyError.NotEnoughEnergy);
				return;
			}

			// A full stock does not refill: the refill clock starts when the first point is spent.
			if (m_energyStock >= MaxEnergy)
				m_lastRefillTime = DateTime.UtcNow;
			m_energyStock -= amount;
			NotifyListeners();
			if (onSuccess != null) onSuccess();
		}

		/// <summary>
		/// A reward: may go above MaxEnergy.
		/// </summary>
		public void RequestGiveEnergy(int amount)
		{
			ApplyTimedRefills();
			m_energyStock += amount;
			NotifyListeners();
		}

		public void RegisterEnergyRefreshListener(Action listener)
		{
			if (!m_refreshListeners.Contains(listener))
				m_refreshListeners.Add(listener);
		}

		public void UnregisterEnergyRefreshListener(Action listener)
		{
			m_refreshListeners.Remove(listener);
		}

		private void ApplyTimedRefills()
		{
			if (!m_initialized)
				Initialize();

			DateTime now = DateTime.UtcNow;
			int max = MaxEnergy;
			if (m_energyStock >= max)
			{
				m_lastRefillTime = now;
				return;
			}

			int refills = (int)Math.Floor((now - m_lastRefillTime).TotalSeconds / c_refillDelaySecs);
			if (refills <= 0)
				return;

			m_energyStock = Math.Min(max, m_energyStock + refills);
			m_lastRefillTime = (m_energyStock >= max) ? now : m_lastRefillTime.AddSeconds((double)refills * c_refillDelaySecs);
			NotifyListeners();
		}

		private void NotifyListeners()
		{
			for (int i = m_refreshListeners.Count - 1; i >= 0; i--)
				m_refreshListeners[i]();
		}
	}
}
