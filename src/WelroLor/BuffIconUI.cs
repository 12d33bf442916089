/*
 * Drives one buff icon whose mask fill grows from 0 to 1 over the buff's duration, with a stack
 * counter alongside; ManualUpdate advances it and returns false once the time is used up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class BuffIconUI : MonoBehaviour
    {
        [SerializeField] private Image                m_AlterationIcon;
        [SerializeField] private Image                m_AlterationIconMask;

        private int                                   m_buffIconId;
        private float                                 m_normalizedTimer;
        private float                                 m_duration;
        private float                                 m_one_by_duration;
        private int                                   m_stacks;

        public float Duration { get { return m_duration; } }
        public int ID { get { return m_buffIconId; } }

        public void StartIcon( Sprite iconSprite, float duration, int id )
        {
            m_stacks = 0;
            if( duration > 0.0f ) // could be Infinity...
            {
                // The reciprocal turns each update into a multiply; e.g. a 4 s buff adds 0.125 per
                // 0.5 s step and expires after 8 steps. Zero, negative or infinite durations give
                // a rate of 0, so the fill stays at 0 and ManualUpdate keeps returning true.
                m_one_by_duration = 1.0f / duration;
            }
            else
            {
                m_one_by_duration = 0.0f;
            }
            m_buffIconId = id;
            m_AlterationIcon.sprite = iconSprite;
            m_duration = duration;

            Refresh();
        }

        public void Refresh()
        {
            m_normalizedTimer = 0.0f;
        }

        public bool ManualUpdate(float dt)
        {
            m_normalizedTimer += dt * m_one_by_duration;
            float normalizedValue = Mathf.Clamp01( m_normalizedTimer );
            m_AlterationIconMask.fillAmount = normalizedValue;

            return normalizedValue < 1.0f;
        }

        public int Stacks { get{ return m_stacks; } }

        public void AddStack()
        {
            // Adding a stack restarts the timer; removing one does not.
            ++m_stacks;
            Refresh();
        }

        public void RemoveStack()
        {
            --m_stacks;
        }


    }
}
