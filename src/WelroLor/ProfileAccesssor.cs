/*
 * Base for one scope of a profile's editable game data. The subclass's GetDefault table fixes
 * which property names exist, along with their type and default. The indexer reads a pending edit
 * from m_data first, then the Owner's federated profile in the public or private scope chosen by
 * IsPublic, then the default. Writes go only to m_data until a subclass's Commit sends them, and
 * Revert discards them.
 */
using System;
using System.Collections.Generic;
using Rendavio.Online.OMS;
using WelroLor;
using Rendavio.Online.RendezVous;
using Rendavio.Online.Guild;
using SimpleJSON;
using Rendavio.Online;
namespace WelroLor
{
    public abstract class ProfileAccesssor : IProfileAccessor
    {
        public MightyOnlineProfile Owner{ get; set; }
        
        public List<string> GetEditablePropertyNames()
        {
            List<string> propertyNames = new List<string>();
            // GetDefault is called again by every lookup here; names come out in the order its
            // dictionary enumerates them.
            foreach (var item in GetDefault())
            {
                propertyNames.Add(item.Key);
            }
            return propertyNames;
        }

        protected abstract Dictionary<string, PropertyInfo> GetDefault();

        public abstract void Commit();
        public PropertyInfo GetPropertyType(string propertyName)
        {
            PropertyInfo propertyInfo;
            GetDefault().TryGetValue(propertyName, out propertyInfo);
            return propertyInfo;
        }

        public bool ContainsKey(string propertyName)
        {
            return GetDefault().ContainsKey(propertyName);
        }

        public virtual object this[string propertyName]
        {
            get
            {
                PropertyInfo propertyInfo = GetPropertyType(propertyName);
                // Names missing from the default table read as null, even when a pending edit or
                // stored value exists.
                if (propertyInfo==null)
                {
                    return null;
                }
                object defaultValue = propertyInfo.DefaultValue;

                // A pending edit is returned as stored, without conversion to the declared
                // ContentType.
                if(m_data.ContainsKey(propertyName))
                {
                    return m_data[propertyName];
                }
                FederatedProfile federatedProfile = Owner.FederatedProfile;
                if (federatedProfile == null)
                {
                    return defaultValue;
                }
                JSONNode scopeNode = federatedProfile[IsPublic() ? "public" : "private"];
                if (scopeNode == null)
                {
                    return defaultValue;
                }
                JSONNode gameData = scopeNode[propertyName];
                // SimpleJSON's overloaded == treats the placeholder node returned for a missing
                // key as null, so a missing key also falls back to the default
                // value.
                if (gameData == null)
                {
                    return defaultValue;
                }
                // Stored JSON is converted to the declared type; a type other than Int, String or
                // Float yields null.
                if (propertyInfo.ContentType == ContentType.Int)
                {
                    return gameData.AsInt;
                }
                if (propertyInfo.ContentType == ContentType.String)
                {
                    return gameData.Value;
                }
                if (propertyInfo.ContentType == ContentType.Float)
                {
                    return gameData.AsFloat;
                }
                return null;
            }
            set
            {
                // Any name is accepted, but names outside the default table are never read back by
                // this getter.
                m_data[propertyName] = value;
            }
        }

        public void Revert()
        {
            m_data.Clear();
        }
        public bool HasDefaultValue(string propertyName)
        {
            // Without a federated profile the answer is false.
            if (Owner.FederatedProfile==null)
            {
                return false;
            }

            // The value checked is the effective one from the indexer: pending edit, then stored
            // value, then default. The result is true when that value is null or serialises to the
            // same JSON text as the node stored in the scope, and false when the stored node is
            // missing. Example: stored 5 with pending 5 gives true, while pending 7 gives false.
            object defaultValue = this[propertyName];
            if (defaultValue == null)
            {
                return true;
            }
            JSONData jsonValue = null;
            if (defaultValue is int)
            {
                jsonValue = new JSONData((int)defaultValue);
            }
            string gridValue = defaultValue as string;
            if (gridValue != null)
            {
                jsonValue = new JSONData(gridValue);
            }
            if (defaultValue is float)
            {
                jsonValue = new JSONData((float)defaultValue);
            }

            string scope =(IsPublic()) ? "public" : "private";

            JSONNode currentFedNode = Owner.FederatedProfile[scope][propertyName];

            if(currentFedNode!=null &&jsonValue!=null &&  currentFedNode.ToString() == jsonValue.ToString())
            {
                return true;
            }
            return false;
        }
        protected abstract bool IsPublic();



        /// <summary>
        /// Pending edits by property name; a subclass's Commit reads and clears it.
        /// </summary>
        protected MetaDataCollection m_data = new MetaDataCollection();

    }
}
