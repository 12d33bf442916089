using UnityEngine;

namespace WelroLor
{
    public partial class MightyStoryGameSystem
    {
        private partial class DropRepresentationSettings
        {
            /// <summary>
            /// An overload matching both type and rarity replaces the whole representation;
            /// otherwise the mesh comes from the list of the drop type and the effects and sounds
            /// from the rarity bundles. Only gear, material and coins have a mesh list.
            /// </summary>
            public void GetCollectiblePrefabs(DropType dropType, DropRarity dropRarity, out Mesh mesh, out GameObject idleVFX, out GameObject collectVFX, out SoundData idleSFX, out SoundData collectSFX)
            {
                DropVFXList vfx;
                DropSFXList sfx;

                DropRepresentationOverload overload = GetDropRepresentationOverload(dropType, dropRarity);
                if (overload != null)
                {
                    mesh = overload.m_overloadValue.Mesh;
                    vfx = overload.m_overloadValue.VFX;
                    sfx = overload.m_overloadValue.SFX;
                }
                else
                {
                    mesh = GetMeshList(dropType).GetRarityObject(dropRarity);
                    vfx = VFX.GetRarityObject(dropRarity);
                    sfx = SFX.GetRarityObject(dropRarity);
                }

                idleVFX = vfx != null ? vfx.m_idleVFX : null;
                collectVFX = vfx != null ? vfx.m_collectVFX : null;
                idleSFX = sfx != null ? sfx.m_idleSFX : null;
                collectSFX = sfx != null ? sfx.m_collectSFX : null;
            }

            private DropRarityMeshBundle GetMeshList(DropType dropType)
            {
                switch (dropType)
                {
                    case DropType.Gear:
                        return GearMeshList;
                    case DropType.Material:
                        return MaterialMeshList;
                    case DropType.Coins:
                        return CoinsMeshList;
                    default:
                        throw new System.ArgumentOutOfRangeException("No drop mesh for drop type \"" + dropType + "\" !");
                }
            }
        }
    }
}
