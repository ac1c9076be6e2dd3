/*
 * Lists the current objectives in a fixed set of slots. The panel starts inactive and redraws each
 * time it opens. On first open it subscribes to ObjectiveManager's change event, so later changes
 * redraw it while it is open; the subscription is removed on destroy. Its Update closes it on the
 * secondary input in motion mode, or opens the quit panel.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class ObjectiveUIPanel : PanelUIRoot.PanelUIBase
{
	[SerializeField] private ObjectiveElement[] objectiveElements;

	private bool initialized = false;

    protected void Awake()
    {
        gameObject.SetActive(false);
    }

    protected new void OnDestroy()
    {
	    base.OnDestroy();
	    
	    // Unsubscribes only if a subscription was made and the manager still exists.
	    if( initialized && ObjectiveManager.instance != null ) ObjectiveManager.instance.OnObjectiveChanged -= OnObjectiveChanged;
    }

    //----------------------------------------------------------------

    public override void OpenFromRoot()
    {
	    base.OpenFromRoot();
	    
	    RedrawObjectives();

	    panelRoot.CanTabPrev = true;
	    panelRoot.CanTabNext = true;
	    
	    if( !initialized )
	    {
		    initialized = true;
		    ObjectiveManager.instance.OnObjectiveChanged += OnObjectiveChanged;
	    }
    }

    public override void CloseFromRoot()
    {
	    base.CloseFromRoot();
    }

    //----------------------------------------------------------------

    private void OnObjectiveChanged(ObjectiveDefinition obj)
    {
	    if (!open) return;
	    
	    RedrawObjectives();
    }

    private void RedrawObjectives()
    {
	    int i = 0;
	    
	    // Objectives beyond the slot count are not shown, and unused slots are cleared below.
	    foreach (var objective in ObjectiveManager.instance)
	    {
		    objectiveElements[i].Set(objective.Key, objective.Value);
		    i++;
		    if (i >= objectiveElements.Length) break;
	    }

	    for (; i < objectiveElements.Length; i++)
	    {
		    objectiveElements[i].Clear();
	    }
    }

    protected void Update()
    {
	    // The close check comes first, so a frame with both inputs only closes the panel.
	    if( PlayerToolHand.rightHand.handHandler.Secondary && VRModeManager.instance.MotionMode )
	    {
		    Close(true);
		    return;
	    }

	    if( PlayerToolHand.rightHand.handHandler.QuitToMainMenuFromMenuDown )
	    {
		    panelRoot.OpenQuitPanel();
		    return;
	    }
    }
}
