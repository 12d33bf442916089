/*
 * Keeps one process-wide registry of pending Async tasks, keyed by increasing ids, and owns a
 * Unity GameObject that survives scene loads. The static constructor builds the single instance;
 * building it creates the GameObject and attaches an AsyncManagerUpdater component whose Target is
 * the manager itself. Each Async registers itself here when constructed. Trigger takes it out of
 * the pending set once its completion handlers have run, and Unregister drops it entirely. Every
 * change to the task dictionaries happens under one static lock, while task updates run from a
 * snapshot taken outside that lock.
 */
namespace Rendavio.Online
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    /// <summary>
    /// One instance is added to the manager's GameObject for each registered updateable.
    /// UnregisterUpdateable finds and destroys instances by their Target.
    /// </summary>
    public sealed class AsyncManagerUpdater : TargetUpdater<IUpdateable>
    {
        public AsyncManagerUpdater() : base()
        {
        }
        
        public void OnDestroy()
        {
        }
    }
    public sealed class AsyncManager : IUpdateable
    {
        private static readonly AsyncManager m_instance;
        private static readonly object m_lock;
        /// <summary>
        /// Holds each id from Register until Unregister. Trigger leaves the entry here, so an id
        /// can stay in this map after it has left m_tasks.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, int> m_referenced;
        /// <summary>
        /// Pending tasks by id. Update and TasksInProgress read only this map, and an entry leaves
        /// it on Trigger or Unregister.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, Async> m_tasks;
        /// <summary>
        /// The last id handed out. Register pre-increments it, so the first task gets id 1.
        /// </summary>
        private int m_taskId;
        private System.Text.StringBuilder m_taskInProgressStringBuilder;
        private Async[] m_synchronousTasks;
        private AsyncManager() : base()
        {
            this.m_referenced = new System.Collections.Generic.Dictionary<int, int>();
            this.m_tasks = new System.Collections.Generic.Dictionary<int, Async>();
            this.m_synchronousTasks = new Async[0];
            this.GameObject = new UnityEngine.GameObject() {name = "AsyncManager"};
            // Keeps the GameObject, and with it every updater component, alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(this.GameObject);
            this.Script = this.RegisterUpdateable(this);
        }
        
        public static AsyncManager Instance
        {
            get
            {
                return Rendavio.Online.AsyncManager.m_instance;
            }
        }
        
        public UnityEngine.GameObject GameObject
        {
            get;
            private set;
        }
        
        public Rendavio.Online.AsyncManagerUpdater Script
        {
            get;
            private set;
        }
        
        public string TasksInProgress
        {
            get
            {
                // Created on first read and reused after that. Setting Length to 0 under the lock
                // clears the previous listing.
                if (this.m_taskInProgressStringBuilder == null)
                {
                    this.m_taskInProgressStringBuilder = new System.Text.StringBuilder();
                }
                lock (Rendavio.Online.AsyncManager.m_lock)
                {
                    this.m_taskInProgressStringBuilder.Length = 0;
                    this.m_taskInProgressStringBuilder.Append("Async.Count = ").Append(this.m_tasks.Count).Append("\n");
                    
                    // Sorting the keys lists tasks in registration order, for example ids 3, 1, 2
                    // are printed as 1, 2, 3, each as its LogPrefix followed by ToString.
                    foreach (Rendavio.Online.Async obj in System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderBy(this.m_tasks.Keys, (int x) => x), (int x) => this.m_tasks[x]))
                    {
                        this.m_taskInProgressStringBuilder.Append(obj.LogPrefix).Append(" ").Append(obj).Append("\n");
                    }
                }
                return this.m_taskInProgressStringBuilder.ToString();
            }
        }
        
        /// <summary>
        /// Snapshots the tasks under the lock, then updates them outside it. Task callbacks call
        /// Register, Trigger and Unregister, which change m_tasks, so the dictionary must not be
        /// enumerated while they run. Only the first taskCount slots are current; the buffer grows and
        /// never shrinks, so slots past taskCount can hold old tasks.
        /// </summary>
        public void Update()
        {
            // When no task is registered, this skips both the lock and the copy. The count is read
            // outside the lock.
            if (this.m_tasks.Count > 0)
            {
                int taskCount = 0;
                lock (Rendavio.Online.AsyncManager.m_lock)
                {
                    // The buffer is replaced only when too small, and then at exactly the task
                    // count: 5 tasks with a 3-slot buffer give a new 5-slot array.
                    if (this.m_synchronousTasks.Length < this.m_tasks.Count)
                    {
                        this.m_synchronousTasks = new Rendavio.Online.Async[this.m_tasks.Count];
                    }
                    foreach (Rendavio.Online.Async item in this.m_tasks.Values)
                    {
                        this.m_synchronousTasks[taskCount++] = item;
                    }
                }
                for (int i = 0; i < taskCount; i++)
                {
                    // A task that an earlier task's handler removes during this loop is still
                    // updated once in this pass, because it is already in the snapshot.
                    this.m_synchronousTasks[i].Update();
                }
            }
        }
        
        /// <summary>
        /// Passing null adds nothing and returns null. Registering the same updateable twice
        /// attaches two components.
        /// </summary>
        public Rendavio.Online.AsyncManagerUpdater RegisterUpdateable(Rendavio.Online.IUpdateable updateable)
        {
            Rendavio.Online.AsyncManagerUpdater asyncManagerUpdater = null;
            if (updateable != null)
            {
                asyncManagerUpdater = this.GameObject.AddComponent<Rendavio.Online.AsyncManagerUpdater>();
                asyncManagerUpdater.Target = updateable;
            }
            return asyncManagerUpdater;
        }
        
        /// <summary>
        /// Destroys every component that targets the updateable, so duplicates go too. Unity's
        /// Destroy takes effect later in the frame, not at this call.
        /// </summary>
        public void UnregisterUpdateable(Rendavio.Online.IUpdateable updateable)
        {
            if (updateable != null)
            {
                Rendavio.Online.AsyncManagerUpdater[] components = this.GameObject.GetComponents<Rendavio.Online.AsyncManagerUpdater>();
                for (int i = 0, n = components.Length; i < n; ++i)
                {
                    if (components[i].Target == updateable)
                    {
                        UnityEngine.Object.Destroy(components[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Registering the same task twice gives it a new id and leaves the old entry under the old
        /// id: the first call stores it under 1, the second under 2.
        /// </summary>
        public void Register(Rendavio.Online.Async task)
        {
            lock (Rendavio.Online.AsyncManager.m_lock)
            {
                int taskId = ++this.m_taskId;
                task.Id = taskId;
                this.m_tasks[taskId] = task;
                this.m_referenced[taskId] = taskId;
            }
        }
        
        /// <summary>
        /// Removes the task only from the pending set, so Update stops calling it. The id stays in
        /// m_referenced until Unregister.
        /// </summary>
        public void Trigger(Rendavio.Online.Async task)
        {
            lock (Rendavio.Online.AsyncManager.m_lock)
            {
                int id = task.Id;
                this.m_tasks.Remove(id);
            }
        }
        
        public void Unregister(Rendavio.Online.Async task)
        {
            this.Unregister(task.Id);
        }
        
        /// <summary>
        /// Dictionary.Remove ignores missing keys, so calling this after Trigger, or more than
        /// once, is harmless.
        /// </summary>
        public void Unregister(int taskId)
        {
            lock (Rendavio.Online.AsyncManager.m_lock)
            {
                this.m_referenced.Remove(taskId);
                this.m_tasks.Remove(taskId);
            }
        }
        /// <summary>
        /// Runs once, before the first use of the type. Creating an Async touches Instance, so the
        /// first Async built also builds the manager and its GameObject.
        /// </summary>
        static AsyncManager()
        {
            Rendavio.Online.AsyncManager.m_instance = new Rendavio.Online.AsyncManager();
            Rendavio.Online.AsyncManager.m_lock = new object();
        }
    }
}
