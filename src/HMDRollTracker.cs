/*
 * Singleton that reads the main camera's roll on each update. It passes both the roll and its
 * change since the previous update to every registered ParticleSystemHMDRollCorrection. Creating
 * the static instance registers Update with Updater.
 */
using System.Collections.Generic;
using ExtensionMethods;

public class HMDRollTracker
{

    private float roll;
    private float lastRoll;
    private float rollOffset;
    private List<ParticleSystemHMDRollCorrection> rollCorrections = new List<ParticleSystemHMDRollCorrection>();

    public HMDRollTracker()
    {
        Updater.instance.AddUpdate(this.Update);
    }

    public static readonly HMDRollTracker _instance = new HMDRollTracker();

    public void Init() { }
    public void AddCorrection(ParticleSystemHMDRollCorrection correction)
    {
        this.rollCorrections.Add(correction);
    }

    public void RemoveCorrection(ParticleSystemHMDRollCorrection correction)
    {
        rollCorrections.RemoveSwap(correction);
    }

    private void Update()
    {
        if (UnityEngine.Camera.main != null)
        {
            var euler = UnityEngine.Camera.main.transform.eulerAngles;
            roll = euler.z;
            // Roll is eulerAngles.z in degrees; going from 10 to 14 gives an offset of 4.
            rollOffset = roll - this.lastRoll;
            this.lastRoll = euler.z;
        }
        else
        {
            // Without a main camera both values are 0, but lastRoll keeps its old reading.
            roll = 0f;
            rollOffset = 0f;
        }

        for (int i = 0; i < rollCorrections.Count; i++)
        {
            rollCorrections[i].CorrectRoll(rollOffset, roll);
        }
    }
}
