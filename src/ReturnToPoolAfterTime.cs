/*
 * Pool element that calls ReturnToPool once m_timer of game time has passed since OnBackFromPool
 * reset its countdown.
 */
using UnityEngine;

public class ReturnToPoolAfterTime : Rendavio.PoolElement
{
    float m_remainingTime;

    public float m_timer = 1f;

    public override void OnBackFromPool()
    {
        base.OnBackFromPool();
        m_remainingTime = m_timer;
    }


    void Update()
    {
        m_remainingTime -= Rendavio.TimeManager.GameDeltaTime;
        // Uses <= so a frame that overshoots zero still returns the element.
        if (m_remainingTime <= 0f)
        {
            ReturnToPool();
        }
    }
}
