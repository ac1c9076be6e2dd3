/*
 * On Start, hands its serialized roots to GameObjectAwakeManager for staggered activation. If any
 * root is tagged NeoOnly, it also subscribes to option changes so that those roots follow
 * FX_QUALITY afterwards.
 */
using UnityEngine;

public class GameObjectAwakener : MonoBehaviour
{
	[SerializeField]
	protected GameObject[] roots;

	System.Action<Options.AllOptions> OnOptionChangedAction;
	System.Action QualitySwapAction;

	protected void Start()
	{
		WriteConsole.Log("GameObjectAwakener.Start()");
		GameObjectAwakeManager.instance.AddRoots(roots);
		for(int i = 0; i < roots.Length; i++)
		{
			if(roots[i] != null && roots[i].CompareTag("NeoOnly"))
			{
				OnOptionChangedAction = OnOptionChanged;
				Options.OnOptionChanged += OnOptionChangedAction;
				break;
			}
		}
	}

	protected void OnDestroy()
	{
		// Removing a delegate that was never added leaves the event unchanged.
		Options.OnOptionChanged -= OnOptionChangedAction;
	}

	void OnOptionChanged(Options.AllOptions option)
	{
		if(Options.AllOptions.FX_QUALITY == option)
		{
			QualitySwap();
		}
	}

	void QualitySwap()
	{
		// While the manager still has work, the swap is retried on a later update instead of
		// applying now.
		if(GameObjectAwakeManager.instance.HasObjects)
		{
			if(QualitySwapAction == null)
				QualitySwapAction = QualitySwap;

			Updater.instance.AddSingleUpdate(QualitySwapAction);
			return;
		}
		bool qualityNeo = Options.GetOption(Options.AllOptions.FX_QUALITY) != 0;
		for(int i = 0; i < roots.Length; i++)
		{
			if(roots[i] != null && roots[i].CompareTag("NeoOnly"))
			{
				roots[i].SetActive(qualityNeo);
			}
		}
	}
}
