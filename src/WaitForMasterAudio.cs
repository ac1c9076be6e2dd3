/*
 * Waits each frame until a MasterAudio instance exists and VRModeManager.available is true, then
 * initializes music and registers itself with GameObjectAwakeManager as an awaken step. Each step
 * activates up to five roots, skipping null ones, and registers itself again while roots remain.
 * For example, 12 roots are handled in three steps: 0-4, 5-9 and 10-11.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class WaitForMasterAudio : MonoBehaviour, IAwakenStep
{
    [SerializeField]
    protected GameObject[] roots;

    private int rootIndex = 0;
    private readonly int rootsPerStep = 5;

    private void Update() 
	{
		if (MasterAudio.SafeInstance && VRModeManager.available)
		{
			MusicManager.InitMasterAudio();
			// Turning the component off stops Update, so initialization and registration happen
			// once.
			enabled = false;
            GameObjectAwakeManager.instance.AddAwakenStep(this, this);
		}
	}

    bool IAwakenStep.Step(object context)
    {
        int count = Mathf.Min(rootIndex + rootsPerStep, roots.Length);
        while(rootIndex < count)
        {
            if (roots[rootIndex] != null)
                roots[rootIndex].SetActive(true);
            ++rootIndex;
        }

        if(count < roots.Length)
            GameObjectAwakeManager.instance.AddAwakenStep(this, this);

        return true;
    }
}
