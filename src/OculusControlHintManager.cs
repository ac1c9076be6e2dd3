/*
 * Shows controller hints for one hand. Each instance registers as the left or right static
 * instance on enable. It then shows a floating text hint at a target and activates the objects
 * listed in the hint info. The last activated objects live in one static array shared by both
 * hands. So showing or hiding on either hand deactivates objects the other hand activated.
 */
using UnityEngine;
using I2.Loc;

public class OculusControlHintManager : MonoBehaviour
{
    [System.Serializable]
    public struct HintInfo
    {
        [SerializeField, TextArea( 1, 3 )]
        public string text;
        [SerializeField]
        public LocalizedString locString;
        [SerializeField]
        public GameObject[] show;
    }

    [SerializeField]
    private FloatingControlHint floatingHint;
    [SerializeField]
    private Transform floatingHintTarget;
    [SerializeField]
    private bool isLeftHand;

    protected static GameObject[] lastShow;

    /// <summary>
    /// Whichever instance for a hand was enabled last is the one used.
    /// </summary>
    public static OculusControlHintManager instanceRight { get; protected set; }
    public static OculusControlHintManager instanceLeft {  get; protected set; }

    void OnEnable()
    {
        if( isLeftHand )
            OculusControlHintManager.instanceLeft = this;
        else
            OculusControlHintManager.instanceRight = this;

        HideControlHint();
    }

    public void HideLastShowObjects()
    {
        if( lastShow != null )
        {
            for( int i = 0; i < lastShow.Length; i++ )
            {
                if( lastShow[i] != null )
                    lastShow[i].SetActive( false );
            }
            lastShow = null;
        }
    }

    public void HideControlHint()
    {
        HideLastShowObjects();
        floatingHint.SetHint( null, null );
    }

    public void ShowControlHint( HintInfo hintInfo )
    {
        string text;
        // A localized term, when set, takes priority over the plain text field.
        if( !string.IsNullOrEmpty( hintInfo.locString.mTerm ) )
            text = hintInfo.locString.ToString();
        else
            text = hintInfo.text;

        floatingHint.SetHint( text, floatingHintTarget );

        // Old objects are hidden before the new ones are activated, so an object in both arrays
        // ends up active.
        HideLastShowObjects();

        if( hintInfo.show != null )
        {
            // lastShow refers to the hint's own array, not a copy.
            lastShow = hintInfo.show;
            for( int i = 0; i < lastShow.Length; i++ )
            {
                if( lastShow[i] != null )
                    lastShow[i].SetActive( true );
            }
        }
    }
}
