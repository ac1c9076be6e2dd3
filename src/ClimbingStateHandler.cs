/// <summary>
/// Holds the climbing state that is running; cancelling it leaves none.
/// </summary>
public class ClimbingStateHandler {
    public ClimbingState currentState;

    public void CancelCurrentState() {
        currentState = null;
    }
}
