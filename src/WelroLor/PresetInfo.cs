/*
 * Visual preset asset: for each environment alias it keeps a list of PresetElement prefabs, and it
 * also holds an albedo texture, a light orientation and a tile-size reference object. GetElements
 * maps an alias to its list, and GetElement, GetPrefab and InstanciatePrefab build on it.
 * Instancing picks a weighted random alternative, a random allowed cardinal orientation, and then
 * assigns materials from the data manager. ApplyPreset writes the texture and light rotation into
 * shared scene state. Grid-to-world conversions use the bounds of the tile reference.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace WelroLor
{
	[Serializable]
	public class PresetInfo : MightyScriptableObject
	{
		public PresetSoundData PresetSoundData;

		public Texture2D AlbedoTexture;
		public Quaternion LightOrientation;
		public GameObject TileSizeReference;
		public GameObject GroundBase;
		public GameObject Door;
		public List<PresetElement> FloorElements;
		public List<PresetElement> BridgeElements;
		public List<PresetElement> BridgeStartElements;
		public List<PresetElement> BridgeCliffElements;
		public List<PresetElement> CliffElements;
		public List<PresetElement> WallElements;
		public List<PresetElement> WallDeepElements;
		public List<PresetElement> PillarElements;
		public List<PresetElement> PillarDeepElements;
		public List<PresetElement> DeepElements;
		public List<PresetElement> RoofElements;
		public List<PresetElement> PropElements;
		public List<PresetElement> LandmarkElements;
		public List<PresetElement> DestructibleElements;
		public List<PresetElement> TeleportElements;
		public List<PresetElement> AnimatedElements;
		private const string s_albedoUniform = "_MainTex";

		public PresetInfo() {
			FloorElements = new List<PresetElement>();
			BridgeElements = new List<PresetElement>();
			BridgeStartElements = new List<PresetElement>();
			BridgeCliffElements = new List<PresetElement>();
			CliffElements = new List<PresetElement>();
			WallElements = new List<PresetElement>();
			WallDeepElements = new List<PresetElement>();
			PillarElements = new List<PresetElement>();
			PillarDeepElements = new List<PresetElement>();
			DeepElements = new List<PresetElement>();
			RoofElements = new List<PresetElement>();
			PropElements = new List<PresetElement>();
			LandmarkElements = new List<PresetElement>();
			DestructibleElements = new List<PresetElement>();
			TeleportElements = new List<PresetElement>();
			AnimatedElements = new List<PresetElement>();
		}

		/// <summary>
		/// Forwards the element's material alias and caster flag.
		/// </summary>
		public static void ApplyMaterials(MightyDataManager dataManager, PresetElement element, GameObject go )
		{
			ApplyMaterials(dataManager, element.MaterialAlias, element.Caster, go);
		}
		
		/// <summary>
		/// Fetches two materials for the alias, one requested with true and one with false. Each
		/// renderer in the hierarchy is then assigned one of them by its name, and matching
		/// particle renderers are switched to the shared environment VFX material.
		/// </summary>
		public static void ApplyMaterials(MightyDataManager dataManager, MightyMaterialAlias materialAlias, bool caster, GameObject go)
		{
			Renderer[] rds = go.GetComponentsInChildren<Renderer>( );
			Material topMaterial = dataManager.GetMaterialFromAlias(materialAlias , true);
			Material sideMaterial = dataManager.GetMaterialFromAlias(materialAlias , false);
			
			foreach (Renderer rd in rds) {
				Material targetMat = null;
				// Name rules: a name ending in "_top" always gets the true material. Other names
				// containing "shadow" get null, which clears their material. Every other renderer
				// gets the true material when caster is set and the false material otherwise.
				if (rd.name.EndsWith( "_top" )) {
					targetMat = topMaterial;
				}
				else if(!rd.name.Contains( "shadow" )){
					targetMat = caster ? topMaterial : sideMaterial;
				}
				rd.sharedMaterial = targetMat;
			}
			
			//for particlesystems
			ParticleSystemRenderer[] particleSystem = go.GetComponentsInChildren<ParticleSystemRenderer>(true);
			Material vfxMaterial = dataManager.EnvironmentVfxMaterial;
			foreach( ParticleSystemRenderer rdParticles in particleSystem)
			{
				// Reading Renderer.material gives the renderer its own material instance. That
				// instance keeps the original name as a prefix, so the StartsWith test still
				// matches.
				Material mat = rdParticles.material;
				if(mat.name.StartsWith("EnvironmentVfx"))
				{
					rdParticles.material = vfxMaterial ;
				}
			}
		}

		/// <summary>
		/// Yaw rotations about Vector3.up: North 0, East 90, South 180 and West 270 degrees.
		/// </summary>
		static private readonly Dictionary<OrientationConstraint, Quaternion> CardinalQuaternions = new Dictionary<OrientationConstraint, Quaternion>
			{
				{ OrientationConstraint.North, Quaternion.AngleAxis(0f, Vector3.up) },
				{ OrientationConstraint.East, Quaternion.AngleAxis(90f, Vector3.up) },
				{ OrientationConstraint.South, Quaternion.AngleAxis(180f, Vector3.up) },
				{ OrientationConstraint.West, Quaternion.AngleAxis(270f, Vector3.up) },
			};

		/// <summary>
		/// Uses the world-space bounds of the first MeshRenderer under TileSizeReference, so the
		/// reference's own scale and rotation affect the result. A MeshRenderer must exist there.
		/// </summary>
		public Vector3 GetTileSize()
		{
			MeshRenderer mRender = TileSizeReference.GetComponentInChildren<MeshRenderer>( );
			return(mRender.bounds.size);
		}
		/// <summary>
		/// Width goes on x and depth on z, and height is always 0. For example, a tile size of (2,
		/// 1, 3) and a size of (4, 5) give (8, 0, 15).
		/// </summary>
		public Vector3 ToAbsoluteSize(IntVector2 size)
		{
			Vector3 mScale = GetTileSize();
			return new Vector3(mScale.x * size.x, 0.0f, mScale.z * size.y);
		}

		/// <summary>
		/// Finds the tile size again on every call before passing it to VectorUtils.multiply
		/// together with the position.
		/// </summary>
		public Vector3 ToAbsolutePosition(Vector3 position)
		{
			Vector3 mScale = GetTileSize();
			
			return(Mighty.Tools.Utils.VectorUtils.multiply( mScale , position ));
		}

		/// <summary>
		/// RangeStart holds the running total up to and including this slot, so it works as the
		/// exclusive upper end of the slot's range.
		/// </summary>
		private struct RndSlot
		{
			public GameObject Prefab;
			public int RangeStart;
		}

		/// <summary>
		/// Returns null when no element is found, when no prefab is chosen, or when instantiation
		/// yields nothing. Materials are assigned only to an instance that was created.
		/// </summary>
		public GameObject InstanciatePrefab(MightyDataManager dataManager, EnvironmentAliases alias, int index, Vector3 position, Quaternion orientation, bool defaultIfInvalid = true)
		{
			PresetElement element = GetElement(alias, index, defaultIfInvalid);
			GameObject prefab = null;
			GameObject instancedGo = null;

			if (element != null)
			{
				// The orientation is resolved before the prefab is chosen, so a constrained
				// element uses up a Random value even when it ends up with no prefab.
				Quaternion localOrientation = GetOrientation(element, orientation);

				if (element.AlternativeElements != null && element.AlternativeElements.Count > 0)
				{
					prefab = GetRandomAlternative(element);
				}
				else if (element.Prefab != null)
				{
					prefab = element.Prefab;
				}

				if (prefab != null)
				{
					instancedGo = ObjectHelpers.InstanciatePrefab(prefab, position, localOrientation);
				}
			}

			if (instancedGo != null)
			{
				ApplyMaterials(dataManager, element, instancedGo);
			}

			return instancedGo;
		}

		/// <summary>
		/// NoConstraint passes the given orientation through unchanged. Any other value ignores
		/// that orientation and picks uniformly among the cardinal flags that are set. For example,
		/// North|South calls Random.Range(0, 2), which gives 0 or 1 and so 0 or 180 degrees. At
		/// least one of the four flags is expected.
		/// </summary>
		private static Quaternion GetOrientation(PresetElement element, Quaternion orientation)
		{
			if (element.OrientationConstraint == OrientationConstraint.NoConstraint)
			{
				return orientation;
			}

			var candidates = new List<OrientationConstraint>();
			var quaternions = new List<Quaternion>();
			if ((element.OrientationConstraint & OrientationConstraint.North) == OrientationConstraint.North)
			{
				candidates.Add(OrientationConstraint.North);
				quaternions.Add(CardinalQuaternions[OrientationConstraint.North]);
			}
			if ((element.OrientationConstraint & OrientationConstraint.East) == OrientationConstraint.East)
			{
				candidates.Add(OrientationConstraint.East);
				quaternions.Add(CardinalQuaternions[OrientationConstraint.East]);
			}
			if ((element.OrientationConstraint & OrientationConstraint.South) == OrientationConstraint.South)
			{
				candidates.Add(OrientationConstraint.South);
				quaternions.Add(CardinalQuaternions[OrientationConstraint.South]);
			}
			if ((element.OrientationConstraint & OrientationConstraint.West) == OrientationConstraint.West)
			{
				candidates.Add(OrientationConstraint.West);
				quaternions.Add(CardinalQuaternions[OrientationConstraint.West]);
			}

			int orientationIndex = UnityEngine.Random.Range(0, candidates.Count);
			return(quaternions[orientationIndex]);
		}
		
		/// <summary>
		/// Orders by Probability, lowest first.
		/// </summary>
		private static int SortByProba(PresetAlternativeElement left, PresetAlternativeElement right)
		{
			return(left.Probability.CompareTo(right.Probability));
		}
		
		/// <summary>
		/// Weighted pick between the alternatives and the main prefab. For example, alternative
		/// weights 2 and 3 with main weight 5 give a total of 10 and slot ends of 2, 5 and 10. A
		/// roll of 0–1 picks the first alternative, 2–4 the second, and 5–9 the main prefab. A
		/// zero-weight entry is never picked.
		/// </summary>
		private static GameObject GetRandomAlternative(PresetElement element)
		{
			int slotsCount = element.AlternativeElements.Count + 1;
			List<RndSlot> slots = new List<RndSlot>(slotsCount);
			
			// Precompute maximum
			int total = element.MainProbability;
			for (int i = 0 ; i < element.AlternativeElements.Count ; i++)
			{
				total += element.AlternativeElements[i].Probability;
			}
			
			// Build slots
			int currCount = 0;
			for (int i = 0 ; i < element.AlternativeElements.Count ; i++)
			{
				currCount += element.AlternativeElements[i].Probability;
				slots.Add(new RndSlot { Prefab = element.AlternativeElements[i].Prefab,  RangeStart = currCount });
			}
			// Since no need to take main in the middle, just put it at the end
			slots.Add(new RndSlot { Prefab = element.Prefab, RangeStart = currCount + element.MainProbability });

			// Determine target prefab
			int prob = UnityEngine.Random.Range(0, total);
			for (int i = 0 ; i < slots.Count ; i++)
			{
				if (prob < slots[i].RangeStart)
				{
					return(slots[i].Prefab);
				}
			}
			// Reached when every weight is zero: Random.Range(0, 0) returns 0, and no slot end is
			// greater than 0.
			return(null);
		}

		/// <summary>
		/// Returns only the main prefab, never an alternative, and applies the same fallback as
		/// GetElement.
		/// </summary>
		public GameObject GetPrefab(EnvironmentAliases alias, int index, bool defaultIfInvalid = true)
		{
			PresetElement element = GetElement(alias, index, defaultIfInvalid);
			GameObject result = null;
			if (element != null)
			{
				result = element.Prefab;
			}
			return(result);
		}

		/// <summary>
		/// Collects main and alternative prefabs, skipping nulls and keeping duplicates. The alias
		/// must map to a list.
		/// </summary>
		public List<GameObject> GetPrefabs(EnvironmentAliases alias)
		{
			List<PresetElement> elements = GetElements(alias);
			List<GameObject> list = new List<GameObject>();
			foreach (PresetElement element in elements)
			{
				if (element.Prefab != null)
					list.Add(element.Prefab);

				foreach (PresetAlternativeElement alternative in element.AlternativeElements)
				{
					if (alternative.Prefab != null)
						list.Add(alternative.Prefab);
				}
			}
			return list;
		}

		public List<GameObject> GetAllPrefabs()
		{
			List<GameObject> list = new List<GameObject>();

			// Covers every alias except Null, so each of them must be mapped in GetElements.
			foreach (EnvironmentAliases alias in Enum.GetValues(typeof(EnvironmentAliases)))
			{
				if (alias == EnvironmentAliases.Null)
					continue;

				List<PresetElement> elements = GetElements(alias);
				foreach (PresetElement element in elements)
				{
					if (element.Prefab != null)
						list.Add(element.Prefab);

					foreach (PresetAlternativeElement alternative in element.AlternativeElements)
					{
						if (alternative.Prefab != null)
							list.Add(alternative.Prefab);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// An in-range index selects its element. When defaultIfInvalid is set, the alias is not
		/// Null and the list is not empty, a missing element or one with a null Prefab is replaced
		/// by element 0. For example, index 7 on a list of three gives elements[0]. With
		/// defaultIfInvalid false, an out-of-range index gives null.
		/// </summary>
		public PresetElement GetElement(EnvironmentAliases alias, int index, bool defaultIfInvalid = true)
		{
			List<PresetElement> elements = GetElements(alias);
			PresetElement result = null;
			if (elements != null && index > -1 && index < elements.Count)
			{
				result = elements[index];
			}
			
			if (alias != EnvironmentAliases.Null && defaultIfInvalid && elements != null && elements.Count > 0)
			{
				if (result == null || result.Prefab == null)
				{
					result = elements[0];
				}
			}

			return(result);
		}

		/// <summary>
		/// Gives 0 for an alias that has no list.
		/// </summary>
		public int GetElementCount(EnvironmentAliases alias)
		{
			int count = 0;
			List<PresetElement> elements = GetElements(alias);
			if (elements != null)
			{
				count = elements.Count;
			}
			return(count);
		}
		/// <summary>
		/// Any alias not listed here, Null included, returns null.
		/// </summary>
		public List<PresetElement> GetElements(EnvironmentAliases alias)
		{
			switch (alias)
			{
				case EnvironmentAliases.Floor: return(FloorElements);
				case EnvironmentAliases.Cliff: return(CliffElements);
				case EnvironmentAliases.Bridge: return(BridgeElements);
				case EnvironmentAliases.BridgeStart: return(BridgeStartElements);
				case EnvironmentAliases.BridgeCliff: return(BridgeCliffElements);
				case EnvironmentAliases.Wall: return(WallElements);
				case EnvironmentAliases.WallDeep: return(WallDeepElements);
				case EnvironmentAliases.Pillar: return(PillarElements);
				case EnvironmentAliases.PillarDeep: return(PillarDeepElements);
				case EnvironmentAliases.Deep: return(DeepElements);
				case EnvironmentAliases.Roof: return(RoofElements);
				case EnvironmentAliases.Prop: return(PropElements);
				case EnvironmentAliases.Landmark: return(LandmarkElements);
				case EnvironmentAliases.Destructible: return(DestructibleElements);
				case EnvironmentAliases.Teleport: return(TeleportElements);
				case EnvironmentAliases.Animated: return (AnimatedElements);
			}
			return(null);
		}

		/// <summary>
		/// Returns the first index whose main prefab name matches exactly and case-sensitively.
		/// Alternatives are not searched, and -1 means no match.
		/// </summary>
		public int FindElementIndexFromName(EnvironmentAliases alias, string name)
		{
			List<PresetElement> elements = GetElements(alias);
			int result = -1;
			if (elements != null)
			{
				int count = elements.Count;
				for (int i = 0; i < count; ++i)
				{
					GameObject go = elements[i].Prefab;
					if (go != null &&  go.name.Equals(name))
					{
						result = i;
						break;
					}
				}
			}
			return(result);
		}

		/// <summary>
		/// Sets the albedo on every environment material the data manager returns, so it changes
		/// shared materials for every object that uses them. It then rotates only the first
		/// directional light found.
		/// </summary>
		public void ApplyPreset()
		{
			List<Material> allMaterials = MightyDataManager.Instance.GetAllEnvironmentMaterials();
			
			foreach( Material mat in allMaterials )
			{
				if( mat != null )
					mat.SetTexture( s_albedoUniform , AlbedoTexture );
			}
			
			// Update Light
			Light[] allLights = Light.GetLights(LightType.Directional, 0);
			if (allLights != null && allLights.Length > 0)
			{
				allLights[0].transform.rotation = LightOrientation;
			}
		}

		/// <summary>
		/// Compares by reference against both main and alternative prefabs.
		/// </summary>
		public bool IsPrefabOf(EnvironmentAliases alias, GameObject gameObject)
		{
			List<PresetElement> elements = GetElements(alias);
			foreach (PresetElement element in elements)
			{
				if (element.Prefab == gameObject)
					return true;

				foreach (PresetAlternativeElement alternative in element.AlternativeElements)
				{
					if (alternative.Prefab == gameObject)
						return true;
				}
			}
			return false;
		}
	}
}
