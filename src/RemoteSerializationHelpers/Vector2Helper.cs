using System.Runtime.Serialization;
using UnityEngine;

namespace RemoteSerializationHelpers
{
	public class Vector2Helper: ISerializationSurrogate
	{
		public Vector2Helper() {}

		// serialize Vector2
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			Vector2 t = (Vector2)obj;
			// The keys "x" and "y" must match those read back in SetObjectData.
			info.AddValue("x", t.x);
			info.AddValue("y", t.y);
		}

		// deserialize Vector2
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			Vector2 t = (Vector2)obj;
			t.x = (float)info.GetValue("x", typeof(float));
			t.y = (float)info.GetValue("y", typeof(float));
			// Vector2 is a struct, so t is a copy. It is boxed again and returned, and callers
			// must use the return value.
			obj = t;
			return obj;
		}
	}
}
