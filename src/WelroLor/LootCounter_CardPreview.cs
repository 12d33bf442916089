/*
 * Animated card preview that the loot counter shows for each gathered drop and slides toward a
 * target. Its Animator runs at speed 0 and is stepped only by ManualUpdate with GUI delta time, so
 * the show and hide animations follow GUI time. Start creates the card as a child and measures the
 * show clip once. Every Show call fills the card and returns that measured length, which the
 * caller uses as the time to keep the preview up.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(RectTransform))]
	public class LootCounter_CardPreview : MonoBehaviourExtended
	{
		private Animator m_Animator;
		private RectTransform m_RectTransform;
		/// <summary>
		/// Local position recorded in Awake; Translate blends from here when progress is 0.
		/// </summary>
		private Vector3 m_RectTransformLocalPositionBackup;

		private MightyCard m_CardPreview;

		[SerializeField]
		private GameObject m_AppearanceEffects;
		[SerializeField]
		private GameObject m_TrailEffects;
		private GUIParticleSystem m_AppearanceParticleSystem;
		private GUIParticleSystem m_TrailParticleSystem;

		[SerializeField]
		private float m_Progress;
		private float m_ShowDuration;

		void Awake()
		{
			m_Animator = GetComponent<Animator>();
			m_RectTransform = GetComponent<RectTransform>();

			m_RectTransformLocalPositionBackup = m_RectTransform.localPosition;

			if (m_AppearanceEffects != null)
			{
				m_AppearanceParticleSystem = m_AppearanceEffects.GetComponent<GUIParticleSystem>();

				if (m_AppearanceParticleSystem == null)
				{
					m_AppearanceParticleSystem = m_AppearanceEffects.AddComponent<GUIParticleSystem>();
				}
			}
			if (m_TrailEffects != null)
			{
				m_TrailParticleSystem = m_TrailEffects.GetComponent<GUIParticleSystem>();

				if (m_TrailParticleSystem == null)
				{
					m_TrailParticleSystem = m_TrailEffects.AddComponent<GUIParticleSystem>();
				}
			}
		}

		private void Start()
		{
			m_Animator.speed = 0.0f;

			// The card instance is created once here and refilled by each Show, so Show needs
			// Start to have run.
			m_CardPreview = MightyCardData.InstantiateMightyCard(CardFormat.Normal, null);
			
			m_CardPreview.transform.SetParent(transform);

			RectTransform rectTransform = m_CardPreview.transform as RectTransform;
			rectTransform.localPosition = Vector3.zero;
			rectTransform.localScale = Vector3.one;

			InitializeShowDuration();
		}

		/// <summary>
		/// Fires OnShow and steps the animator so layer 0's current clip can be read; that clip's
		/// length becomes the duration every Show returns. OnHide then returns the preview to its
		/// hidden state, and both particle groups are stopped.
		/// </summary>
		private void InitializeShowDuration()
		{
			m_Animator.SetTrigger("OnShow");
			m_Animator.Update(0.01f);
			AnimatorClipInfo[] animationClipInfos = m_Animator.GetCurrentAnimatorClipInfo(0);
			m_ShowDuration = animationClipInfos[0].clip.length;

			m_Animator.SetTrigger("OnHide");
			m_Animator.Update(0.01f);
			StopAppearanceEffects();
			StopTrailEffects();
		}

		public override void ManualUpdate()
		{
			float dt = TimeManager.GUIDeltaTime;
			if (dt == 0.0f)
			{
				return;
			}

			// Speed is raised only for this manual step and dropped back to 0, so the animator
			// advances only here.
			m_Animator.speed = 1.0f;
			m_Animator.Update(dt);
			m_Animator.speed = 0.0f;
		}

		public float Show(GearDrop gearDrop)
		{
			m_CardPreview.SetCardData(gearDrop);
			
			return Show();
		}

		/// <summary>
		/// Material drops also set every particle start colour to white; the gear overload leaves
		/// the colour as it was.
		/// </summary>
		public float Show(MaterialDrop materialDrop)
		{
			m_CardPreview.SetCardData(materialDrop);
			SetEffectsColor(Color.white);
			
			return Show();
		}

		public float Show()
		{
			m_Progress = 0.0f;

			m_Animator.SetTrigger("OnShow");

			return m_ShowDuration;
		}

		public void Hide()
		{
			m_Animator.SetTrigger("OnHide");
		}

		public void PlayAppearanceEffects()
		{
			m_AppearanceParticleSystem.PlayParticles();
		}
		public void StopAppearanceEffects()
		{
			m_AppearanceParticleSystem.StopParticles();
		}

		public void PlayTrailEffects()
		{
			m_TrailParticleSystem.PlayParticles();
		}
		public void StopTrailEffects()
		{
			m_TrailParticleSystem.StopParticles();
		}

		public void ShowEffects()
		{
			m_AppearanceParticleSystem.ShowParticles();
			m_TrailParticleSystem.ShowParticles();
		}
		public void HideEffects()
		{
			m_AppearanceParticleSystem.HideParticles();
			m_TrailParticleSystem.HideParticles();
		}

		public void SetEffectsColor(Color color)
		{
			int i;

			int appearancePSCount = m_AppearanceParticleSystem.ParticleSystems.Length;
			for (i = 0; i < appearancePSCount; i++)
			{
				m_AppearanceParticleSystem.ParticleSystems[i].startColor = color;
			}

			int trailPSCount = m_TrailParticleSystem.ParticleSystems.Length;
			for (i = 0; i < trailPSCount; i++)
			{
				m_TrailParticleSystem.ParticleSystems[i].startColor = color;
			}
		}

		/// <summary>
		/// Linear blend between the recorded local position and the target's local position: with
		/// start (0,0,0), target (100,50,0) and progress 0.5, the preview sits at (50,25,0).
		/// </summary>
		public void Translate(RectTransform targetRectTransform)
		{
			m_RectTransform.localPosition = m_RectTransformLocalPositionBackup * (1.0f - m_Progress) + targetRectTransform.localPosition * m_Progress;
		}
	}
}
