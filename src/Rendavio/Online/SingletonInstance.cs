/*
 * Each closed ManualSingleton type keeps its own static Instance, set by the base constructor to
 * the object being built. It is null until one is constructed, and a later construction replaces
 * it.
 */
namespace Rendavio.Online
{
    public abstract class SingletonInstance
    {
        protected SingletonInstance()
        {
        }
    }

    public class ManualSingleton<TInstance> : SingletonInstance
        where TInstance : SingletonInstance
    {
        private static TInstance m_instance;

        protected ManualSingleton()
        {
            // The cast throws if the constructed object is not a TInstance.
            Instance = (TInstance)(object)this;
        }

        public static TInstance Instance
        {
            get
            {
                return m_instance;
            }
            protected set
            {
                m_instance = value;
            }
        }
    }
}
