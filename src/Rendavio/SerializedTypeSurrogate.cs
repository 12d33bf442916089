using System;
using System.Runtime.Serialization;

namespace Rendavio
{
	/// <summary>
	/// Lets the saves hold System.Type values (a progression watcher keeps the type it recreates):
	/// this runtime's binary formatter cannot write a Type itself, so it is written as its
	/// assembly-qualified name and read back as the type.
	/// </summary>
	public sealed class SerializedTypeSurrogate : ISerializationSurrogate
	{
		public static SurrogateSelector CreateSelector()
		{
			var selector = new SurrogateSelector();
			selector.AddSurrogate(typeof(Type).GetType(), new StreamingContext(StreamingContextStates.All), new SerializedTypeSurrogate());
			return selector;
		}

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			info.SetType(typeof(TypeName));
			info.AddValue("m_name", ((Type)obj).AssemblyQualifiedName);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			return null;
		}

		[Serializable]
		private sealed class TypeName : IObjectReference
		{
			private string m_name = null;

			public object GetRealObject(StreamingContext context)
			{
				return Type.GetType(m_name);
			}
		}
	}
}
