using UnityEngine;

// Allows a position to be edited in the editor, with various snapping options

public class PositionHelper : PropertyAttribute
{
    public PositionHelper ()
    {
    }
}
