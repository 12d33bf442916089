// Stand-in for the Behavior Designer plug-in's task model (BehaviorDesigner.Runtime.Tasks): the task
// base with its lifecycle (OnAwake once, then OnStart/OnUpdate/OnEnd per run), leaf actions and
// conditionals, decorators that gate one child (the inverter), composites that run their children in
// order (sequence, selector), task statuses and the editor attributes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskCategoryAttribute : Attribute
    {
        public TaskCategoryAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskDescriptionAttribute : Attribute
    {
        public TaskDescriptionAttribute(string description) { }
    }

    /// <summary>A node of a behaviour tree. The tree that runs it sets its owner, object and transform
    /// before OnAwake.</summary>
    [Newtonsoft.Json.JsonConverter(typeof(BehaviorDesigner.Runtime.TaskConverter))]
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        public BehaviorTree Owner { get; private set; }
        internal bool m_running;

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        public virtual void OnEnd() { }

        protected T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal void Bind(BehaviorTree owner)
        {
            Owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }

        /// <summary>Runs this node once for the current tick: starts it if it is not running, updates
        /// it, and ends it when it no longer runs.</summary>
        internal TaskStatus Execute()
        {
            if (!m_running)
            {
                m_running = true;
                OnStart();
            }
            TaskStatus status = Step();
            if (status != TaskStatus.Running) Stop();
            return status;
        }

        internal virtual TaskStatus Step() { return OnUpdate(); }

        /// <summary>Ends the node (and its running children) when its run finishes or the tree stops.</summary>
        internal virtual void Stop()
        {
            if (!m_running) return;
            m_running = false;
            OnEnd();
        }

        internal virtual IEnumerable<Task> SelfAndDescendants() { yield return this; }

        internal virtual Task CopyFor(BehaviorTree owner)
        {
            var copy = (Task)MemberwiseClone();
            copy.m_running = false;
            owner.LinkVariables(copy);
            return copy;
        }
    }

    public abstract class Action : Task { }

    public abstract class Conditional : Task { }

    /// <summary>A task with children, run by the task itself.</summary>
    public abstract class ParentTask : Task
    {
        public List<Task> Children = new List<Task>();

        internal override IEnumerable<Task> SelfAndDescendants()
        {
            yield return this;
            foreach (Task child in Children)
                foreach (Task t in child.SelfAndDescendants()) yield return t;
        }

        internal override void Stop()
        {
            foreach (Task child in Children) child.Stop();
            base.Stop();
        }

        internal override Task CopyFor(BehaviorTree owner)
        {
            var copy = (ParentTask)base.CopyFor(owner);
            copy.Children = Children.ConvertAll(c => c.CopyFor(owner));
            return copy;
        }
    }

    /// <summary>Gates its one child: when the child is not already running, CanExecute decides
    /// whether it runs; each finished child run is reported to OnChildExecuted. The decorator ends
    /// with the child's result, or Success when the child may not run.</summary>
    public abstract class Decorator : ParentTask
    {
        public virtual bool CanExecute() { return true; }
        public virtual void OnChildExecuted(TaskStatus childStatus) { }

        internal override TaskStatus Step()
        {
            if (Children.Count == 0) return TaskStatus.Success;
            Task child = Children[0];
            if (!child.m_running && !CanExecute()) return TaskStatus.Success;
            TaskStatus status = child.Execute();
            if (status != TaskStatus.Running) OnChildExecuted(status);
            return status;
        }
    }

    /// <summary>Ends with the opposite of its child's result; a running child keeps it running.</summary>
    public class Inverter : Decorator
    {
        internal override TaskStatus Step()
        {
            TaskStatus status = base.Step();
            return status == TaskStatus.Success ? TaskStatus.Failure : status == TaskStatus.Failure ? TaskStatus.Success : status;
        }
    }

    /// <summary>Runs its children in order within a tick, resuming at the child left running, until one
    /// ends with the status that stops it; that status is its own, else the other one.</summary>
    public abstract class Composite : ParentTask
    {
        int m_current;

        internal abstract TaskStatus StopsOn { get; }

        internal override TaskStatus Step()
        {
            for (int i = m_current; i < Children.Count; i++)
            {
                TaskStatus status = Children[i].Execute();
                if (status == TaskStatus.Running) m_current = i;
                if (status == TaskStatus.Running || status == StopsOn) return status;
            }
            return StopsOn == TaskStatus.Failure ? TaskStatus.Success : TaskStatus.Failure;
        }

        internal override void Stop()
        {
            m_current = 0;
            base.Stop();
        }
    }

    /// <summary>Succeeds when every child succeeds; fails at the first that fails.</summary>
    public class Sequence : Composite
    {
        internal override TaskStatus StopsOn { get { return TaskStatus.Failure; } }
    }

    /// <summary>Fails when every child fails; succeeds at the first that succeeds.</summary>
    public class Selector : Composite
    {
        internal override TaskStatus StopsOn { get { return TaskStatus.Success; } }
    }
}
