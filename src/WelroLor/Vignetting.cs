/*
 * Tints a vignetting material toward an alert color while the human player's health is low. The
 * tint strength comes from m_vignettingAnimation, which ManualUpdate uses as the blend factor.
 * ManualStart must run first: it stores the starting color, finds the Animation, and subscribes to
 * the player's health changes.
 */
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(Animation))]
    public class Vignetting : MonoBehaviour
    {
        private const string VIGNETTING_COLOR_UNIFORM = "_VignettingColor";
        /// <summary>
        /// Health is handled as a fraction, and 0.25 means a quarter of full health.
        /// </summary>
        private const float LOW_HEALTH_LIMIT = 0.25f;

        // serialized fields
        [SerializeField]
        private Material m_vignettingMaterial;
        [Range(0, 1)]
        [SerializeField]
        private float m_vignettingAnimation;

        // private fields
        private Animation m_lowHealthAnimation;
        private Color m_initialColor;
        private Color m_currentColor;
        [SerializeField]
        private Color m_vignettingAlertColor = Color.red;

        public void ManualStart()
        {
            // The color read from the material at start is the base color that every later blend
            // starts from.
            m_initialColor = m_vignettingMaterial.GetColor(VIGNETTING_COLOR_UNIFORM);
            m_currentColor = m_initialColor;
            m_lowHealthAnimation = GetComponent<Animation>();

            // When no entities manager or human player exists, no subscription is made and the
            // tint never changes.
            if (WelroLorEntitiesManager.IsCreated())
            {
                var humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
                if(humanPlayer != null)
                {
                    humanPlayer.HealthWatcher.Add(OnHealthChanged);
                }
            }
        }

        public void OnHealthChanged(float newHealthPercentage)
        {
            // The animation plays only for health in the range (0, 0.25]. A health of 0 falls into
            // the else branch and stops it.
            if (newHealthPercentage <= LOW_HEALTH_LIMIT && newHealthPercentage > 0.0f)
            {
                if (!m_lowHealthAnimation.isPlaying)
                {
                    m_lowHealthAnimation.Play();
                }
            }
            else if (m_lowHealthAnimation.isPlaying)
            {
                m_lowHealthAnimation.Stop();
                // The blend factor is reset on stop, so the next ManualUpdate brings the material
                // back to its initial color.
                m_vignettingAnimation = 0.0f;
            }
        }

        public void ManualUpdate()
        {
            // Example: a blend factor of 0.5 gives the color halfway between the initial color and
            // the alert color.
            Color nextColor = Color.Lerp(m_initialColor, m_vignettingAlertColor, m_vignettingAnimation);
            // The material is only written when the color actually changes, which avoids a
            // SetColor call on every frame.
            if (m_currentColor != nextColor)
            {
                m_vignettingMaterial.SetColor(VIGNETTING_COLOR_UNIFORM, nextColor);
                m_currentColor = nextColor;
            }
        }
    }
}
