/*
 * At start, looks up each configured shader name and keeps every shader found in a list held by
 * the component, logging whether each lookup succeeded. A lookup that throws is swallowed so the
 * remaining names are still tried.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaptureShaders : MonoBehaviour
{
	[SerializeField]
	protected string[] shaders;

	List<Shader> capturedShaders = new List<Shader>();

	protected void Start()
	{
		for (int i = 0; i < shaders.Length; ++i)
		{
			try
			{
				Shader shader = Shader.Find(shaders[i]);
				if (shader != null)
				{
					capturedShaders.Add(shader);
					WriteConsole.WriteLine("Succeeded");
				}
				else
				{
					WriteConsole.WriteLine("Not found");
				}
			}
			catch
			{}
		}
	}
}
