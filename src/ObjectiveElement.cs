/*
 * Shows one objective as a text label plus one of three status objects chosen by its runtime
 * state. The shown object's first child mesh renderer is tinted with the objective's colour at
 * full opacity. Set and Clear both hide all three status objects first, so at most one is ever
 * active.
 */
using UnityEngine;
using TMPro;

public class ObjectiveElement : MonoBehaviour
{
    [SerializeField]
    protected TextMeshPro text;
    [SerializeField]
    protected GameObject incompleteObject;
    [SerializeField]
    protected GameObject failedObject;
    [SerializeField]
    protected GameObject completeObject;

    private MaterialPropertyBlock _matBlock;
    private int _colorID = Shader.PropertyToID("_Color");

    private void ShowObjectiveObject( GameObject obj, ObjectiveDefinition def )
    {
        obj.SetActive( true );
        // Only the first MeshRenderer found in the object or its children is tinted.
        MeshRenderer meshRenderer = obj.GetComponentInChildren<MeshRenderer>();
        if( meshRenderer == null )
        {
            Debug.Log( "No renderer found!?" );
            return;
        }

        Color col = def.GetColor();
        col.a = 1;

        if( _matBlock == null )
            _matBlock = new MaterialPropertyBlock();

        // Reading the current block first keeps the renderer's other per-renderer values while
        // only _Color changes.
        meshRenderer.GetPropertyBlock( _matBlock );
        _matBlock.SetColor( _colorID, col );
        meshRenderer.SetPropertyBlock( _matBlock );
    }

    public virtual void Set( ObjectiveDefinition def, ObjectiveManager.ObjectiveRuntimeData runtimeData )
    {
        text.text = def.DisplayName;
        ClearStatus();

        // A state outside these three leaves every status object hidden.
        switch( runtimeData.state )
        {
            case ObjectiveManager.ObjectiveState.INCOMPLETE:
                ShowObjectiveObject( incompleteObject, def );
                break;
            case ObjectiveManager.ObjectiveState.COMPLETE:
                ShowObjectiveObject( completeObject, def );
                break;
            case ObjectiveManager.ObjectiveState.FAILED:
                ShowObjectiveObject( failedObject, def );
                break;
        }
    }

    public void Clear()
    {
        text.text = string.Empty;
        ClearStatus();
    }

    protected void ClearStatus()
    {
        incompleteObject.SetActive( false );
        failedObject.SetActive( false );
        completeObject.SetActive( false );
    }
}
