/*
 * Describes the materials a gear rank-up costs and adds them to a resources pack. Each entry is
 * parsed from an id string and a count string into a type, an element and a count.
 */
using Rendavio;
using System;

namespace WelroLor
{
    public struct GearRankUpRecipe
    {
        public struct RankUpRecipeMaterialDescription
        {
            public MaterialType m_materialType;
            public MaterialElement m_materialElement;
            public uint m_materialCount;

            /// <summary>
            /// The count is parsed first and throws on anything that is not a uint, such as "-1" or
            /// "". Then an id that does not match the material pattern throws InvalidCastException.
            /// Unknown type or element names surface as ArgumentException from GearMaterial.
            /// </summary>
            public RankUpRecipeMaterialDescription(string materialID, string materialCount)
            {
                if (!uint.TryParse(materialCount, out m_materialCount))
                    throw new Exception(string.Format("could not parse materialCount {0} to uint, for materialID {1}", materialCount, materialID));

                if (!GearMaterial.GetMaterialDataFromID(materialID, out m_materialType, out m_materialElement))
                    throw new InvalidCastException(string.Format("MaterialID \"{0}\" could not be parsed correctly.", materialID));
            }
        }

        public RankUpRecipeMaterialDescription[] m_requiredMaterials;

        /// <summary>
        /// Adds each entry's count into the cell indexed by type and element, so two entries for
        /// the same material accumulate. An unset array throws.
        /// </summary>
        public void AddToResourcesPack(ref MightyResourcesPack costPack)
        {
            for (int requiredMaterialIndex = 0; requiredMaterialIndex < m_requiredMaterials.Length; requiredMaterialIndex++)
                costPack.Materials[(int)m_requiredMaterials[requiredMaterialIndex].m_materialType, (int)m_requiredMaterials[requiredMaterialIndex].m_materialElement] += m_requiredMaterials[requiredMaterialIndex].m_materialCount;
        }
    }
}
