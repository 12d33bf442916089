/*
 * Scene-wide singleton that exposes inspector-assigned VFX objects through read-only properties:
 * teleporter and hero effects, each in an in and an out form, plus the reflect effect and its hit
 * effect. It only holds these references and creates or plays nothing itself.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class InGameVFX : SingletonMonoBehaviour<InGameVFX>
	{
        [SerializeField, Header("Hero VFX")]
        private GameObject m_teleporterIn;
        [SerializeField]
        private GameObject m_teleporterOut;
        [SerializeField]
        private GameObject m_heroTeleportIn;
        [SerializeField]
        private GameObject m_heroTeleportOut;

        [SerializeField, Header("Reflect VFX")]
        private GameObject m_reflectVfxPrefab;
        [SerializeField]
        private GameObject m_reflectHitVfxPrefab;

        public GameObject TeleporterIn { get { return m_teleporterIn; } }
        public GameObject TeleporterOut { get { return m_teleporterOut; } }
        public GameObject HeroTeleportIn { get { return m_heroTeleportIn; } }
        public GameObject HeroTeleportOut { get { return m_heroTeleportOut; } }
        public GameObject ReflectVfxPrefab { get { return m_reflectVfxPrefab; } }
        public GameObject ReflectHitVfxPrefab { get { return m_reflectHitVfxPrefab; } }
    }
}
