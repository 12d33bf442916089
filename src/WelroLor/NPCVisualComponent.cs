/*
 * Extends the in-game visuals of non-player characters with renderer toggling, a rim flash on
 * attack and a death fade. StartDeath swaps every renderer to a private alpha material and starts
 * the fade. Each ManualUpdate then advances it along a curve and calls the end delegate once alpha
 * drops below 0.01.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class NPCVisualComponent : InGameVisualComponent
    {
        /// <summary>
        /// A per-instance copy of the shared alpha material, so setting _Alpha here leaves the
        /// source asset unchanged.
        /// </summary>
        private readonly Material m_fadeMaterial;

        private EndFadeDelegate m_fadeDelegate;
        private bool m_isFading;
        private float m_fadeCurrentTime;
        private float m_alpha = 1;

        /// <summary>
        /// Default fade runs from alpha 1 to 0 over 0.5 seconds; StartDeath replaces both values
        /// when the character is an Enemy.
        /// </summary>
        private AnimationCurve m_fadeAnimationCurve = AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.0f);
        private float m_fadeAnimationDuration = 0.5f;

        public NPCVisualComponent(BaseCharacter character) : base(character)
        {
            m_fadeMaterial =
                new Material(
                    SingletonMonoBehaviour<MightyDataManager>.Instance.CharacterAlphaMaterial);
        }

        public override void Reset()
        {
            base.Reset();
            EnableRenderers();
            m_isFading = false;
        }

        public void EnableRenderers()
        {
            foreach (var renderer in m_renderers)
                renderer.enabled = true;
        }

        public void DisableRenderers()
        {
            foreach (var renderer in m_renderers)
                renderer.enabled = false;
        }

        public void EnemyAttack()
        {
            // No attack rim flash while any buff is active. Otherwise the rim starts at the attack
            // color, and its target is the same color with zero alpha.
            if (m_currentBuffs.Count != 0)
            {
                return;
            }
            m_rimColor = m_enemyAttackRimColor;
            m_rimColorTarget = new Color(m_enemyAttackRimColor.r, m_enemyAttackRimColor.g, m_enemyAttackRimColor.b, 0);
            m_rimDampingFactor = m_enemyAttackDampingFactor;
        }

        #region FadeDeath

        public override void StartDeath(EndFadeDelegate fct)
        {
            base.StartDeath(fct);
            foreach (var renderer in m_renderers)
            {
                renderer.sharedMaterial = m_fadeMaterial;
            }

            Enemy enemy = character as Enemy;
            if (enemy != null)
            {
                m_fadeAnimationCurve = enemy.DeathFadeAnimationCurve;
                m_fadeAnimationDuration = enemy.DeathFadeAnimationDuration;
            }

            StartFade(fct);
        }

        void StartFade(EndFadeDelegate fct)
        {
            m_fadeMaterial.SetFloat("_Alpha", m_alpha);
            m_fadeCurrentTime = 0.0f;

            m_alpha = 1.0f;
            m_isFading = true;
            m_fadeDelegate = fct;
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();
            UpdateFade();
        }

        void UpdateFade()
        {
            if (!m_isFading)
                return;

            // Time is sampled before adding the delta, so the first frame evaluates the curve at
            // 0. With the default 0.5 s, t reaches 1 once 0.5 s have elapsed, and the curve gives
            // 0.
            float t = Mathf.Clamp01(m_fadeCurrentTime / m_fadeAnimationDuration);
            m_fadeCurrentTime += TimeManager.GameDeltaTime;

            m_alpha = m_fadeAnimationCurve.Evaluate(t);

            m_fadeMaterial.SetFloat("_Alpha", m_alpha);

            // The fade stops and the callback fires once the curve value falls below 0.01;
            // m_isFading going false prevents a second call.
            if (m_alpha < 0.01)
            {
                m_isFading = false;
                m_fadeDelegate();
            }
        }

        #endregion FadeDeath
    }
}
