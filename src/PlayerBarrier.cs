/*
 * A barrier made of parts, whose survival is saved as a bitmask in GameSave under this object's
 * GUID. Awake first marks every part as present, then lets a saved mask replace that, then hides
 * the parts that are already broken. Parts report hits through BarrierObjectHit, which clears the
 * part's bit and saves. Once no part is left, the barrier collider is switched off.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameSave;

public class PlayerBarrier : MonoBehaviour, IGameSaveMainObjectAuto
{
  [SerializeField]
  protected List<PlayerBarrierPartBase> barrierObjects;

  [SerializeField]
  protected Collider barrierCollider;

  [SerializeField]
  [UGW(true)]
  protected UnityGuidWrapper guid;

  /// <summary>
  /// Bit i is set while barrierObjects[i] still stands; for example, three intact parts give 0b111.
  /// </summary>
  [SaveElement]
  protected int barrierRemainingParts;

  protected void Awake()
  {
    barrierRemainingParts = 0;
    // Every part is marked present before loading, so when no save exists the whole barrier
    // stands.
    for(int i = 0; i < barrierObjects.Count; i++)
    {
      barrierRemainingParts |= 1 << i;
    }
    // Loading happens only when a GUID has been assigned.
    if(guid._GUIDBytes.Length > 0)
    {
      GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
    }

    // Broken slots are set to null rather than removed, so list indices keep matching the bits.
    for(int i = barrierObjects.Count-1; i >= 0; i--)
    {
      if((1 << i & barrierRemainingParts) == 0)
      {
        if(barrierObjects[i] != null)
        {
          barrierObjects[i].enabled = false;
          barrierObjects[i].gameObject.SetActive(false);
        }
        barrierObjects[i] = null;
      }
    }

    if(barrierRemainingParts == 0)
    {
      barrierCollider.enabled = false;
      barrierObjects.Clear();
    }
  }

  public void BarrierObjectHit(PlayerBarrierPartBase barrierPart)
  {
    for(int i = 0; i < barrierObjects.Count; i++)
    {
      if(barrierObjects[i] == barrierPart)
      {
        barrierObjects[i] = null;
        // With three parts and index 1 hit, the mask goes from 0b111 to 0b101.
        barrierRemainingParts &= ~(1 << i);

        // Saves the new mask after each hit.
        guid.base64cache = GameSave.Save(guid._GUIDBytes, this, guid.base64cache);
        break;
      }
    }
    // When the mask reaches zero, the whole barrier no longer blocks.
    if(barrierRemainingParts == 0)
    {
      barrierCollider.enabled = false;
      barrierObjects.Clear();
    }
  }

  byte[] GameSave.IGameSaveMainObjectAuto.guidBytes
  {
    get
    {
      return guid._GUIDBytes;
    }
  }
  string GameSave.IGameSaveMainObjectAuto.guidBase64
  {
    get
    {
      return guid.base64cache;
    }
    set
    {
      guid.base64cache = value;
    }
  }
}
