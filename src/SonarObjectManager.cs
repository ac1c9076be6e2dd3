/*
 * Tests registered sonar objects against the pet's position on a round-robin budget of ten per
 * frame. It tells each one whether it lies within the sonar radius and publishes the position and
 * radius to shaders.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.Rendering;

public class SonarObjectManager
{
    public static readonly SonarObjectManager instance = new SonarObjectManager();
    private SonarObjectManager()
    {

    }

    private int currentIndex;

    private float sonarRadius;
    /// <summary>
    /// The squared radius lets range tests skip the square root.
    /// </summary>
    private float sonarRadiusSq;

    List<SonarObject> sonarObjects = new List<SonarObject>();

    public static void AddSonarObject(SonarObject obj)
    {
        instance.sonarObjects.Add(obj);
    }

    public static void RemoveSonarObject(SonarObject obj)
    {
        instance.sonarObjects.RemoveSwap(obj);
    }

    public static void SetSonarRange(float range)
    {
        instance.sonarRadius = range;
        instance.sonarRadiusSq = range * range;
    }

    public void Init()
    {
        // Init must run for any range checks or shader updates to happen.
        Updater.instance.AddUpdate(OnUpdate);
    }

    private readonly int CheckPerFrame = 10;

    int birdWorldPosID = Shader.PropertyToID("_BirdWorldPos");
    private void OnUpdate()
    {
        Vector3 playerPos = FlyingPetBrain.pet.transform.position.Flatten(0);
        // With 25 objects, each one is rechecked every third frame. With none, the loop does not
        // run and the modulo below is never reached.
        int numChecks = Mathf.Min(CheckPerFrame, sonarObjects.Count);

        for (int i = 0; i < numChecks; ++i)
        {
            currentIndex = (currentIndex + 1) % sonarObjects.Count;
            SonarObject obj = sonarObjects[currentIndex];
            if(obj == null)
            {
                //Check dead objects
                sonarObjects.RemoveSwapAt(currentIndex);
                // Removal moves another element into this index. Stepping back makes the next
                // iteration look at that element.
                --currentIndex;
            }
            else
            {
                Vector3 testPoint = obj.transform.position.Flatten(0);
                float distSq = (testPoint - playerPos).sqrMagnitude;
                obj.SetInRange(distSq < sonarRadiusSq);
            }
        }
        // The vector's w component carries the sonar radius alongside the flattened pet position.
        Shader.SetGlobalVector(birdWorldPosID, new Vector4(playerPos.x, playerPos.y, playerPos.z, sonarRadius));
    }
}
