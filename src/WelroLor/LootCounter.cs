/*
 * Counts gathered loot drops on a UI label and, when a card preview is attached, shows each drop
 * as a card before the count goes up. Gather callbacks only enqueue a drop type and index. A small
 * state machine stepped from ManualUpdate moves from WAIT to SHOW while the queue is non-empty.
 * SHOW lasts the preview's show duration while moving the preview, and INCREMENT bumps the
 * counter, plays particles and dequeues the shown drop before going back to WAIT. The queue is the
 * shared state: ShowCardPreview peeks its head and Increment removes it, so a drop leaves the
 * queue only when it is counted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Animator))]
	public class LootCounter : MonoBehaviourExtended
	{
		private Animator m_Animator;
		private RectTransform m_RectTransform;
		private Text m_Label;

		public LootCounter_CardPreview m_CardPreview;
		public RectTransform m_LootCounterAlternativeTransform;

		[SerializeField]
		private GameObject m_LootEffects;
		private GUIParticleSystem m_LootParticleSystem;

		/// <summary>
		/// Reset to 0 by Initialize and raised by one per Increment; shown as "x" followed by the
		/// number, e.g. "x3" after three increments.
		/// </summary>
		private int m_LootCount;

		private static string s_Animator_OnBump = "OnBump";

		/// <summary>
		/// Queued record of one gathered drop: which reward list it belongs to and its position in
		/// that list of the current reward pack.
		/// </summary>
		private struct LootIndex
		{
			public DropType m_DropType;
			public int m_DropIndex;

			public LootIndex(DropType dropType, int dropIndex)
			{
				m_DropType = dropType;
				m_DropIndex = dropIndex;
			}
		}

		private enum LootCounterStateIndex
		{
			NONE,
			WAIT,
			SHOW,
			INCREMENT
		}

		private abstract class LootCounterState : FSMState<LootCounterStateIndex>
		{
			protected LootCounter lootCounterRef;

			public LootCounterState(LootCounter lootCounter)
			{
				lootCounterRef = lootCounter;
			}
		}

		private class LootCounterFSM : FSM<LootCounterStateIndex>
		{
			public LootCounterFSM(LootCounter lootCounter)
			{
				m_StateMap.Add(LootCounterStateIndex.WAIT, new WaitState(lootCounter));
				m_StateMap.Add(LootCounterStateIndex.SHOW, new ShowState(lootCounter));
				m_StateMap.Add(LootCounterStateIndex.INCREMENT, new IncrementState(lootCounter));
			}
		}

		private class WaitState : LootCounterState
		{
			public WaitState(LootCounter lootCounter)
				: base(lootCounter)
			{
				lootCounterRef = lootCounter;
			}

			/// <summary>
			/// Leaves WAIT for SHOW as soon as any drop is queued; otherwise stays.
			/// </summary>
			public override bool GetNextState(ref LootCounterStateIndex nextState)
			{
				if (lootCounterRef.HasLootCardToShow())
				{
					nextState = LootCounterStateIndex.SHOW;
					return true;
				}

				return false;
			}
		}

		private class ShowState : LootCounterState
		{
			private float stateDuration;
			private float stateTimer;

			public ShowState(LootCounter lootCounter)
				: base(lootCounter)
			{
				lootCounterRef = lootCounter;
			}

			/// <summary>
			/// Restarts the timer and takes the duration returned by the preview's Show, so the
			/// state lasts as long as the preview's show animation.
			/// </summary>
			public override void Enter()
			{
				stateTimer = 0.0f;
				stateDuration = lootCounterRef.ShowCardPreview();
			}

			public override void ManualUpdate()
			{
				// Time advances with GUI delta time, and the preview is moved toward the counter
				// on every step.
				stateTimer += TimeManager.GUIDeltaTime;

				lootCounterRef.TranslateCardPreview();
			}

			public override bool GetNextState(ref LootCounterStateIndex nextState)
			{
				// A duration of 0, as ShowCardPreview returns for a drop type other than Gear or
				// Material, ends the state on its first check.
				if (stateTimer >= stateDuration)
				{
					nextState = LootCounterStateIndex.INCREMENT;
					return true;
				}

				return false;
			}
		}

		private class IncrementState : LootCounterState
		{
			public IncrementState(LootCounter lootCounter)
				: base(lootCounter)
			{
				lootCounterRef = lootCounter;
			}

			/// <summary>
			/// Counting happens once on entry; GetNextState then always returns to WAIT, which
			/// shows the next queued drop if any.
			/// </summary>
			public override void Enter()
			{
				lootCounterRef.Increment();
			}

			public override bool GetNextState(ref LootCounterStateIndex nextState)
			{
				nextState = LootCounterStateIndex.WAIT;
				return true;
			}
		}

		private FSM<LootCounterStateIndex> m_LootCounterFSM;

		/// <summary>
		/// Pending drops in gather order; a drop stays at the head until Increment dequeues it
		/// after its preview.
		/// </summary>
		private Queue<LootIndex> m_LootIndexQueue = new Queue<LootIndex>();

		void Awake()
		{
			m_Animator = GetComponent<Animator>();
			m_RectTransform = GetComponent<RectTransform>();
			m_Label = GetComponentInChildren<Text>(true);

			if (m_LootEffects != null)
			{
				m_LootParticleSystem = m_LootEffects.GetComponent<GUIParticleSystem>();
				
				if (m_LootParticleSystem == null)
				{
					m_LootParticleSystem = m_LootEffects.AddComponent<GUIParticleSystem>();
				}
			}
			
			// Built in Awake so the state objects exist before Start calls Initialize.
			m_LootCounterFSM = new LootCounterFSM(this);
		}

		private void Start()
		{
			Initialize();
		}

		/// <summary>
		/// Clears the count and pending drops and restarts the machine in WAIT; Start and Reset
		/// both come through here.
		/// </summary>
		public void Initialize()
		{
			m_LootCount = 0;
			SetCounterText(m_LootCount);

			m_LootIndexQueue.Clear();

			m_LootCounterFSM.Start(LootCounterStateIndex.WAIT);			
		}

		public void Reset()
		{
			Initialize();
		}

		public void OnGearDropGathered(int gearDropIndex)
		{
			PushLootCard(DropType.Gear, gearDropIndex);
		}

		public void OnMaterialDropGathered(int materialDropIndex)
		{
			PushLootCard(DropType.Material, materialDropIndex);
		}
		
		public void PushLootCard(DropType dropType, int dropIndex)
		{
			m_LootIndexQueue.Enqueue(new LootIndex(dropType, dropIndex));
		}
		
		public void PullLootCard()
		{
			m_LootIndexQueue.Dequeue();
		}

		public bool HasLootCardToShow()
		{
			return (m_LootIndexQueue.Count > 0);
		}

		/// <summary>
		/// Skips WAIT: with a preview attached it jumps straight to SHOW, otherwise to INCREMENT,
		/// which counts the head drop without a preview. Returns false when nothing is queued.
		/// </summary>
		public bool TryShowLootCard()
		{
			if (HasLootCardToShow() == false)
			{
				return false;
			}

			if (m_CardPreview != null)
			{
				m_LootCounterFSM.Start(LootCounterStateIndex.SHOW);
			}
			else
			{
				m_LootCounterFSM.Start(LootCounterStateIndex.INCREMENT);
			}

			return true;
		}

		private float ShowCardPreview()
		{
			float duration = 0.0f;

			// The head drop's index selects an entry in the current reward pack's gear or material
			// list, so the index must be valid for that list.
			switch (m_LootIndexQueue.Peek().m_DropType)
			{
				case DropType.Gear:
				{
					duration = m_CardPreview.Show(SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.GearDrops[m_LootIndexQueue.Peek().m_DropIndex]);
				}
				break;

				case DropType.Material:
				{
					duration = m_CardPreview.Show(SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.MaterialDrops[m_LootIndexQueue.Peek().m_DropIndex]);
				}
				break;
			}

			return duration;
		}

		public void HideCardPreview()
		{
			m_CardPreview.Hide();
		}

		/// <summary>
		/// Moves toward the alternative transform when one is assigned, otherwise toward this
		/// counter's own RectTransform.
		/// </summary>
		public void TranslateCardPreview()
		{
			if (m_LootCounterAlternativeTransform != null)
			{
				m_CardPreview.Translate(m_LootCounterAlternativeTransform);
				return;
			}

			m_CardPreview.Translate(m_RectTransform);
		}

		public void Increment()
		{
			// Order: trigger the bump animation, play particles, drop the shown entry from the
			// queue, then show the new count.
			m_Animator.SetTrigger(s_Animator_OnBump);
			EmitParticles();
			PullLootCard();
			SetCounterText(++m_LootCount);
		}

		private void SetCounterText(int lootCount)
		{
			m_Label.text = "x" + lootCount;
		}

		public void EmitParticles()
		{
			m_LootParticleSystem.PlayParticles();
		}

		public void ShowEffects()
		{
			m_LootParticleSystem.ShowParticles();
			m_CardPreview.ShowEffects();
		}

		public void HideEffects()
		{
			m_LootParticleSystem.HideParticles();
			m_CardPreview.HideEffects();
		}

		public override void ManualUpdate()
		{
			float dt = TimeManager.GUIDeltaTime;
			// Zero GUI delta time or an inactive object freezes both the state machine and the
			// preview animation.
			if (dt == 0.0f || !gameObject.activeInHierarchy)
			{
				return;
			}

			m_LootCounterFSM.ManualUpdate();

			m_CardPreview.ManualUpdate();
		}
	}
}
