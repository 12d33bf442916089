/*
 * Fans each animation event out to a set of objects: at Start every GameObject in Listeners is
 * resolved to its IAnimationEventListener, and OnAnimationEvent then passes the event name to each
 * resolved listener in array order.
 */
using UnityEngine;

namespace Rendavio
{
    // component that broadcast AnimationEvent
    // subscribe to it on any number of objects
    // Things that receive the event must implement IAnimationEventListener

    public class AnimationEventForwarder : MonoBehaviour, IAnimationEventListener
    {
        public GameObject[] Listeners;
        private IAnimationEventListener[] m_iListeners;

        private void Start()
        {
            int count = Listeners.Length;
            m_iListeners = new IAnimationEventListener[count];

            for (int i = 0; i < count; i++)
            {
                m_iListeners[i] = Listeners[i].GetComponent<IAnimationEventListener>();
                if (m_iListeners[i] == null)  
                { 
                    // An entry without the interface stops Start with an exception, so the entries
                    // after it are never resolved.
                    throw new System.Exception("no IAnimationEventListener found on " + Listeners[i].name); 
                }
            }
        }

        public void OnAnimationEvent(string eventName)
        {
            foreach( IAnimationEventListener listener in m_iListeners)
            {
                listener.OnAnimationEvent(eventName);
            }
        }
    }
}
