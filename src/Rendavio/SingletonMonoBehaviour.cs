using System;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// One instance per type, reached through Instance. The instance is the one placed in the scene;
    /// when none exists, Instance builds one on a new GameObject ("auto init"), which is an error
    /// for every singleton that keeps CrashOnAutoInit true.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviourExtended where T : MonoBehaviour
    {
        private static T s_instance;

        /// <summary>
        /// Set before Awake (in the constructor or the inspector) to keep the object across scene loads.
        /// </summary>
        [SerializeField]
        protected bool m_DontDestroyOnLoad;

        protected virtual bool CrashOnAutoInit { get { return true; } }

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();

                    if (s_instance == null)
                    {
                        AutoInit();
                    }
                }

                return s_instance;
            }
        }

        public static bool IsCreated()
        {
            return s_instance != null;
        }

        private static void AutoInit()
        {
            GameObject singletonObject = new GameObject(typeof(T).Name);
            T instance = singletonObject.AddComponent<T>();
            s_instance = instance;

            SingletonMonoBehaviour<T> singleton = instance as SingletonMonoBehaviour<T>;

            if (singleton != null && singleton.CrashOnAutoInit)
            {
                s_instance = null;
                DestroyImmediate(singletonObject);
                throw new InvalidOperationException("Singleton " + typeof(T).Name + " is not in the scene and may not be created on demand.");
            }

            Debug.LogWarning("Singleton " + typeof(T).Name + " was not in the scene: created on demand.");
        }

        protected virtual void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                // A second copy (a scene loaded again while the first one is kept) removes itself.
                Debug.LogWarning("Second instance of singleton " + typeof(T).Name + " destroyed.");
                Destroy(gameObject);
                return;
            }

            s_instance = this as T;

            if (m_DontDestroyOnLoad)
            {
                DontDestroyOnLoad(transform.root.gameObject);
            }
        }

        public virtual void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this))
            {
                s_instance = null;
            }
        }
    }
}
