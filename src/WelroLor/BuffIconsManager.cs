/*
 * Shows buff icons from a pool of ten UI objects that Initialize creates under a layout.
 * StartBuffIcon and StopBuffIcon are wired into the two BuffActionWatchers. They key each icon by
 * a value computed from buff type and duration, so a repeat of the same pair adds a stack to the
 * icon already shown instead of taking a new one. A taken icon stays in both the id dictionary and
 * the active list until it is freed. ManualUpdate ticks every active icon and frees those whose
 * update returns false. Initialize must run first, since it creates the watchers and the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public class BuffIconsManager :
		MonoBehaviour
	{
		/// <summary>
		/// The pool is never grown: once all ten icons are in use, further distinct buffs get no
		/// icon until one is freed.
		/// </summary>
		private const int c_buffIconPoolSize = 10;

		private BuffActionWatcher m_startBuffWatcher;
		private BuffActionWatcher m_stopBuffWatcher;

		private List<BuffIconUI> m_freeBuffIcons = new List<BuffIconUI>();
		private Dictionary<int, BuffIconUI> m_dictionaryBuffIcons = new Dictionary<int, BuffIconUI>();
		private List<BuffIconUI> m_buffIcons = new List<BuffIconUI>();

		[System.Serializable]
		private struct BuffIconSprites
		{
			[SerializeField]
			private Sprite STR;
			[SerializeField]
			private Sprite CHC;
			[SerializeField]
			private Sprite CHD;
			[SerializeField]
			private Sprite HP;
			[SerializeField]
			private Sprite DEF;
			[SerializeField]
			private Sprite BLOCK;
			[SerializeField]
			private Sprite MSPD;
			[SerializeField]
			private Sprite ASPD;
			[SerializeField]
			private Sprite Rage;
			[SerializeField]
			private Sprite ReduceCooldown;

			/// <summary>
			/// Maps each listed buff type to its inspector-assigned sprite; any other value throws
			/// ArgumentOutOfRangeException, which AddBuffIcon passes on to its caller.
			/// </summary>
			public Sprite GetSprite(BuffType buffType)
			{
				switch (buffType)
				{
					case BuffType.STR: return STR;
					case BuffType.CHC: return CHC;
					case BuffType.CHD: return CHD;
					case BuffType.HP: return HP;
					case BuffType.DEF: return DEF;
					case BuffType.BLOCK: return BLOCK;
					case BuffType.MSPD: return MSPD;
					case BuffType.ASPD: return ASPD;
					case BuffType.Rage: return Rage;
					case BuffType.ReduceCooldown: return ReduceCooldown;
				}

				throw new ArgumentOutOfRangeException("buffType", "unknown buff type : " + buffType);
			}

		}
		[SerializeField]
		private BuffIconSprites m_buffIconSprites = new BuffIconSprites();

		#region variable accessors
		public BuffActionWatcher StartBuffWatcher
		{
			get { return m_startBuffWatcher; }
		}

		public BuffActionWatcher StopBuffWatcher
		{
			get { return m_stopBuffWatcher; }
		}
		#endregion

		[Header("Buff icons")]
		[SerializeField]
		private RectTransform m_buffIconsLayout;
		[SerializeField]
		private GameObject m_buffIconPrefab;

		public void Initialize()
		{
			m_startBuffWatcher = new BuffActionWatcher(StartBuffIcon);
			m_stopBuffWatcher = new BuffActionWatcher(StopBuffIcon);

			InitializeBuffIconPool(c_buffIconPoolSize);
		}

		private void InitializeBuffIconPool(int size)
		{
			for (int i = 0; i < size; ++i)
			{
				_CreateFreeBuffIcon();
			}
		}

		/// <summary>
		/// New icons go through FreeBuffIcon, so each one starts hidden and sitting in the free
		/// list.
		/// </summary>
		private void _CreateFreeBuffIcon()
		{
			GameObject go = Instantiate<GameObject>(m_buffIconPrefab, m_buffIconsLayout, false);
			BuffIconUI iconUI = go.GetComponent<BuffIconUI>();
			FreeBuffIcon(iconUI);
		}

		/// <summary>
		/// Takes from the front while FreeBuffIcon appends at the back, so freed icons are reused
		/// in the order they were freed. Returns null when the pool is exhausted.
		/// </summary>
		private BuffIconUI GetFreeBuffIcon()
		{
			if (m_freeBuffIcons.Count <= 0)
			{
				return null;
			}

			BuffIconUI result = m_freeBuffIcons[0];
			m_freeBuffIcons.RemoveAt(0);

			result.gameObject.SetActive(true);
			return result;
		}

		private void FreeBuffIcon(BuffIconUI buffIcon)
		{
			// Guards against freeing the same icon twice, which would let two buffs later take the
			// same icon.
			if (m_freeBuffIcons.Contains(buffIcon))
			{
				throw new Exception("m_freeBuffIcons already contains this buffIcon");
			}

			m_freeBuffIcons.Add(buffIcon);
			buffIcon.gameObject.SetActive(false);
		}

		public void StartBuffIcon(BuffType buffType, float duration)
		{
			int id = ComputeBuffID(buffType, duration);

			if (m_dictionaryBuffIcons.ContainsKey(id))
			{
				m_dictionaryBuffIcons[id].AddStack();
			}
			else
			{
				AddBuffIcon(buffType, duration, id);
			}
		}

		public void StopBuffIcon(BuffType buffType, float duration)
		{
			int id = ComputeBuffID(buffType, duration);

			if (m_dictionaryBuffIcons.ContainsKey(id))
			{

				// An icon is freed only once its stack count is zero or below; otherwise one stop
				// removes one stack. Stops for an id with no icon, such as a buff dropped because
				// the pool was full, are ignored.
				if (m_dictionaryBuffIcons[id].Stacks <= 0)
				{
					StopBuffIconWithId(id);
				}
				else
				{
					m_dictionaryBuffIcons[id].RemoveStack();
				}
			}
		}

		private void AddBuffIcon(BuffType buffType, float duration, int id)
		{
			BuffIconUI buffIconUI = GetFreeBuffIcon();
			if (null == buffIconUI)
			{
				// Pool exhausted: the buff is not displayed and no id is recorded, so a later
				// start with the same id tries again.
				return;
			}

			if (m_buffIcons.Contains(buffIconUI))
			{
				throw new Exception("m_buffIcons already contains the new buff icon!");
			}

			buffIconUI.StartIcon(m_buffIconSprites.GetSprite(buffType), duration, id);
			m_dictionaryBuffIcons.Add(id, buffIconUI);
			m_buffIcons.Add(buffIconUI);
		}

		private void StopBuffIconWithId(int id)
		{
			BuffIconUI buffIconUI = m_dictionaryBuffIcons[id];

			FreeBuffIcon(buffIconUI);
			m_dictionaryBuffIcons.Remove(id);
			m_buffIcons.Remove(buffIconUI);
		}

		/// <summary>
		/// Multiplication binds before XOR, so this is 17 ^ hash(type) ^ (101 * hash(duration));
		/// the same type with the same duration always gives the same id.
		/// </summary>
		private static int ComputeBuffID(BuffType buffType, float duration)
		{
			return 17 ^ buffType.GetHashCode() ^ 101 * duration.GetHashCode();
		}

		public void ManualUpdate()
		{
			float deltaTime = Time.deltaTime;

			// Walks backwards because StopBuffIconWithId removes the icon from m_buffIcons inside
			// the loop; a forward walk would skip the element after each removal.
			for (int index = m_buffIcons.Count - 1; index >= 0; --index)
			{
				BuffIconUI buffIcon = m_buffIcons[index];
				if (!buffIcon.ManualUpdate(deltaTime))
				{
					StopBuffIconWithId(buffIcon.ID);
				}
			}
		}
	}
}
