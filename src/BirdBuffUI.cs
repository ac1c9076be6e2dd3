using UnityEngine;
using System.Collections.Generic;
using System;

#if DEBUG
using Debug = UnityEngine.Debug;
#else
using Debug = DebugStripped;
#endif

public class BirdBuffUI : MonoBehaviour
{
    [Serializable]
    public class BuffUIData
    {
        [SerializeField]
        public Material[] mat;
        [SerializeField]
        public float[] buffAmount; 
    }

    [SerializeField]
    BuffUIData[] buffData;

    [SerializeField]
    private Renderer[] allRenderers;

    KeyValuePair<float,float>[] currentTimes;

    private MaterialPropertyBlock propBlock;
    int _fracID;

    protected void Awake()
    {
        _fracID = Shader.PropertyToID("_Frac");

        currentTimes = new KeyValuePair<float,float>[allRenderers.Length];
        propBlock = new MaterialPropertyBlock();
        for (int i = 0; i < allRenderers.Length; i++)
            allRenderers[i].gameObject.SetActive(false);
    }

    protected void Update()
    {
        if (FlyingPetBrain.pet == null)
            return;

        BuffableLocalTimers pb = FlyingPetBrain.pet.buffable;

        if (ConversationCamera.instance.isActive || (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.REGULAR_CLOTHES) && PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.CREDITS_SCREEN)))
        {
            pb.UIDirty = true;
            for (int i = 0; i < allRenderers.Length; i++)
                allRenderers[i].gameObject.SetActive(false);
            return;
        }

        int rendererIndex = 0;
        if (pb.UIDirty)
        {
            pb.UIDirty = false;

            for (int bufferType = 0; bufferType < 10 && rendererIndex < allRenderers.Length; ++bufferType)
            {
                if (buffData[bufferType].mat.Length == 0)
                    continue;

				List<BuffableLocalTimers.BuffDefinitionWithTiming> itemList = pb.GetBuffs((BuffDefinition.BuffCategory)bufferType);

                Renderer currRend = allRenderers[rendererIndex];

                for (int itemIt = 0; itemIt < itemList.Count && rendererIndex < allRenderers.Length; itemIt++)
                {
                    if (itemList[itemIt].endTime == -1)
                        continue;

                    for (int i = 0; i < buffData[bufferType].buffAmount.Length; i++)
                    {
                        if (buffData[bufferType].buffAmount[i] == itemList[itemIt].buffDefinition.amount)
                        {
                            currRend.sharedMaterial = buffData[bufferType].mat[i];
                            currRend.gameObject.SetActive(true);
                            currentTimes[rendererIndex] = new KeyValuePair<float,float>(itemList[itemIt].startTime, itemList[itemIt].endTime);
                            rendererIndex++;
                            if (rendererIndex < allRenderers.Length)
                                currRend = allRenderers[rendererIndex];
                            break;
                        }
                    }
                }
            }

            for (; rendererIndex < allRenderers.Length; rendererIndex++)
                allRenderers[rendererIndex].gameObject.SetActive(false);
        }

        for (int i = 0; i < allRenderers.Length; i++)
        {
            if (!allRenderers[i].gameObject.activeSelf)
                break;

            if (currentTimes[i].Value < 0.0f)
            {
                propBlock.SetFloat(_fracID, 1.0f);
            }
            else
            {
                float maxTime = (currentTimes[i].Value - currentTimes[i].Key);
                float currTime = currentTimes[i].Value - Time.timeSinceLevelLoad;

                propBlock.SetFloat(_fracID, currTime / maxTime);
            }

            allRenderers[i].SetPropertyBlock(propBlock);
        }
    }
}
