// Stand-in for the Behavior Designer plug-in's shared variables (BehaviorDesigner.Runtime): named
// values a tree holds and its tasks read; a task field that names a tree variable reads and writes
// the tree's own copy, one that names none keeps its own value.
using System;

namespace BehaviorDesigner.Runtime
{
    [Newtonsoft.Json.JsonConverter(typeof(SharedVariableConverter))]
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        public abstract object GetValue();
        public abstract void SetValue(object value);

        internal SharedVariable Copy() { return (SharedVariable)MemberwiseClone(); }
    }

    /// <summary>A shared variable of any type (a list of prefabs, say).</summary>
    public class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }

        public override object GetValue() { return Value; }
        public override void SetValue(object value) { Value = value == null ? default(T) : (T)value; }
        public override string ToString() { return Value == null ? "(null)" : Value.ToString(); }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; }
    }

    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value) { return new SharedInt { Value = value }; }
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value) { return new SharedBool { Value = value }; }
    }
}
