/*
 * Runs a multi-hole golf course played by whipping a ball. A conversation that ends with the
 * status variable at START begins play, and NextHole then shows each hole in turn, places the ball
 * and resets that hole's stroke count. The ball calls AddStroke for each hit, SinkPutt when it
 * drops in and the reset methods when it leaves the course. After the last hole, FinishGame
 * compares total strokes to the summed par and writes BELOWPAR, PAR or ABOVEPAR to the Ink
 * variable named by golfMinigameStatusVar.
 */
using UnityEngine;

public class GolfMinigame : MinigameBase
{
    /// <summary>
    /// Inside this class, this enum hides the MinigameStatus used by the other minigames, so every
    /// status written here comes from it.
    /// </summary>
    public enum MinigameStatus : int
    {
        RESET_BALL = -2,
        START = -1,
        QUIT = 1,
        SAWINSTRUCTIONS = 2,
        NOPARTICIPATION = 3,
        BELOWPAR = 4,
        PAR = 5,
        ABOVEPAR = 6,
    }

    [SerializeField]
    protected InkConversation linkedConversation;

    [SerializeField]
    protected GameObject allHolesParent;

    [SerializeField]
    protected HoleInfo[] holes;

    [SerializeField]
    protected int defaultCourseRecord;

    [SerializeField]
    protected string golfMinigameStatusVar;

    [SerializeField]
    protected GolfMinigameBall ballObject;

    [SerializeField]
    protected FlyToTarget finishGameBirdFlyTo;

    [SerializeField]
    protected float minBallY;

    [SerializeField]
    protected string holeInOneText;

    [SerializeField]
    protected string eagleText;

    [SerializeField]
    protected string birdieText;

    [SerializeField]
    protected string parText;

    [SerializeField]
    protected string bogeyText;

    [SerializeField]
    protected string doubleBogeyText;

    [SerializeField]
    protected string reallyBadText;

    [SerializeField]
    protected string outOfBoundsText;

    /// <summary>
    /// Strokes across the whole course; holeStrokeCount counts only the current hole.
    /// </summary>
    private int currentStrokeCount;
    private int currentHole;
    private int holeStrokeCount;
    private int courseParTotal;
    /// <summary>
    /// Counts ball resets toward a forced hint; it is set to -1 once that hint has fired.
    /// </summary>
    private int resetCount;

    public float MinBallY => minBallY;

    protected void Awake()
    {
        linkedConversation.OnLeaveConversation += OnLeaveConversation;

        //Calc course length
        courseParTotal = 0;
        // Course par is the sum of each hole's par and is only computed here.
        for (int i = 0; i < holes.Length; ++i)
        {
            courseParTotal += holes[i].par;
        }
    }

    protected void OnLeaveConversation()
    {
        //only start game when conversation is finished
        if (InkManager.instance.TryGetInkInt(golfMinigameStatusVar, out int result))
        {
            if (result == (int)MinigameStatus.START)
            {
                StartGame();
            }
            else if (result == (int)MinigameStatus.RESET_BALL)
            {
                // Sets the status back to START so the next conversation exit does not reset the
                // ball again, then puts the ball back with a penalty stroke.
                InkManager.instance.SetInkInt(golfMinigameStatusVar, (int)MinigameStatus.START);
                InternalResetBallWithStroke();
            }
            else if (result == -3)
            {
                AbortMinigame();
            }
        }
    }

    protected override void StartGame()
    {
        if (IsRunning)
        {
            return;
        }

        HintManager.RequestHint(HintManager.Hints.WHIP);

        allHolesParent.SetActive(true);
        for (int i = 0; i < holes.Length; ++i)
        {
            if (holes[i].holeAnim != null)
            {
                holes[i].holeAnim.SetBool("open", false);
                holes[i].holeAnim.SetTrigger("reset");
            }
        }

        ballObject.myMinigame = this;

        currentStrokeCount = 0;
        // Starts at -1 so the NextHole call below advances to hole 0.
        currentHole = -1;
        resetCount = 0;

        NextHole();

        base.StartGame();
    }

    protected void NextHole()
    {
        // On the first call there is no previous hole to hide.
        if (currentHole >= 0)
        {
            holes[currentHole].holeObjects.SetActive(false);
        }

        ++currentHole;

        // Past the last hole the course is over, and currentHole is left at holes.Length, which
        // Cleanup checks for.
        if (currentHole >= holes.Length)
        {
            FinishGame();
            return;
        }
        else
        {
            //Set the new hole info
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(holes[currentHole].holeStartText), false, null);
        }

        holes[currentHole].holeObjects.SetActive(true);
        
        holeStrokeCount = 0;
        UpdateStrokeText();
        ballObject.SetStartPosition(holes[currentHole].ballStart.position);

        if (holes[currentHole].birdFlyTo != null)
        {
            holes[currentHole].birdFlyTo.RequestFlyTo();
        }

        if (holes[currentHole].holeAnim != null)
        {
            holes[currentHole].holeAnim.SetBool("open", true);
        }
    }

    #region Stroke Methods
    private void UpdateStrokeText()
    {
        Preallocations.stringFast256.Clear();
        // Example: 2 strokes on a par 3 hole and 7 in total on a course of par 12 show "2 / 3 (7 /
        // 12)".
        Preallocations.stringFast256.Append(holeStrokeCount); Preallocations.stringFast256.Append(" / "); Preallocations.stringFast256.Append(holes[currentHole].par);
        Preallocations.stringFast256.Append(" ("); Preallocations.stringFast256.Append(currentStrokeCount); Preallocations.stringFast256.Append(" / "); Preallocations.stringFast256.Append(courseParTotal); Preallocations.stringFast256.Append(")");

        HudTimer.instance.SetOtherText(Preallocations.stringFast256);
        HudTimer.instance.Show();
    }

    public void AddStroke()
    {
        ++holeStrokeCount;
        ++currentStrokeCount;

        UpdateStrokeText();
    }

    public void SinkPutt()
    {
        if (holes[currentHole].holeAnim != null)
        {
            holes[currentHole].holeAnim.SetBool("open", false);
        }

        int par = holes[currentHole].par;
        // A hole sunk with no counted stroke is scored as par; only holeStrokeCount changes, not
        // the course total.
        if (holeStrokeCount == 0)
        {
            holeStrokeCount = par;
        }

        //Need to add stroke message before moving on to next hole
        if (holeStrokeCount == 1)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(holeInOneText), false, null, null, true, speakerIcon);
        }
        else if (holeStrokeCount <= par - 2)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(eagleText), false, null, null, true, speakerIcon);
        }
        else if (holeStrokeCount <= par - 1)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(birdieText), false, null, null, true, speakerIcon);
        }
        else if (holeStrokeCount <= par)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(parText), false, null, null, true, speakerIcon);
        }
        else if (holeStrokeCount <= par + 1)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(bogeyText), false, null, null, true, speakerIcon);
        }
        else if (holeStrokeCount <= par + 2)
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(doubleBogeyText), false, null, null, true, speakerIcon);
        }
        else
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(reallyBadText), false, null, null, true, speakerIcon);
        }

        NextHole();
    }
    #endregion //Stroke Methods

    public override void AbortMinigame()
    {
        base.AbortMinigame();

        //Set status as abort
        InkManager.instance.SetInkInt(golfMinigameStatusVar, (int)MinigameStatus.QUIT);

        Cleanup();
    }

    protected override void FinishGame()
    {
        base.FinishGame();

        // Total strokes are compared to course par; beating par and matching it both award the PAR
        // trophy.
        if(currentStrokeCount < courseParTotal){
            InkManager.instance.SetInkInt(golfMinigameStatusVar, (int)MinigameStatus.BELOWPAR);
            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.PAR);
        } else if(currentStrokeCount == courseParTotal){
            InkManager.instance.SetInkInt(golfMinigameStatusVar, (int)MinigameStatus.PAR);
            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.PAR);
        } else {
            InkManager.instance.SetInkInt(golfMinigameStatusVar, (int)MinigameStatus.ABOVEPAR);
        }

        if (finishGameBirdFlyTo != null)
        {
            finishGameBirdFlyTo.RequestFlyTo();
        }

        Cleanup();
    }

    private void Cleanup()
    {
        HintManager.StopHint(HintManager.Hints.WHIP);
        
        ballObject.Pop();
        ballObject.gameObject.SetActive(false);

        // After the last hole, currentHole equals holes.Length, so it is range checked before
        // indexing.
        if (currentHole >= 0 && currentHole < holes.Length)
        {
            holes[currentHole].holeObjects.SetActive(false);
        }

        HudTimer.instance.Hide();
    }

    public void BallOutOfBounds()
    {
        // Unlike ResetBallWithStroke, this path does not count toward the forced hint.
        InternalResetBallWithStroke();
        HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(outOfBoundsText), false, null);
    }

    protected void InternalResetBallWithStroke()
    {
        AddStroke();
        ballObject.SetStartPosition(holes[currentHole].ballStart.position);
    }

    public void ResetBallWithStroke()
    {
        // Example: the fourth reset forces the WHIP hint, and setting -1 makes this check fail
        // from then on, so the hint fires once per game start.
        if (resetCount >= 0)
        {
            ++resetCount;
            if (resetCount == 4)
            {
                HintManager.RequestHint(HintManager.Hints.WHIP, true);

                //Only do this once
                resetCount = -1;
            }
        }

        InternalResetBallWithStroke();
    }

    [System.Serializable]
    protected struct HoleInfo
    {
        public int par;
        public GameObject holeObjects;
        public Transform ballStart;
        public FlyToTarget birdFlyTo;
        public string holeStartText;
        public Animator holeAnim;
    }
}
