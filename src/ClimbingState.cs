/// <summary>
/// One state of a climbing move, entered through the handler that holds it.
/// </summary>
public class ClimbingState {
    public ClimbingStateHandler climbingStateHandler;

    public virtual void Enter() {
    }
}
