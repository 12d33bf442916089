/*
 * Field attribute naming a companion field. MightyScriptableObject stores that field's asset Guid
 * here and loads the asset back from it.
 */
using System;

namespace WelroLor
{
    [AttributeUsage(AttributeTargets.Field)]
    [Serializable]
    public class LoadOnDemand : Attribute
    {
        private string m_fieldName;

        public LoadOnDemand(string fieldName)
        {
            m_fieldName = fieldName;
        }

        public string FieldName
        {
            get { return m_fieldName; }
        }
    }
}
