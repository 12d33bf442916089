using System;
namespace Mighty.Tools
{
    #region Attribute.
    
    /// <summary>
    /// This is a formula variable that can be referenced in the formula Excel sheet.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class FormulaVariableAttribute : System.Attribute
    {
        #region Members.
        
        /// <summary> If this is a formula variable in a collection, this is its key. </summary>
        private readonly int m_collectionIndex;
        
        /// <summary> The description of this variable. </summary>
        private readonly string m_documentation;
        
        /// <summary> The variable name to use to refer to this variable. </summary>
        private readonly string m_variableName;
        
        #endregion
        
        #region Methods.
        
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public FormulaVariableAttribute(string variableName) : this(-1, variableName, string.Empty) { }
        // ---------------------------------------- //
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public FormulaVariableAttribute(string variableName, string documentation) :
            this(-1, variableName, documentation)
        {
            // These assignments repeat what the chained constructor already set.
            m_documentation         = documentation;
            m_variableName          = variableName;
            m_collectionIndex       = -1;
        }
        // ---------------------------------------- //
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public FormulaVariableAttribute(int collectionIndex, string variableName) : this(collectionIndex, variableName, string.Empty) { }
        // ---------------------------------------- //
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public FormulaVariableAttribute(int collectionIndex, string variableName, string documentation)
        {
            // A collectionIndex of -1 means the variable is not part of a collection.
            m_documentation         = documentation;
            m_variableName          = variableName;
            m_collectionIndex       = collectionIndex;
        }
        // ---------------------------------------- //
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public FormulaVariableAttribute(int collectionIndex) : this(collectionIndex, string.Empty, string.Empty) { }
        // ---------------------------------------- //
        /// <summary> Gets the variable name. </summary>
        public string VariableName              { get { return m_variableName; } }
        // ---------------------------------------- //
        /// <summary> Gets the optional documentation. </summary>
        public string VariableDocumentation     { get { return m_documentation; } }
        // ---------------------------------------- //
        /// <summary> Gets the collection index. </summary>
        public int CollectionIndex              { get { return m_collectionIndex; } }
        
        #endregion
    }
    #endregion
}
