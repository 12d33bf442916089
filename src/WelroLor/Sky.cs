/*
 * Applies a mesh and an ambient colour to this object's own renderer through a per-instance copy
 * of the sky material, so colour changes do not alter the shared asset. Awake makes the copy and
 * caches the components, then applies them. OnValidate re-applies inspector edits.
 */
using UnityEngine;

namespace WelroLor
{
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public class Sky : MonoBehaviour
	{
		[SerializeField] public Mesh m_mesh;
		[SerializeField] public Color m_ambientColor = Color.white;
		[SerializeField] private Material m_skyMaterial;

		private MeshFilter m_meshFilter;
		private MeshRenderer m_meshRenderer;
		private Material m_customSkyMaterial;

		public void Awake()
		{
			// The copy is made before Initialize, because Initialize does nothing until the copy
			// exists.
			m_customSkyMaterial = new Material(m_skyMaterial);

			m_meshFilter = GetComponent<MeshFilter>();
			m_meshRenderer = GetComponent<MeshRenderer>();
			Initialize();
		}
		
		private void OnValidate()
		{
			Initialize();
		}

		public void Initialize()
		{
			// OnValidate can run before Awake has created the copy and cached the components, so
			// it exits here until then.
			if(m_customSkyMaterial == null)
			{
				return;
			}

			m_customSkyMaterial.SetColor("_AmbientColor", m_ambientColor);

			m_meshFilter.mesh = m_mesh;
			m_meshRenderer.sharedMaterial = m_customSkyMaterial;
		}
	}
}
