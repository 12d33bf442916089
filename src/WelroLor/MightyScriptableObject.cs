namespace WelroLor
{
    using System.Reflection;
    using UnityEngine;

	/// <summary>
	/// A LoadOnDemand field stores a Guid string and names the public field that holds the asset,
	/// so the asset can be loaded and released separately.
	/// </summary>
	public abstract class MightyScriptableObject : ScriptableObject, ISerializationCallbackReceiver
	{
        public static readonly string[] s_ResourcesFolders	= { @"Assets/Resources" };

        public string Name;
        public string Guid;

        /// <summary>
        /// Keeps each Guid string in step with the asset currently loaded; when the asset field is
        /// null the saved Guid is left unchanged.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            // Iterate all fields to check which are of this class type and have the LoadOnDemand attribute.           
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public|BindingFlags.Instance))
            {                
                object[] att = field.GetCustomAttributes(typeof(LoadOnDemand), true);
                // LoadOnDemand is not multi-use, so a field has either none or one.
                if(att.Length != 1)
                    continue;

                var loadOnDemand = (LoadOnDemand)(att[0]);

                // Set the corresponding Guid.
                FieldInfo guidField = GetType().GetField(loadOnDemand.FieldName);                
                var asset = (MightyScriptableObject)guidField.GetValue(this);
                if(asset != null)                                    
                    field.SetValue(this, asset.Guid);                
            }
        }

        public virtual void OnAfterDeserialize()
        {
        }        

        // Load all LoadOnDemand assets.
        public void Load()
        {
            // Iterate all fields to check which are of this class type and have the LoadOnDemand attribute.           
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance))
            {                
                object[] att = field.GetCustomAttributes(typeof(LoadOnDemand), true);
                if(att.Length != 1)
                    continue;

                var loadOnDemand = (LoadOnDemand)(att[0]);

                // Set the asset to the corresponding field.
                FieldInfo assetField = GetType().GetField(loadOnDemand.FieldName);
                var guid = (string)(field.GetValue(this));
                // An empty Guid leaves the asset field untouched.
                if(string.IsNullOrEmpty(guid) == false)                    
                    assetField.SetValue(this, MightyAssetDatabase.GetAsset((string)(field.GetValue(this)), MightyAssetDatabase.c_objectResourcePath));
            }   
        }

        // Unload all LoadOnDemand assets.
        public void Unload()
        {
           // Iterate all fields to check which are of this class type and have the LoadOnDemand attribute.           
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance))
            {
                object[] att = field.GetCustomAttributes(typeof(LoadOnDemand), true);
                if(att.Length != 1)
                    continue;

                var loadOnDemand = (LoadOnDemand)(att[0]);

                // Remove the asset from the corresponding field.
                FieldInfo assetField = GetType().GetField(loadOnDemand.FieldName);
                var asset = (MightyScriptableObject)assetField.GetValue(this);
                if(asset == null)
                    continue;
                    
                // Nested on-demand assets are unloaded first, then the asset is released and the
                // field cleared; the Guid stays so Load can fetch it again.
                asset.Unload();
                MightyAssetDatabase.ReleaseAsset(asset, MightyAssetDatabase.c_objectResourcePath);
                assetField.SetValue(this, null);
            } 
        }
	}
}
