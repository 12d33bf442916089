/*
 * Stores display names for gear types, keyed by the enum's int value. GetTypeName falls back to
 * the enum member name when no name is registered.
 */
using System.Collections.Generic;

namespace WelroLor
{
    public class GearTypeNameDictionary : Dictionary<int, string>
    {
        public GearTypeNameDictionary()
            : base()
        {
        }

        /// <summary>
        /// Adding the same gear type twice throws, as Dictionary.Add does.
        /// </summary>
        public void Add(GearType gearType, string typeName)
        {
            Add((int)gearType, typeName);
        }

        public string GetTypeName(GearType gearType)
        {
            string typeName = null;
            if (!TryGetValue((int)gearType, out typeName))
                return gearType.ToString();

            return typeName;
        }
    }
}
