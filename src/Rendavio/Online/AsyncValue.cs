/*
 * Implements one-shot futures that settle once, on success or on failure, together with
 * subclasses: a typed value holder, a counter that settles when the futures it waits on succeed,
 * and ConnectionCb, which carries callbacks for a connection sequence. Each Async registers with
 * AsyncManager when constructed. EmitThen or EmitExcept settles it and runs the matching handlers
 * at once on the caller's thread. Later manager updates run handlers added after settling, the
 * MainThread handlers and Finally. After that every handler is cleared and the task is removed
 * from the manager.
 */
namespace Rendavio.Online
{
    using System;
    public class Async : ILogger, System.IDisposable
    {
        private readonly object m_lock;
        public int Id;
        /// <summary>
        /// Set when EmitExcept settled the task, so Update runs the Except-side handlers.
        /// </summary>
        private bool m_except;
        private object m_failedValue;
        /// <summary>
        /// Set when a handler threw during EmitThen or EmitExcept. Update then skips every handler
        /// but still clears them and removes the task.
        /// </summary>
        private bool m_suicide;
        /// <summary>
        /// Set when EmitThen settled the task, so Update runs the Then-side handlers.
        /// </summary>
        private bool m_then;
        /// <summary>
        /// Counts Update calls. Completion handlers run only from the second call onward.
        /// </summary>
        private int m_tick;
        public Async()
        {
            this.m_lock = new object();
            this.Triggered = false;
            // Registering here gives the task its Id before any subclass constructor body runs.
            Rendavio.Online.AsyncManager.Instance.Register(this);
        }
        
        public event Action Then;
        
        public event Action Except;
        
        public event Action Finally;
        
        public event Action Updated;
        
        public event Action MainThreadThen;
        
        public event Action MainThreadExcept;
        
        public string DebugName
        {
            get;
            set;
        }
        
        public bool IsValid
        {
            get;
            set;
        }
        
        public bool IsFailed
        {
            get;
            set;
        }
        
        public bool Triggered
        {
            get;
            private set;
        }
        
        public object FailedValue
        {
            get
            {
                return this.m_failedValue;
            }
            set
            {
                // The value and IsFailed are stored even when the task has already settled. In
                // that case EmitExcept returns without running handlers.
                this.m_failedValue = value;
                this.IsFailed = true;
                this.EmitExcept();
            }
        }
        
        public string LogPrefix
        {
            get
            {
                // For Id 7 this gives "Async[7] ", including the trailing space.
                return "Async[" + System.Convert.ToString(this.Id) + "] ";
            }
        }
        
        public void RemoveUpdatedCb()
        {
            this.Updated = null;
        }
        
        public override string ToString()
        {
            if (this.DebugName == null)
            {
                // TasksInProgress prints this, so DebugName labels the task in that listing.
                return this.GetType().Name;
            }
            return this.DebugName;
        }
        
        ~Async()
        {
            // Passing false skips the manager call, so the finalizer does no registry work.
            this.Dispose(false);
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the task from both manager maps. Update calls this through Dispose()
                // once the handlers are done.
                Rendavio.Online.AsyncManager.Instance.Unregister(this.Id);
            }
        }
        
        /// <summary>
        /// Called by the manager for each pending task. Its handlers run under this task's lock.
        /// Monitor locks are reentrant, so a handler on the same thread can call EmitThen without
        /// blocking; the call just returns because the task has settled.
        /// </summary>
        public void Update()
        {
            lock (this.m_lock)
            {
                this.m_tick++;
                // Runs on every tick while the task is pending. Both emit methods clear Updated,
                // so it stops after settling unless it is subscribed again.
                if (this.Updated != null)
                {
                    this.Updated();
                }
                // Even a task settled before its first Update waits for a second one. For example,
                // if EmitThen is called in the frame the task was created, Update #1 returns here
                // and Update #2 runs MainThreadThen and Finally.
                if (this.m_tick == 1)
                {
                    return;
                }
                // Unsettled tasks stay registered and come back on every manager update.
                if (this.Triggered == false)
                {
                    return;
                }
                try
                {
                    // After a handler threw during emit, none of the completion handlers, Finally
                    // included, run.
                    if (this.m_suicide == false)
                    {
                        if (this.m_then && this.Then != null)
                        {
                            this.Then();
                        }
                        if (this.m_except && this.Except != null)
                        {
                            this.Except();
                        }
                        if (this.m_then && this.MainThreadThen != null)
                        {
                            this.MainThreadThen();
                        }
                        if (this.m_except && this.MainThreadExcept != null)
                        {
                            this.MainThreadExcept();
                        }
                        if (this.Finally != null)
                        {
                            this.Finally();
                        }
                    }
                }
                finally
                {
                    this.Finally = null;
                    this.Then = null;
                    this.Except = null;
                    this.Updated = null;
                    this.MainThreadThen = null;
                    this.MainThreadExcept = null;
                    Rendavio.Online.AsyncManager.Instance.Trigger(this);
                    this.Dispose();
                }
            }
        }
        
        /// <summary>
        /// The first settle wins. A later EmitThen or EmitExcept returns here without changing the
        /// flags or running handlers.
        /// </summary>
        public void EmitThen()
        {
            lock (this.m_lock)
            {
                if (this.Triggered)
                {
                    return;
                }
                this.Triggered = true;
                this.IsValid = true;
                this.IsFailed = false;
                try
                {
                    if (this.Then != null)
                    {
                        // If a handler throws, the exception reaches the caller after the finally
                        // block. m_suicide makes Update skip its completion handlers.
                        this.Then();
                    }
                }
                catch (System.Exception)
                {
                    this.m_suicide = true;
                    throw;
                }
                finally
                {
                    this.Then = null;
                    // Lets Update run Then and MainThreadThen handlers that were added after this
                    // point.
                    this.m_then = true;
                    this.Updated = null;
                }
            }
        }
        
        public void EmitExcept()
        {
            lock (this.m_lock)
            {
                if (this.Triggered)
                {
                    return;
                }
                this.Triggered = true;
                this.IsFailed = true;
                // IsValid is also true on failure, so it means "settled", not "succeeded".
                this.IsValid = true;
                try
                {
                    if (this.Except != null)
                    {
                        this.Except();
                    }
                }
                catch (System.Exception)
                {
                    this.m_suicide = true;
                    throw;
                }
                finally
                {
                    this.Except = null;
                    this.m_except = true;
                    this.Updated = null;
                }
            }
        }
    }
    
    public sealed class ConnectionCb : Rendavio.Online.Async
    {
        public ConnectionCb.CreateNewFederatedProfileCb CreateNewFederatedProfile;
        public Action InitializeShop;
        private Rendavio.Online.AsyncValue<string> m_profileName;
        public Action ProfileNameAsked;
        public Action ProfileNameSet;
        /// <summary>
        /// Counts EmitStepChanged calls, including calls with no subscriber.
        /// </summary>
        public int StepCount;
        public ConnectionCb() : base()
        {
        }
        
        public event Action<string> StepChanged;
        
        /// <summary>
        /// Must follow an AskProfileName. The Value setter settles the stored AsyncValue and runs
        /// its Then handlers, and the reference is then dropped, so each answer needs a fresh ask.
        /// </summary>
        public void SetProfileName(string name)
        {
            this.m_profileName.Value = name;
            this.m_profileName = null;
            if (this.ProfileNameSet != null)
            {
                this.ProfileNameSet();
            }
        }
        
        public void EmitStepChanged(string s)
        {
            this.StepCount++;
            if (this.StepChanged != null)
            {
                this.StepChanged(s);
            }
        }
        
        /// <summary>
        /// ProfileNameAsked is invoked without a null check, so it must be set before this is
        /// called.
        /// </summary>
        public void AskProfileName(Rendavio.Online.AsyncValue<string> ret)
        {
            this.m_profileName = ret;
            this.ProfileNameAsked();
        }
        
        public void Release()
        {
        }
        
        public delegate Rendavio.Online.OMS.FederatedProfile CreateNewFederatedProfileCb(string name);
    }
    
    public class BaseAsyncValue<TResultType> : Rendavio.Online.Async
    {
        private TResultType m_value;
        public BaseAsyncValue() : base()
        {
        }
        
        /// <summary>
        /// Each set stores the value, but only the first runs the Then handlers. For example, after
        /// Value = 3 and then Value = 4, reads return 4, while the handlers ran once, when 3 was
        /// stored. Reading before any set returns default(TResultType).
        /// </summary>
        public TResultType Value
        {
            get
            {
                return this.m_value;
            }
            set
            {
                this.m_value = value;
                this.IsValid = true;
                this.EmitThen();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
    public class AsyncValue<T> : Rendavio.Online.BaseAsyncValue<T>
    {
        public AsyncValue() : base()
        {
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
    public sealed class AsyncCounter : Rendavio.Online.Async
    {
        /// <summary>
        /// While true, Increment does not settle the counter, and EndWaitList makes the final check
        /// instead.
        /// </summary>
        private bool m_inWaitList;
        public AsyncCounter() : base()
        {
            this.Counter = 0;
        }
        
        /// <summary>
        /// The number of pending futures waited on, which Counter has to reach.
        /// </summary>
        public int EmitValue
        {
            get;
            set;
        }
        
        /// <summary>
        /// The number of waited futures that have succeeded.
        /// </summary>
        public int Counter
        {
            get;
            private set;
        }
        
        public object UserValue
        {
            get;
            set;
        }
        
        /// <summary>
        /// Futures that have already succeeded are not counted. A future that has already failed
        /// (IsValid is also set on failure) has its failure copied at once. Only pending futures
        /// add to EmitValue.
        /// </summary>
        public Rendavio.Online.AsyncCounter WaitOne(Rendavio.Online.Async future)
        {
            if (future == null)
            {
                return this;
            }
            if (this.IsFailed)
            {
                return this;
            }
            if (future.IsValid && future.IsFailed == false)
            {
                return this;
            }
            if (future.IsFailed)
            {
                this.FailedValue = future.FailedValue;
                return this;
            }
            this.EmitValue++;
            // Increment runs from the future's MainThreadThen, so it happens during that future's
            // manager Update, not inside its EmitThen.
            future.MainThreadThen += delegate
            {
                this.Increment();
            };
            future.MainThreadExcept += delegate
            {
                // A failure is passed on through the FailedValue setter, which settles this
                // counter through EmitExcept.
                this.FailedValue = future.FailedValue;
            };
            return this;
        }
        
        public void BeginWaitList()
        {
            this.m_inWaitList = true;
        }
        
        /// <summary>
        /// This also settles the counter when nothing was pending. WaitAll(a, b) with both already
        /// succeeded leaves Counter 0 equal to EmitValue 0, so EmitThen runs here at once.
        /// </summary>
        public void EndWaitList()
        {
            this.m_inWaitList = false;
            if (this.Counter == this.EmitValue)
            {
                this.EmitThen();
            }
        }
        
        public Rendavio.Online.AsyncCounter WaitAll(params Rendavio.Online.Async[] futures)
        {
            // Only a call that opened the wait list closes it. Inside an explicit
            // BeginWaitList/EndWaitList pair, settling is left to that EndWaitList.
            bool wasInWaitList = this.m_inWaitList;
            if (wasInWaitList == false)
            {
                this.BeginWaitList();
            }
            foreach (Rendavio.Online.Async future in futures)
            {
                if (future != null)
                {
                    this.WaitOne(future);
                }
            }
            if (wasInWaitList == false)
            {
                this.EndWaitList();
            }
            return this;
        }
        
        /// <summary>
        /// With EmitValue 2, the first call makes Counter 1 and does nothing more, and the second
        /// makes Counter 2 and settles. The test is equality, and EmitThen ignores later calls, so
        /// further increments change only Counter.
        /// </summary>
        public int Increment()
        {
            this.Counter++;
            if (this.Counter == this.EmitValue && this.m_inWaitList == false)
            {
                this.EmitThen();
            }
            return this.Counter;
        }
    }
}
