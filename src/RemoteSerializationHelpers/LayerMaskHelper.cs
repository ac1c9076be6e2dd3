using System.Runtime.Serialization;
using UnityEngine;

namespace RemoteSerializationHelpers
{
	public class LayerMaskHelper: ISerializationSurrogate
	{
		public LayerMaskHelper() {}

		// serialize LayerMask
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			LayerMask t = (LayerMask)obj;
			// The key "value" must match the one read back in SetObjectData.
			info.AddValue("value", t.value);
		}

		// deserialize LayerMask
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			LayerMask t = (LayerMask)obj;
			t.value = (int)info.GetValue("value", typeof(int));
			// LayerMask is a struct, so t is a copy. It is boxed again and returned, and callers
			// must use the return value.
			obj = t;
			return obj;
		}
	}
}
