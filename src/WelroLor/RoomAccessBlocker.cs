/*
 * Moves a room door blocker between a hidden height of -3.5 and a blocking height of 0 over 0.3
 * seconds. The GameObject is active while the door is closed or moving: CloseDoor activates and
 * raises it, OpenDoor lowers it, and Update deactivates it once it is fully down. The sign of
 * m_blockerProgression sets the direction the timer runs.
 */
using UnityEngine;

namespace WelroLor
{

	public class RoomAccessBlocker : MonoBehaviour
	{
		private float m_appearTimer;
		private bool m_isTransitioning;

        private ComposedVfx m_doorOpeningVfx;

		private float m_initialYPosition = -3.5f;
		private float m_appearDuration = 0.3f;

		/// <summary>
		/// +1 runs the timer up toward raised, -1 runs it down toward hidden.
		/// </summary>
		private float m_blockerProgression = 1.0f;

		private void Awake()
		{
			SetPosition(m_initialYPosition);

            m_doorOpeningVfx = GetComponentInChildren<ComposedVfx>(true);

			gameObject.SetActive(false);
        }

        private void Start()
        {
            // Les VFX des portes ont leur position logée que à la fin (le VFX est enfant
            // mais d'une prefab). donc on corrige pour que le VFX suive la position du parent
            if (m_doorOpeningVfx)
            {
                m_doorOpeningVfx.transform.parent = transform.parent;
                var _pos = m_doorOpeningVfx.transform.position;
                m_doorOpeningVfx.transform.position = new Vector3(_pos.x, 0f, _pos.z);
            }
        }

        /// <summary>
        /// Shifts half a tile along local -x for an entrance and along +x otherwise; e.g. a tile
        /// width of 4 moves an entrance blocker 2 units.
        /// </summary>
        public void SetBlockerType(bool isEntrance, PresetInfo presetInfo)
		{
			float forwardDir = (isEntrance == true) ? 0.5f : -0.5f;
			gameObject.transform.Translate(-Vector3.right * forwardDir * presetInfo.GetTileSize().x, Space.Self);
		}

		public void ApplyMaterial()
		{
			// Assuming that the blocker is only made of 1 mesh
			PresetInfo.ApplyMaterials(Rendavio.SingletonMonoBehaviour<MightyDataManager>.Instance, MightyMaterialAlias.Environment, true, gameObject);
		}

		private void SetPosition(float yPos)
		{
			Vector3 position = gameObject.transform.position;
			gameObject.transform.position = new Vector3(position.x, yPos, position.z);
		}

		public void OpenDoor()
		{
			SetPosition(0f);
			// Starts at full height with the timer at its end and runs it backward.
			m_appearTimer = m_appearDuration;
			m_blockerProgression = -1.0f;
			m_isTransitioning = true;
            if (m_doorOpeningVfx)
            {
                m_doorOpeningVfx.ActivateVFX();
            }
        }

		public void CloseDoor()
		{
			gameObject.SetActive(true);
			SetPosition(m_initialYPosition);
			m_appearTimer = 0.0f;
			m_blockerProgression = 1.0f;
			m_isTransitioning = true;
            if (m_doorOpeningVfx)
            {
                m_doorOpeningVfx.ActivateVFX();
            }
        }

		public bool IsClosed()
		{
			return (gameObject.activeSelf);
		}

		public bool IsFullyClosed()
		{
			return (gameObject.activeSelf && !m_isTransitioning);
		}

		private void Update()
		{
			if (m_isTransitioning && Time.deltaTime > 0)
			{
				// Example while closing: after 0.15 s the factor is 0.5 and y is -1.75.
				m_appearTimer += Time.deltaTime * m_blockerProgression;
				float appearFactor = Mathf.Clamp01(m_appearTimer/m_appearDuration);
				SetPosition(Mathf.Lerp(m_initialYPosition, 0.0f, appearFactor));

				// Clamping makes the end values exact, so these checks stop the transition; only
				// reaching 0 hides the blocker, which is what IsClosed reads.
				if (appearFactor == 0.0f || appearFactor == 1.0f)
				{
					m_isTransitioning = false;
                    if (m_doorOpeningVfx)
                    {
                        m_doorOpeningVfx.EndVfx();
                    }
                    if (appearFactor == 0.0f)
					{
						gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
