using System.Runtime.Serialization;
using UnityEngine;

namespace RemoteSerializationHelpers
{
	public class Vector3Helper: ISerializationSurrogate
	{
		public Vector3Helper() {}

		// serialize Vector3
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			Vector3 t = (Vector3)obj;
			// The keys "x", "y" and "z" must match those read back in SetObjectData.
			info.AddValue("x", t.x);
			info.AddValue("y", t.y);
			info.AddValue("z", t.z);
		}

		// deserialize Vector3
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			Vector3 t = (Vector3)obj;
			t.x = (float)info.GetValue("x", typeof(float));
			t.y = (float)info.GetValue("y", typeof(float));
			t.z = (float)info.GetValue("z", typeof(float));
			// Vector3 is a struct, so t is a copy. It is boxed again and returned, and callers
			// must use the return value.
			obj = t;
			return obj;
		}
	}
}
