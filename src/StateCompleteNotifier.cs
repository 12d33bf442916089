using UnityEngine;
using WelroLor;

/// <summary>
/// Animator state behaviour that calls StateCompleteFct when its state has played once
/// (normalized time 1), once per entry into the state, until Disable is called.
/// </summary>
public class StateCompleteNotifier : StateMachineBehaviour
{
    [SerializeField]
    private string m_stateName;

    public StateCompleteFunction StateCompleteFct;

    private bool m_completed;

    private bool m_disabled;

    public string StateName { get { return m_stateName; } }

    /// <summary>
    /// Stops the notifications until the state is entered again.
    /// </summary>
    public void Disable()
    {
        m_disabled = true;
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_completed = false;
        m_disabled = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_completed && stateInfo.normalizedTime >= 1.0f)
        {
            m_completed = true;
            StateComplete();
        }
    }

    protected void StateComplete()
    {
        if (!m_disabled && StateCompleteFct != null)
        {
            StateCompleteFct();
        }
    }
}

/// <summary>
/// Animator state behaviour that calls StateEnterFct each time its state is entered.
/// </summary>
public class StateEnterNotifier : StateMachineBehaviour
{
    [SerializeField]
    private string m_stateName;

    public System.Action StateEnterFct;

    public string StateName { get { return m_stateName; } }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (StateEnterFct != null)
        {
            StateEnterFct();
        }
    }
}

/// <summary>
/// Animator state behaviour that reports its state's length on entry (AnimLengthFunction) and its
/// normalized time on each update (UpdateFunction).
/// </summary>
public class SetNormalizedTime : StateMachineBehaviour
{
    [SerializeField]
    private string m_stateName;

    public NormTimeUpdateDelegate UpdateFunction;

    public NormTimeUpdateDelegate AnimLengthFunction;

    public string StateName { get { return m_stateName; } }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (AnimLengthFunction != null)
        {
            AnimLengthFunction(stateInfo.length);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (UpdateFunction != null)
        {
            UpdateFunction(stateInfo.normalizedTime);
        }
    }
}
