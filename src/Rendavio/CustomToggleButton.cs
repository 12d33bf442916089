/*
 * Makes a Slider behave as a two-state toggle: values above 0.5 count as on and switch the on/off
 * child objects, the thumb sprite and, when assigned, the label colour.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Rendavio
{
    [RequireComponent(typeof(Slider))]
    public class CustomToggleButton : MonoBehaviour
    {
        public GameObject OnElement;
        public GameObject OffElement;
        [SerializeField]
        private Image m_thumbImage;
        [SerializeField]
        private Sprite m_offTexture;
        [SerializeField]
        private Sprite m_onTexture;
        [SerializeField]
        public Text m_optionalText;
        [SerializeField]
        private Color m_offColor = Color.white;
        [SerializeField]
        private Color m_onColor = Color.white;


        private void Start()
        {
            var slider = GetComponent<Slider>();
            slider.onValueChanged.AddListener(OnValueChanged);
            // Applies the slider's starting value once, so the visuals match before the user first
            // moves it.
            OnValueChanged(slider.value);
        }

        private void OnValueChanged(float value)
        {
            // The threshold splits the slider range; for example, 0.5 itself counts as off and
            // 0.51 as on.
            var onValue = value > 0.5f;

            OnElement.SetActive(onValue);
            OffElement.SetActive(!onValue);

            var tex = onValue ? m_onTexture : m_offTexture;
            
            m_thumbImage.sprite = tex;
            if (m_optionalText != null)
            {
                var color = onValue ? m_onColor : m_offColor;
                m_optionalText.color = color;
             }
        }
    }
}
