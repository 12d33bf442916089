/*
 * Connects the pool's lifecycle to the Enemy on the same GameObject. Coming back from the pool
 * calls Enemy.OnBackFromPool, and returning calls Enemy.OnReset except during initial pool
 * population. Start invokes an optional delegate once.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class EnemyPoolElement : PoolElement
    {
        public delegate void OnStartDelegate();

        private Enemy m_character;
        public OnStartDelegate onStartDelegate;


        public void Awake()
        {
            m_character = GetComponent<Enemy>();
        }

        // Use this for initialization
        void Start()
        {
            if (onStartDelegate != null)
            {
                onStartDelegate();
            }
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            m_character.OnBackFromPool();
        }

        public override void OnReturnToPool(bool populating)
        {
            base.OnReturnToPool(populating);

            // no return watcher use at starting up
            if (!populating)
            {
                m_character.OnReset();
            }
        }
    }
}
