/*
 * Tags a scene object with a GameplayElementType that can be set in the inspector or at runtime,
 * such as Enemy for drop evaluation.
 */
using UnityEngine;

namespace WelroLor
{
    public class GameplayElement : MonoBehaviour
    {
        #region Public Properties
        
        public GameplayElementType ElementType
        {
            get { return m_elementType; }
            set { m_elementType = value; }
        }
	    #endregion        

        #region Editor

        [SerializeField] private GameplayElementType m_elementType;

	    #endregion
    }
}
