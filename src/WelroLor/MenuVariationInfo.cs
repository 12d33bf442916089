using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
#if UNITY_EDITOR
	using UnityEditor;
#endif

	public class MenuVariationInfo : VariationInfo
	{
		public Texture2D EnvironmentDiffuseTexture;
		public Mesh SkyMesh;
		public Color CharacterColor;
		public Color SkyColor;
		public Color MenuDisabledColor;
		public List<MenuElement> MenuElements;

		public override void ApplyVariation()
		{
			ApplyGlobalShaderParameters();
			ApplyParametersToRenderSettings();

			if (!MightyMenuSystem.IsCreated())
				return;

			MenuVariationManager menuVariationManager = MightyMenuSystem.Instance.MenuVariationManager;
			ApplyParametersToCamera(menuVariationManager.Camera3D);
			ApplyParametersToEnvironmentMaterials(menuVariationManager.EnvironmentMaterials);
			menuVariationManager.Sky.m_mesh = SkyMesh;
			menuVariationManager.Sky.m_ambientColor = SkyColor;
			menuVariationManager.Sky.Initialize();
			ApplyParametersToVignetting(menuVariationManager.VignettingMaterial);
			menuVariationManager.CharacterMenuMaterial.SetColor("_OverlayColor", CharacterColor);
			menuVariationManager.MenuDisabledMaterial.SetColor("_GreyColor", MenuDisabledColor);
			menuVariationManager.OnMenuVariationApplied(this);
		}

		protected override void ApplyParametersToEnvironmentMaterial(Material mat)
		{
			base.ApplyParametersToEnvironmentMaterial(mat);
			// assuming the menu is mostly unlit with an additive light in front of it
			mat.DisableKeyword("POINT_LIGHT");
			mat.EnableKeyword("POINT_LIGHT_OFF");
			// update per variation data there
			mat.SetTexture("_MainTex", EnvironmentDiffuseTexture);
		}

		public void CreateMenuElements(Transform sceneTransform, Material material, ref List<GameObject> menuElements)
		{
			if (menuElements != null)
			{
				foreach(GameObject go in menuElements)
				{
					Object.Destroy(go);
				}
				menuElements.Clear();
			}
			
			menuElements = new List<GameObject>(MenuElements.Count);
			// update menu generative elements here
			foreach (MenuElement element in MenuElements)
			{
				GameObject go = Object.Instantiate(element.Prefab, sceneTransform);
				go.transform.localPosition = element.Position;
				go.GetComponent<Renderer>().sharedMaterial = material;
				menuElements.Add(go);
			}
		}

	}
}
