/*
 * Parses material ids into a material type and element, and classifies material types by
 * universality and rarity. Every member is static and the class holds no per-instance state.
 * GearRankUpRecipe relies on the parser to turn recipe entries into typed materials.
 */
using System;
using System.Text.RegularExpressions;

namespace WelroLor
{
    public class GearMaterial
    {
        /// <summary>
        /// Returns false with defaults A_1 and Universal when the id does not match. When it
        /// matches but either part is not an enum name, it throws ArgumentException.
        /// </summary>
        public static bool GetMaterialDataFromID(string materialID, out MaterialType materialType, out MaterialElement materialElement)
        {
            MatchCollection matches = s_materialRegex.Matches(materialID);
            materialType = MaterialType.A_1;
            materialElement = MaterialElement.Universal;

            if (matches.Count == 0)
                return false;

            // The first group is greedy, so the split falls at the last underscore and type names
            // that contain underscores stay whole. For example, "Materials_B_3_Universal" gives
            // type B_3 and element Universal.
            GroupCollection groups = matches[0].Groups;
            string materialTypeStr = groups[1].Value;
            string materialElementStr = groups[2].Value;

            try
            {
                materialType = (MaterialType)Enum.Parse(typeof(MaterialType), materialTypeStr);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException(string.Format("Wrong format for id {0} : unknown material type {1}", materialID, materialTypeStr));
            }

            try
            {
                materialElement = (MaterialElement)Enum.Parse(typeof(MaterialElement), materialElementStr);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException(string.Format("Wrong format for id {0} : unknown material element {1}", materialID, materialElementStr));
            }

            return true;
        }

        static Regex s_materialRegex = new Regex("Materials_(\\S+)_(\\S+)");

        /// <summary>
        /// Exactly seven types, drawn from the A, C, D and E families, count as universal; every
        /// other type returns false.
        /// </summary>
        public static bool IsUniversal(MaterialType type)
        {
            return type == MaterialType.C_1
                || type == MaterialType.C_2
                || type == MaterialType.C_3
                || type == MaterialType.C_4
                || type == MaterialType.D_2
                || type == MaterialType.E_2
                || type == MaterialType.A_2;
        }

        /// <summary>
        /// Each listed type maps to a value from 1 to 5, with several types sharing 5; for example,
        /// B_3 gives 3. Any type not listed returns 0.
        /// </summary>
        public static int GetRarity(MaterialType type)
        {
            switch (type)
            {
                case MaterialType.A_1:
                case MaterialType.A_2:
                    return 5;
                case MaterialType.B_1:
                    return 1;
                case MaterialType.B_2:
                    return 2;
                case MaterialType.B_3:
                    return 3;
                case MaterialType.B_4:
                    return 4;
                case MaterialType.B_5:
                    return 5;
                case MaterialType.C_1:
                    return 2;
                case MaterialType.C_2:
                    return 3;
                case MaterialType.C_3:
                    return 4;
                case MaterialType.C_4:
                    return 5;
                case MaterialType.D_1:
                    return 3;
                case MaterialType.D_2:
                    return 5;
                case MaterialType.E_1:
                    return 4;
                case MaterialType.E_2:
                    return 5;
            }

            return 0;
        }
    }
}
