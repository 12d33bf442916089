/*
 * Shows a material thumbnail with an optional count label. Initialize picks the sprite for the
 * given type and element, and shows the label only when count arguments are given. The label text
 * is built from the serialized format string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MightyMaterialUI : MonoBehaviour
    {
        [SerializeField]
        private Image       m_materialThumbnail;

        [SerializeField]
        private Text        m_countText;
        [SerializeField]
        private string      m_countTextStringFormat = "x{0}";

        private MaterialType    m_materialType;
        private MaterialElement m_materialElement;

        public virtual void Initialize( MaterialType materialType, MaterialElement materialElement, params object[] countParameters )
        {
            m_materialType = materialType;
            m_materialElement = materialElement;
            var onBattlefieldMaterialSprite = MightyCardData.GetMaterialThumbnail( materialType, materialElement );

            if( null == m_materialThumbnail )
            {
                throw new System.Exception( "Material Thumbnail not defined." );
            }

            m_materialThumbnail.sprite = onBattlefieldMaterialSprite;


            if( null == m_countText )
            {
                throw new System.Exception( "Count Text not defined." );
            }

            // With no count arguments the label is hidden and its previous text is left untouched.
            var shouldDisplayText = (countParameters.Length > 0);
            m_countText.gameObject.SetActive( shouldDisplayText );
            if( shouldDisplayText )
            {
                UpdateCountText( countParameters );
            }
        }

        /// <summary>
        /// Arguments must cover every placeholder in the format, or string.Format throws a
        /// FormatException.
        /// </summary>
        protected void UpdateCountText( params object[] parameters )
        {
            m_countText.text = string.Format( m_countTextStringFormat, parameters );
        }
    }
}
