/*
 * A confirmation panel for deleting a save slot. A caller stores the slot prefix with SetSlot, and
 * the panel root opens the panel. Either answer closes it through the root, and Yes also deletes
 * the stored slot. While open, the panel hides a set of other objects and restores them on close.
 * In gamepad mode, Update lets menu up or down toggle the choice and world-interact confirm it,
 * and each opening starts on No.
 */
using UnityEngine;

public class DeleteSaveUIPanel : PanelUIRoot.PanelUIBase
{
    [SerializeField]
    protected HighlightBase yesHighlight;
    [SerializeField]
    protected HighlightBase noHighlight;
    [SerializeField]
    private GameObject[] deactivate;
    private bool selectedYes;
    private string slotPrefix;

    public void SetSlot( string slotPrefix )
    {
        this.slotPrefix = slotPrefix;
    }

    protected void Awake()
    {
        gameObject.SetActive( false );
    }

    public void OnYes()
    {
        // The close comes first, so CloseFromRoot reactivates the hidden objects before the slot
        // is deleted.
        panelRoot.Close( false );
        GameSave.DeleteSaveSlot( slotPrefix );
    }

    public void OnNo()
    {
        panelRoot.Close( false );
    }

    public override void OpenFromRoot()
    {
        base.OpenFromRoot();
        selectedYes = false;
        yesHighlight.SetHighlight(false);
        // Without a gamepad neither option starts highlighted. With one, No is lit to match
        // selectedYes being false.
        noHighlight.SetHighlight(VRModeManager.instance.GamepadMode);

        for( int i = 0; i < deactivate.Length; i++ )
        {
            if( deactivate[i] != null )
                deactivate[i].SetActive( false );
        }
    }

    public override void CloseFromRoot()
    {
        for( int i = 0; i < deactivate.Length; i++ )
        {
            if( deactivate[i] != null )
                deactivate[i].SetActive( true );
        }

        base.CloseFromRoot();
    }

    private void UpdateHighlight()
    {
        yesHighlight.SetHighlight( selectedYes );
        noHighlight.SetHighlight( !selectedYes );
    }

    public override bool OnBackMenuPressed()
    {
        OnNo();
        return false;
    }

    protected void Update()
    {
        if ( VRModeManager.instance.GamepadMode ) 
        {
            if ( PlayerToolHand.rightHand.handHandler.MenuDownDown || PlayerToolHand.rightHand.handHandler.MenuUpDown ) 
            {
                // Up and down both flip the choice because there are only two options.
                selectedYes = !selectedYes;
                UpdateHighlight();
            }
            if ( PlayerToolHand.rightHand.handHandler.WorldInteractDown ) 
            {
                if ( selectedYes ) 
                {
                    OnYes();
                    // The return keeps OnNo from running, so the panel is not closed a second
                    // time.
                    return;
                }
                OnNo();
            }
        }
    }
}
