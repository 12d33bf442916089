using UnityEngine;

namespace WelroLor
{ 
// Behavior and State
// Custom State to detect when ProjectileEmitter state-machine ends (ideally this State would code unnecessary)
public class AI_ProjectileEmitterState : StateMachineBehaviour
{
    // Called when the state machine is exited.
    override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        // Requires a ProjectileEmitter on the animator's object to signal the end of the sequence.
        ProjectileEmitter projectileEmitter = animator.gameObject.GetComponent<ProjectileEmitter>();
        projectileEmitter.OnSequenceEnded();
    }
}

public class AI_ProjectileEmitterBehavior : StateMachineBehaviour
{
    /// <summary>
    /// Base direction in degrees; the patterns below fan out around it.
    /// </summary>
    public float    m_ProjectileEmitterAngle;
    public string   m_ProjectilePoolElement             = string.Empty;
    public float    m_ProjectileVelocity                = 100.0f;
}

public class AI_ProjectileEmitterBehavior_SingleEmission : AI_ProjectileEmitterBehavior
{
    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ProjectileEmitter projectileEmitter = animator.gameObject.GetComponent<ProjectileEmitter>();
        projectileEmitter.EmitProjectile(m_ProjectilePoolElement, velocity: m_ProjectileVelocity, angle: m_ProjectileEmitterAngle);
    }
}

public class AI_ProjectileEmitterBehavior_ConicalEmission : AI_ProjectileEmitterBehavior
{
    public uint m_ProjectileCount   = 2;
    public float m_ConeAngle        = 90.0f;

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float initialAngle      = m_ProjectileEmitterAngle - m_ConeAngle * 0.5f;
        // Spreads shots evenly across the cone including both edges: 3 shots over 90 degrees step
        // 45, giving -45, 0 and +45 about the base. A count of 1 divides by zero, and 0 wraps the
        // unsigned subtraction.
        float angleStep         = m_ConeAngle / (float)(m_ProjectileCount - 1);
        ProjectileEmitter projectileEmitter = animator.gameObject.GetComponent<ProjectileEmitter>();
        for (int i=0; i<m_ProjectileCount; ++i)
            projectileEmitter.EmitProjectile(m_ProjectilePoolElement, velocity: m_ProjectileVelocity, angle: initialAngle + (float)i * angleStep);
    }
}

public class AI_ProjectileEmitterBehavior_CircularEmission : AI_ProjectileEmitterBehavior
{
    public uint m_ProjectileCount           = 2;
    public bool m_MagnetTowardDirection     = true;

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float initialAngle  = m_ProjectileEmitterAngle;
        // Even spacing around a full turn: 4 shots step 90 degrees. A count of zero divides by
        // zero.
        float angleStep     = 360.0f / (float)m_ProjectileCount;

        // Without magnet the ring is rotated half a step so no shot goes straight along the base
        // angle: 4 shots land at 45, 135, 225 and 315.
        if (!m_MagnetTowardDirection)
            initialAngle += angleStep * 0.5f;

        ProjectileEmitter projectileEmitter = animator.gameObject.GetComponent<ProjectileEmitter>();
        for (int i = 0; i < m_ProjectileCount; ++i)
            projectileEmitter.EmitProjectile(m_ProjectilePoolElement, velocity: m_ProjectileVelocity, angle: initialAngle + (float)i * angleStep);
    }
}

}
