/*
 * Scrolls the children of a UI root through a small state machine that ManualUpdate advances.
 * ResetScrolling builds the machine on its first call and enters Wait. Wait puts the root back at
 * the world position captured when the machine was built, then switches to Scroll after
 * m_waitDurationOnReset seconds. Scroll moves the root by Speed on every update. When a child has
 * passed this component's own rect edge, Scroll moves that child to the end of the sibling order
 * and snaps the root to that edge. ManualUpdate does nothing before ResetScrolling is called, and
 * Move needs the machine to exist.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class ScrollingContent : MonoBehaviour
	{
		public Vector2 Speed = new Vector2(-200f, 0f);
		[SerializeField]
		protected RectTransform m_scrollingRoot;

		[SerializeField]
		private float m_waitDurationOnReset = 1.5f;

		#region FSM
		private ScrollingFSM FSM;

		private class ScrollingFSM : FlexibleFSM
		{
			enum ScrollingStates
			{
				Wait = 0,
				Scroll,
			}

			private ScrollingContent m_scrollingContent;

			private RectTransform[] m_scrollingSubElements;
			private RectTransform m_scrollingContentTransform;

			private Vector3 m_initialRootWorldPosition = Vector3.zero;

			public ScrollingFSM(ScrollingContent scrollingContent)
			{
				m_scrollingContent = scrollingContent;
				m_scrollingContentTransform = (RectTransform)scrollingContent.transform;

				m_initialRootWorldPosition = m_scrollingContent.m_scrollingRoot.position;

				// Children are captured once, when the machine is built, so children added to the
				// root later are never checked in Move.
				int nbScrollingElts = scrollingContent.m_scrollingRoot.childCount;
				m_scrollingSubElements = new RectTransform[nbScrollingElts];
				for(int i = 0; i < nbScrollingElts; i ++)
				{
					m_scrollingSubElements[i] = (RectTransform)scrollingContent.m_scrollingRoot.GetChild(i);
				}
				
				CreateStatesFromEnum(typeof(ScrollingStates));
				InitialState = (int)ScrollingStates.Wait;
			}
			
			void OnEnterWait()
			{
				ResetScrollingParameters();
			}
			
			void ResetScrollingParameters()
			{
				m_scrollingContent.m_scrollingRoot.position = m_initialRootWorldPosition;
			}
			
			void OnUpdateWait()
			{
				if (ElapsedTimeInState >= m_scrollingContent.m_waitDurationOnReset)
				{
					State = (int)ScrollingStates.Scroll;
				}
			}
			
			void OnEnterScroll()
			{
				
			}
			
			/// <summary>
			/// Scales the unit direction by the element's size and converts the result from the
			/// element's local space to world space. For example, direction (-1,0) with a width of
			/// 300 gives local point (-300,0) relative to the pivot.
			/// </summary>
			Vector3 ComputeLimit(Vector3 normalizedSpeed, RectTransform subElement)
			{
				Vector3 size = subElement.sizeDelta;
				Vector3 dir = normalizedSpeed;
				dir.Scale(size);
				
				Vector3 limit = subElement.TransformPoint(dir);
				return limit;
			}
			
			
			void OnUpdateScroll()
			{
				Vector3 speed = m_scrollingContent.Speed; //en px
				Vector3 moveVector = speed * Time.fixedDeltaTime;
				
				Move(moveVector);
			}
			
			public void Move(Vector3 moveVector)
			{
				RectTransform rootScrolling = m_scrollingContent.m_scrollingRoot;
				RectTransform rootTransform = rootScrolling;
				rootTransform.localPosition += moveVector;
				
				Vector3 dirNorm = moveVector.normalized;
				
				Vector3 rootLimit = ComputeLimit(dirNorm, m_scrollingContentTransform);
				
				foreach(RectTransform elt in m_scrollingSubElements)
				{
					// The child's limit is taken on the opposite side, so the dot product turns
					// positive only once that trailing edge has moved past the container's leading
					// limit.
					Vector3 dirNormInv = dirNorm * -1f;
					
					Vector3 Eltlimit = ComputeLimit(dirNormInv, elt);
					Vector3 overlap = Eltlimit - rootLimit;
					
					float dot = Vector3.Dot(dirNorm, overlap);
					
					if(dot > 0f)
					{
						// Only the first child found is handled in each call, because the method
						// returns right after reordering it.
						elt.SetAsLastSibling();
						rootTransform.position = rootLimit;
						return;
					}
				}
			}
			
			
			void OnLeaveScroll()
			{
				
			}
		}
		#endregion


		
		public void ManualUpdate()
		{
			if(FSM != null)
				FSM.ManualUpdate();
		}

		public void ResetScrolling()
		{
			if(FSM == null)
			{
				FSM = new ScrollingFSM(this);
				FSM.Start();
			}
			// 0 is Wait, so every call restarts the wait and puts the root back at its initial
			// position.
			FSM.State = 0;
		}
		
		
		public void Move(Vector3 moveVector)
		{
			FSM.Move(moveVector);
		}
	}
}
