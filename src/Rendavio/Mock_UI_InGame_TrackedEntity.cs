using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Profiling;
using WelroLor;


namespace Rendavio
{
    /////////////////////////////////////////////////////////
    /// 
    /// Mock entity feeding debug values to the in-game UI.
    public class Mock_UI_InGame_TrackedEntity : MonoBehaviourExtended
    {
        //////////////////////////////////////////////////////
        /// Inspector Values
        public Mock_UI_InGame_TrackedValue m_Hp = new Mock_UI_InGame_TrackedValue();
        public Mock_UI_InGame_TrackedValue m_Xp = new Mock_UI_InGame_TrackedValue();
        public Mock_UI_InGame_TrackedValue m_Coins = new Mock_UI_InGame_TrackedValue();
        public Mock_UI_InGame_TrackedValue m_Skill1 = new Mock_UI_InGame_TrackedValue();
        public Mock_UI_InGame_TrackedValue m_Skill2 = new Mock_UI_InGame_TrackedValue();
        public Mock_UI_InGame_TrackedValue m_Skill3 = new Mock_UI_InGame_TrackedValue();

        //////////////////////////////////////////////////////
        void Start()
        {
            // Overrides the default values but keeps default times, so health steps down from 1 to
            // 0 over 8 seconds.
            m_Hp.m_Values = new float[] { 1.0f, 0.9f, 0.6f, 0.5f, 0.2f, 0.0f };
            m_Skill1.m_Values = new float[] { 0.0f, 0.1f, 0.15f, 0.6f, 1.0f, 1.0f };
            m_Skill2.m_Values = new float[] { 0.0f, 0.1f, 0.15f, 0.6f, 1.0f, 1.0f };
            m_Skill3.m_Values = new float[] { 0.0f, 0.1f, 0.15f, 0.6f, 1.0f, 1.0f };
        }

        //////////////////////////////////////////////////////
        void Update()
        {
            //For Debug Purpose
            m_Hp.Update();
            m_Xp.Update();
            m_Coins.Update();
            m_Skill1.Update();
            m_Skill2.Update();
            m_Skill3.Update();
        }

    }
}

// For Debug Purpose
public class Mock_UI_InGame_TrackedValue
{
    public float m_Value = 0.0f;
    private float m_Timer = 0.0f;
    private int m_TimeIndex = 0;
    /// <summary>
    /// Entry i becomes current once the timer passes the time at the same index; both arrays must
    /// be the same length.
    /// </summary>
    public float[] m_Values = new float[] { 0.0f, 365.0f, 8500.0f, 9560.0f, 9565.0f, 10260.0f };
    public float[] m_Times = new float[] { 1.0f, 2.0f, 3.0f, 4.0f, 5.0f, 8.0f };
    public float m_TimeFactor = 1.0f;

    public void Update()
    {
        // Uses GUI time so it runs at interface speed; a zero delta freezes the sequence.
        float dt = Rendavio.TimeManager.GUIDeltaTime;
        if (dt == 0.0f)
            return;

        m_Timer += m_TimeFactor * dt;
        // At most one step per call, so a large delta catches up over several frames.
        if (m_Timer >= m_Times[m_TimeIndex])
        {
            m_Value = m_Values[m_TimeIndex];
            m_TimeIndex++;
            // After the last entry the timer restarts, replaying the sequence from its start.
            if (m_TimeIndex == m_Times.Length)
            {
                m_TimeIndex = 0;
                m_Timer = 0.0f;
            }
        }
    }
}
