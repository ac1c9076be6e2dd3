/*
 * Lets a hand inside the trigger trace a landmark over a 4 by 4 grid of cells, and asks the
 * Megamap to draw the current landmark once every cell is marked. While DrawMapLandmark is held,
 * Update moves a pen by the hand's local XY motion, clamps it to the grid and marks each cell on
 * the line from the previous cell to the current one. Marked cells are kept in one BitVector32 and
 * in matching display objects until ResetDrawing clears them.
 */
using UnityEngine;
using System.Collections.Specialized;

public class PlayerHandTriggerLandmark : PlayerHandTrigger
{	
	private static readonly int drawDimensions = 4;
	
    private bool entered = false;
    private bool drawing = false;
    private BitVector32 drawBitfield = new BitVector32(0);
	
    private Vector3 lastDrawPos;
    /// <summary>
    /// Pen position inside the grid in local units, 0 to 0.08 on X and Y, carried from frame to
    /// frame.
    /// </summary>
    private Vector3 lastMapDrawPos;
    /// <summary>
    /// Size of one cell in the trigger's local units, so the grid spans 4 × 0.02 = 0.08 units on X
    /// and Y.
    /// </summary>
    private readonly float drawUnitsPerCell = 20.0f/1000.0f;
	/// <summary>
	/// (1&lt;&lt;(1&lt;&lt;4))-1 is (1&lt;&lt;16)-1, the low 16 bits set, one per cell; this equals
	/// drawDimensions squared bits only because drawDimensions is 4.
	/// </summary>
	private readonly int drawCompleteMask = (1<<(1<<drawDimensions))-1;

    [SerializeField]
    Megamap megaMap;

    [SerializeField]
    GameObject[] mapDisplayElements;
    [SerializeField]
    GameObject drawingIndicator;

    PlayerToolHand drawHand;

    protected override void HandEntered()
    {      
        entered = true;
    }

    protected override void HandLeft()
    {       
        entered = false;
    }

    protected void OnDisable()
    {
        base.OnDisable();
        drawing = false;
        drawingIndicator.SetActive(false);
    }

    protected void Update() {

        if (entered && !drawing)
        {
            // If several hands in the trigger hold DrawMapLandmark in the same frame, each match
            // overwrites the state, so the last one iterated becomes drawHand.
            foreach (var hand in hands)
            {
                if (hand.Key.handHandler.DrawMapLandmark)
                {
                    drawing = true;
                    drawingIndicator.SetActive(true);
                    drawHand = hand.Key;
                    lastDrawPos = drawHand.transform.position;
                    lastMapDrawPos = drawHand.transform.position - transform.position;
                    lastMapDrawPos.z = 0;
                    // The pen starts from the hand's direction from the trigger centre, not its
                    // distance; after Normalize each component is in -1..1 and is scaled to
                    // 0..0.08, so a hand straight to the right gives x = (1+1)/2 × 4 × 0.02 = 0.08
                    // and y = 0.04.
                    lastMapDrawPos.Normalize();

                    //i think values from -1 to 1 map to 0 to drawDimensions
                    lastMapDrawPos.x = (lastMapDrawPos.x + 1) / 2 * drawDimensions * drawUnitsPerCell;
                    lastMapDrawPos.y = (lastMapDrawPos.y + 1) / 2 * drawDimensions * drawUnitsPerCell;
                }
            }
        }

        if (drawing)
        {
            //abort if the current hand is null, not active and enabled, or is no longer drawing
            if (drawHand == null || !drawHand.isActiveAndEnabled || !drawHand.handHandler.DrawMapLandmark)
            {
                drawingIndicator.SetActive(false);
                drawing = false;
                return;
            }

            //difference in the hand's position since the last update
            Vector3 diff = transform.InverseTransformPoint(drawHand.transform.position) - transform.InverseTransformPoint(lastDrawPos);
            lastDrawPos = drawHand.transform.position;
            diff.z = 0;

            //where the map drawing should be this frame
            Vector3 localHandPos = lastMapDrawPos + diff;

            //clamping where the drawing should be to stop exceptions. still feels a little choppy but that's better than crash
            localHandPos.x = Mathf.Clamp(localHandPos.x, 0, drawUnitsPerCell * drawDimensions);
            localHandPos.y = Mathf.Clamp(localHandPos.y, 0, drawUnitsPerCell * drawDimensions);

            // Fraction of the way across the grid, 0 to 1 per axis, used as the indicator's local
            // position while keeping its own z.
            Vector3 percentagePos = localHandPos/ (drawUnitsPerCell * drawDimensions);
            percentagePos.z = drawingIndicator.transform.localPosition.z;
            drawingIndicator.transform.localPosition = percentagePos;
            localHandPos.z=0;

            // Bresenham line rasterisation between the last and the current cell

            //i dont get this calculation, but i am using it cause it "works"
            int lastX = Mathf.Clamp(Mathf.RoundToInt(lastMapDrawPos.x / drawUnitsPerCell), 0, drawDimensions-1);
            int lastY = Mathf.Clamp(Mathf.RoundToInt(lastMapDrawPos.y / drawUnitsPerCell), 0, drawDimensions-1);
            int x = Mathf.Clamp(Mathf.RoundToInt(localHandPos.x / drawUnitsPerCell), 0, drawDimensions-1);
            int y = Mathf.Clamp(Mathf.RoundToInt(localHandPos.y / drawUnitsPerCell), 0, drawDimensions-1);

            int iX = x - lastX;
            int iY = y - lastY;
            int dx1 = 0, dy1 = 0, dx2 = 0, dy2 = 0;

            if (iX < 0)
            {
                dx1 = -1;
            }
            else if (iX > 0)
            {
                dx1 = 1;
            }
            if (iY < 0)
            {
                dy1 = -1;
            }
            else if (iY > 0)
            {
                dy1 = 1;
            }
            if (iX < 0)
            {
                dx2 = -1;
            }
            else if (iX > 0)
            {
                dx2 = 1;
            }

            int r = Mathf.Abs(iY);
            int s = Mathf.Abs(iX);
            // s becomes the longer axis and r the shorter; dx2/dy2 is the straight step along s,
            // dx1/dy1 the diagonal step.
            if (s <= r)
            {
                s = Mathf.Abs(iY);
                r = Mathf.Abs(iX);
                if (iY < 0)
                {
                    dy2 = -1;
                }
                else if (iY > 0)
                {
                    dy2 = 1;
                }
                dx2 = 0;
            }

            // Trace from (0,0) to (3,1): s=3, r=1, error starts at 1, marking (0,0), (1,0), (2,1),
            // (3,1). The loop runs s+1 times, so with no movement the current cell is still
            // marked.
            int error = s >> 1;
            for (int i = 0; i <= s ; i++)
            {
				SetDrawElement(lastX,lastY);
                error += r;
                if (error >= s)
                {
                    error -= s;
                    lastX += dx1;
                    lastY += dy1;
                }
                else
                {
                    lastX += dx2;
                    lastY += dy2;
                }
            }

            lastMapDrawPos = localHandPos;
        }

        //i hope that bitmath works
        if ((drawBitfield.Data & drawCompleteMask ) == drawCompleteMask)
        {
            drawing = false;
            drawingIndicator.SetActive(false);
			
            megaMap.DrawCurrentLandmark();
        }
    }
    private void SetDrawElement(int x,int y)
    {
        // BitVector32's indexer takes a mask, so 1 << index picks the cell's bit;
        // mapDisplayElements must list the cells in the same order, index x + y*4.
        drawBitfield[1<<(x+y*drawDimensions)]= true;
        mapDisplayElements[x+y*drawDimensions].SetActive(true);
		
    }
    public void ResetDrawing()
    {
        drawing = false;
        drawingIndicator.SetActive(false);

        drawBitfield = new BitVector32(0);
        for (int i = 0; i < mapDisplayElements.Length; i++)
        {
            mapDisplayElements[i].SetActive(false);
        }
    }
}
