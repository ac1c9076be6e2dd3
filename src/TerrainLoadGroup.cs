/*
 * Staggers terrain activation. It first deactivates active children until as many deactivations as
 * there are children have been counted. Then, once no objects await awake, it turns children on
 * one per timer period (0.1 s, or 2 s in VR) while total expense is under 2. The frame before and
 * the frame of each activation are reported as 10-unit expensive operations, and the component
 * disables itself after the last child.
 */
using UnityEngine;

public class TerrainLoadGroup : MonoBehaviour
{
	[SerializeField]
	protected GameObject[] terrainChildren;

	private int currentIndex = -1;

	private int numAwaked;

	private SimpleTimer activateTimer;

	private bool activateNextFrame;

	private float ActivateTimerValue
	{
		get
		{
			if (!VRModeManager.instance.isVR)
			{
				return 0.1f;
			}
			return 2f;
		}
	}

	protected void OnDestroy()
	{
	}

	protected void LateUpdate()
	{
		if (numAwaked < terrainChildren.Length)
		{
			for (int i = 0; i < terrainChildren.Length; i++)
			{
				if (terrainChildren[i].activeSelf)
				{
					terrainChildren[i].SetActive(value: false);
					numAwaked++;
				}
			}
			return;
		}
		if (activateNextFrame)
		{
			ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 10f);
			terrainChildren[currentIndex].SetActive(value: true);
			activateNextFrame = false;
			currentIndex++;
			if (currentIndex >= terrainChildren.Length)
			{
				base.enabled = false;
				return;
			}
			activateTimer.Set(ActivateTimerValue);
		}
		if (!GameObjectAwakeManager.instance.HasObjects)
		{
			if (currentIndex < 0)
			{
				currentIndex = 0;
				activateTimer.Set(ActivateTimerValue);
			}
			else if (activateTimer.finished && ExpensiveOperationManager.instance.TotalExpense < 2f)
			{
				activateNextFrame = true;
				ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 10f);
			}
		}
	}
}
