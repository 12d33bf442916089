// Stand-in for the Behavior Designer plug-in's reading of a tree asset (a .json under Resources, read as
// the engine reads an asset): a task is an inline object naming its class as "$class", its fields as
// JSON fields ("Children" for a composite's or decorator's tasks); a shared variable in a task field is
// its plain value (a variable of the task's own), or {"Name": "..."} naming the tree variable it reads
// (with "Value" for its starting value, and "$class" where the field's type is SharedVariable itself, as
// in the tree's "m_variables").
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    sealed class TaskConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(Task).IsAssignableFrom(objectType); }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject description = JObject.Load(reader);
            var task = (Task)Activator.CreateInstance(UnityEngine.AssetConverter.OwnClass(description) ?? objectType);
            serializer.Populate(description.CreateReader(), task);
            return task;
        }
    }

    sealed class SharedVariableConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(SharedVariable).IsAssignableFrom(objectType); }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JToken token = JToken.Load(reader);
            var description = token as JObject;
            Type type = (description == null ? null : UnityEngine.AssetConverter.OwnClass(description)) ?? objectType;
            var variable = (SharedVariable)Activator.CreateInstance(type);
            JToken value = token;
            if (description != null)
            {
                variable.Name = (string)description["Name"];
                value = description["Value"];
            }
            if (value != null) variable.SetValue(value.ToObject(ValueType(type), serializer));
            return variable;
        }

        /// <summary>The T of the SharedVariable&lt;T&gt; the type derives from.</summary>
        static Type ValueType(Type type)
        {
            while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(SharedVariable<>)) type = type.BaseType;
            return type.GetGenericArguments()[0];
        }
    }
}
