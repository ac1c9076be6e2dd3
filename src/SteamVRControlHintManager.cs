/*
 * Shows a floating control hint for one hand, filling placeholders with bracketed SteamVR action
 * short names and activating the GameObjects listed in the hint. OnEnable registers the component
 * as the left or right instance according to isLeftHand. lastShow is static and shared by both
 * hands, so showing or hiding a hint on either hand deactivates objects shown by the other.
 */
using System;
using UnityEngine;
using Valve.VR;
using I2.Loc;

public class SteamVRControlHintManager : MonoBehaviour
{
    [Serializable]
    public class HintInfo
    {
        [SerializeField]
        [TextArea(1, 3)]
        public string text;

        [SerializeField]
        public LocalizedString locString;

        [SerializeField]
        public SteamVR_Action[] actions;

        [SerializeField]
        public GameObject[] show;
    }

    [SerializeField]
    private FloatingControlHint floatingHint;

    [SerializeField]
    private Transform floatingHintTarget;

    [SerializeField]
    private bool isLeftHand;

    public static SteamVRControlHintManager instanceRight
    {
        get;
        protected set;
    }

    public static SteamVRControlHintManager instanceLeft
    {
        get;
        protected set;
    }

    /// <summary>
    /// Shared across both hand instances, so only one hint's objects are active at a time.
    /// </summary>
    protected static GameObject[] lastShow;

    private string[] glyphStrings = new string[16];

    private bool lastHintValid;
    private HintInfo lastHint;

    private void OnEnable()
    {
        if (isLeftHand)
            instanceLeft = this;
        else
            instanceRight = this;
        HideControlHint();
    }

    public void HideLastShowObjects()
    {
        if (lastShow != null)
        {
            for (int i = 0; i < lastShow.Length; i++)
            {
                if (lastShow[i] != null)
                    lastShow[i].SetActive(false);
            }
            lastShow = null;
        }
    }
    public void HideControlHint()
    {
        HideLastShowObjects();

        floatingHint.SetHint(null, null);

        lastHintValid = false;
    }

    public void ShowControlHint(HintInfo hintInfo)
    {
        // An action whose short name is Teleport fills its slot as "[Teleport]"; actions after the
        // sixteenth are ignored.
        int numActions = Mathf.Min(hintInfo.actions.Length, 16);
        for (int i = 0; i < numActions; i++)
        {
            glyphStrings[i] = "[" + hintInfo.actions[i].GetShortName() + "]";
        }

        string hint;
        if (!string.IsNullOrEmpty(hintInfo.locString.mTerm))
        {
            hint = hintInfo.locString.ToString();
        }
        else
        {
            hint = hintInfo.text;
        }
        floatingHint.SetHint(string.Format(hint, glyphStrings), floatingHintTarget);

        //only keep 1 array alive at a time
        HideLastShowObjects();
        // Previous objects are already hidden above, so a hint with a null or empty show array
        // leaves none active.
        if (hintInfo.show != null && hintInfo.show.Length > 0)
        {
            lastShow = hintInfo.show;
            
            for (int i = 0; i < lastShow.Length; i++)
            {
                if (lastShow[i] != null)
                    lastShow[i].SetActive(true);
            }
        }

        lastHint = hintInfo;
        lastHintValid = true;
    }
}
