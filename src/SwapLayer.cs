/*
 * Turns a TerrainData on or off in AlwaysOnTerrain, following this component's enable state or an
 * IExecInt call. It also offers immediate and one-second-delayed moves of the object to the
 * "Ground" or "Invisible" layer.
 */
using UnityEngine;

public class SwapLayer : MonoBehaviour, IExecInt
{
  [SerializeField]
  protected TerrainData terrainData;

  protected void OnEnable()
  {
    // With no terrainData set, terrain activation is skipped.
    if(terrainData)
    {
      AlwaysOnTerrain.instance.ActivateTerrain(terrainData);
    }
  }

  protected void OnDisable()
  {
    if(terrainData)
    {
      AlwaysOnTerrain.instance.DeactivateTerrain(terrainData);
    }
  }

  [ContextMenu("SwapToGround")]
  public void SwapToGround()
  {
    gameObject.layer = LayerMask.NameToLayer("Ground");
  }

  [ContextMenu("SwapToInvisible")]
  public void SwapToInvisible()
  {
    gameObject.layer = LayerMask.NameToLayer("Invisible");
  }

  [ContextMenu("SwapToGround1sec")]
  public void SwapToGround1Sec()
  {
    // Invoke finds the method by its name string after one second, so renaming SwapToGround would
    // stop this call from reaching it.
    Invoke("SwapToGround", 1);
  }

  [ContextMenu("SwapToInvisible1sec")]
  public void SwapToInvisible1Sec()
  {
    Invoke("SwapToInvisible", 1);
  }

  void IExecInt.Execute(int intVal)
  {
    // Zero deactivates the terrain, and any other value activates it.
    if(intVal == 0)
    {
      if(terrainData)
      {
        AlwaysOnTerrain.instance.DeactivateTerrain(terrainData);
      }
    }
    else
    {
      if(terrainData)
      {
        AlwaysOnTerrain.instance.ActivateTerrain(terrainData);
      }
    }
  }
}
