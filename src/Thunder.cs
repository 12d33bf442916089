/*
 * Tints a directional light with the thunder color scaled by an intensity each frame, and switches
 * the global shader shadow color between a storm color and the variation's initial color.
 * Initialize must run before Update, because Update writes to the stored light.
 */
using UnityEngine;
using WelroLor;

public class Thunder : MonoBehaviour
{
	public Color m_thunderColor;
	public Color m_shadowColor;
	[Range(0, 1)]
	public float m_thunderIntensity;

	private Color m_currentShadowColor;
	private Color m_initialShadowColor;

	private Light m_light;
	
	public void Initialize(  VariationInfo variation, Light directionalLight)
	{
		m_light = directionalLight;
		m_initialShadowColor = variation.ShadowColor;
		m_currentShadowColor = m_initialShadowColor;
	}

	void Update()
	{
		float intensity = m_thunderIntensity;

		m_light.color = new Color(m_thunderColor.r, m_thunderColor.g, m_thunderColor.b, 1f) * intensity;
		// The 0.01 threshold separates thunder on from off, and m_currentShadowColor remembers the
		// last value sent, so the global shader color is written only when it changes.
		if(intensity >= 0.01 && m_currentShadowColor != m_shadowColor)
		{
		 	Shader.SetGlobalColor("_ShadowColor", m_shadowColor);
			m_currentShadowColor = m_shadowColor;
		}
		else if(intensity < 0.01 && m_currentShadowColor != m_initialShadowColor)
		{
			Shader.SetGlobalColor("_ShadowColor", m_initialShadowColor);
			m_currentShadowColor = m_initialShadowColor;
		}
	}
}
