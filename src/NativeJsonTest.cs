/*
 * Manual test that logs ArrayString slicing and NativeJson parsing results to the Unity console;
 * DoNativeJsonTest runs each test in turn.
 */
using Unity.Collections;
using UnityEngine;

using StrView = ArrayString;

public struct NativeJsonTest
{
	public void TestString()
	{
		StrView sv = new StrView("test", Allocator.Persistent);
		Debug.Log("slice " + sv.GetSlice(1).ToString());
		Debug.Log("slice " + sv.GetSlice(1, 1).ToString());
		Debug.Log("slice equals " + sv.GetSlice(1).Equals("est"));
		// The persistent allocation stays until Dispose is called.
		sv.Dispose();
	}

	public void TestJson()
	{
		string data = "{ \"key\": true, \"key2\": false, \"arrkey\" : [\"hello\", null] }";

		var reader = new NativeJson.JsonReader();
		var jindex = reader.ReadJsonData(data);
		// The using block disposes the parsed index once the root has been logged.
		using (jindex)
		{
			Debug.Log(jindex.GetRoot().ToString(jindex));
		}
	}

	public void TestBigJson()
	{
	}

	public void TestNested()
	{
	}

	public static void DoNativeJsonTest()
	{
		var nj = new NativeJsonTest();
		nj.TestString();
		nj.TestJson();
		nj.TestBigJson();
		nj.TestNested();
	}
}
