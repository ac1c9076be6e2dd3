/*
 * On Start, logs the default player loop's type, then every nested subsystem type depth-first.
 * Each level adds one asterisk: top-level systems get "*" and their children "**".
 */
using UnityEngine;
using UnityEngine.Experimental.LowLevel;

public class PlayerLoopTest : MonoBehaviour
{
	private void Start()
	{
		PlayerLoopSystem defaultPlayerLoop = PlayerLoop.GetDefaultPlayerLoop();
		Debug.Log("Player loop info start " + defaultPlayerLoop.type);
		if (defaultPlayerLoop.subSystemList != null)
		{
			Dump(defaultPlayerLoop.subSystemList, "*");
		}
	}

	private void Dump(PlayerLoopSystem[] subSystemList, string indent)
	{
		for (int i = 0; i < subSystemList.Length; i++)
		{
			Debug.Log(indent + subSystemList[i].type);
			if (subSystemList[i].subSystemList != null)
			{
				Dump(subSystemList[i].subSystemList, indent + "*");
			}
		}
	}
}
