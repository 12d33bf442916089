/*
 * Sets up a ring of cloud objects. Each instance gets its own copy of the cloud material, so the
 * ambient colour stays per instance. Initialize gives each cloud the shared mesh and that copy,
 * then sets the speed of the rotation animation from the revolution time. It runs in Awake and
 * again whenever the Inspector changes a value.
 */
using UnityEngine;
using System.Collections.Generic;

using Rendavio;

namespace WelroLor
{
	[RequireComponent(typeof(Animation))]
	public sealed class MightyClouds : MonoBehaviourExtended
	{
		[SerializeField] public Mesh m_cloudMesh;
		[SerializeField] private Material m_cloudMaterial;
		[SerializeField] private List<GameObject> m_clouds = new List<GameObject>();

		[SerializeField] public Color m_ambientColor = Color.white;

		[SerializeField] public float m_revolutionTime = 1f;

		private const string ANIMATION_NAME = "CloudRotation";

		private Material m_customCloudMaterial;

		void Awake()
		{
			// The copy keeps SetColor from changing the shared material asset.
			m_customCloudMaterial = new Material(m_cloudMaterial);
			Initialize();
		}

		void OnValidate()
		{
			Initialize();
		}

		public void Initialize()
		{
			// Before Awake creates the copy, for example when OnValidate runs in the editor, this
			// does nothing.
			if (m_customCloudMaterial == null) { return; }

			m_customCloudMaterial.SetColor("_AmbientColor", m_ambientColor);

			for (int i = 0; i < m_clouds.Count; ++i)
			{
				MeshFilter m = m_clouds[i].GetComponent<MeshFilter>();
				m.mesh = m_cloudMesh;

				MeshRenderer r = m_clouds[i].GetComponent<MeshRenderer>();
				r.sharedMaterial = m_customCloudMaterial;
			}

			Animation anim = GetComponent<Animation>();
			// Speed is 1/m_revolutionTime. For example, 4 gives 0.25, so the clip plays four times
			// slower. A value of 0 gives a speed of positive infinity.
			anim[ANIMATION_NAME].speed = 1/m_revolutionTime;
		}
	}
}
