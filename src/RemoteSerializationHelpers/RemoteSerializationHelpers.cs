/*
 * Lets a BinaryFormatter handle Unity's vector, quaternion, layer mask and colour structs by
 * registering a serialization surrogate for each. Each surrogate writes its struct's float
 * components under fixed names and reads them back under the same names, so renaming a key breaks
 * data written earlier.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace RemoteSerializationHelpers
{
	public static class Helper
	{
		public static void AddToFormatter(BinaryFormatter formatter)
		{
			// Assigning this selector replaces any surrogate selector the formatter already had.
			// The registrations apply in every streaming context.
			SurrogateSelector selector = new SurrogateSelector();
			selector.AddSurrogate(typeof(Vector2), new StreamingContext(StreamingContextStates.All), new Vector2Helper());
			selector.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3Helper());
			selector.AddSurrogate(typeof(Vector4), new StreamingContext(StreamingContextStates.All), new Vector4Helper());
			selector.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), new QuaternionHelper());
			selector.AddSurrogate(typeof(LayerMask), new StreamingContext(StreamingContextStates.All), new LayerMaskHelper());
			selector.AddSurrogate(typeof(Color), new StreamingContext(StreamingContextStates.All), new ColorHelper());

			formatter.SurrogateSelector = selector;
		}
	}

	/// <summary>
	/// Vector4 components travel as four floats keyed x, y, z and w.
	/// </summary>
	public class Vector4Helper: ISerializationSurrogate
	{
		public Vector4Helper() {}

		// serialize Vector4
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			Vector4 t = (Vector4)obj;
			info.AddValue("x", t.x);
			info.AddValue("y", t.y);
			info.AddValue("z", t.z);
			info.AddValue("w", t.w);
		}

		// deserialize Vector4
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// obj arrives boxed, so t is an unboxed copy. The filled values reach the formatter
			// only through the returned box.
			Vector4 t = (Vector4)obj;
			t.x = (float)info.GetValue("x", typeof(float));
			t.y = (float)info.GetValue("y", typeof(float));
			t.z = (float)info.GetValue("z", typeof(float));
			t.w = (float)info.GetValue("w", typeof(float));
			obj = t;
			return obj;
		}
	}

	/// <summary>
	/// Colour components travel as floats keyed r, g, b and a, and GetObjectData and SetObjectData
	/// must use the same keys.
	/// </summary>
	public class ColorHelper: ISerializationSurrogate
	{
		public ColorHelper() {}

		// serialize Color
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			UnityEngine.Color t = (UnityEngine.Color)obj;
			info.AddValue("r", t.r);
			info.AddValue("g", t.g);
			info.AddValue("b", t.b);
			info.AddValue("a", t.a);
		}

		// deserialize Color
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			// Uses the same unbox, fill and rebox pattern as the Vector4 surrogate, for the same
			// reason.
			UnityEngine.Color t = (UnityEngine.Color)obj;
			t.r = (float)info.GetValue("r", typeof(float));
			t.g = (float)info.GetValue("g", typeof(float));
			t.b = (float)info.GetValue("b", typeof(float));
			t.a = (float)info.GetValue("a", typeof(float));
			obj = t;
			return obj;
		}
	}

	/// <summary>
	/// Stores the raw x, y, z and w components without normalising, so a quaternion comes back
	/// exactly as it was written.
	/// </summary>
	public class QuaternionHelper: ISerializationSurrogate
	{
		public QuaternionHelper() {}

		// serialize
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
		{
			Quaternion t = (Quaternion)obj;
			info.AddValue("x", t.x);
			info.AddValue("y", t.y);
			info.AddValue("z", t.z);
			info.AddValue("w", t.w);
		}

		// deserialize
		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			Quaternion t = (Quaternion)obj;
			t.x = (float)info.GetValue("x", typeof(float));
			t.y = (float)info.GetValue("y", typeof(float));
			t.z = (float)info.GetValue("z", typeof(float));
			t.w = (float)info.GetValue("w", typeof(float));
			obj = t;
			return obj;
		}
	}
}
