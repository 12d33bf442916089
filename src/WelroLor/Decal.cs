/*
 * Pooled decal with two quads, each given its color and texture once in Awake through a
 * per-renderer property block, plus an optional animation whose playback speed is set from a
 * requested duration.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[System.Serializable]
	public class DecalData
	{
		private static class DecalUniforms
		{
			public const string Color = "_Color";
			public const string MainTex = "_MainTex";
		}

		public MeshRenderer m_quad;
		public Texture m_texture;
		public Color m_color;

		[System.NonSerialized]
		public MaterialPropertyBlock m_block;

		public void SetDecal()
		{
			// A quad with no renderer or no texture is left unchanged.
			if ( !m_quad || !m_texture ) return;

			m_block = new MaterialPropertyBlock();
			m_quad.GetPropertyBlock( m_block );
			m_block.SetColor( DecalUniforms.Color, m_color );
			m_block.SetTexture( DecalUniforms.MainTex, m_texture );
			m_quad.SetPropertyBlock( m_block );
		}
	}

	public class Decal : PoolElement
	{
		private const string ANIMATION_NAME = "DecalProgression";

		public Animation m_animationComponent;
		public DecalData m_decal = new DecalData();
		public DecalData m_animatedDecal = new DecalData();

		private void Awake()
		{
			m_decal.SetDecal();
			m_animatedDecal.SetDecal();
		}

		public void StartAnimation( float animDuration )
		{
			if ( m_animationComponent )
			{
				m_animationComponent.Play();
				// Speed is the inverse of the duration, so a duration of 0.5 gives speed 2.
				m_animationComponent[ ANIMATION_NAME ].speed = 1f / animDuration;
			}
		}
	}
}
