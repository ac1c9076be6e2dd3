/// <summary>
/// On entry, runs the base entry and then at once cancels the climbing state handler's current
/// state.
/// </summary>
public class ClimbingJumpDash : ClimbingState {
    public ClimbingJumpDash() {
    }
    public override void Enter() {
        base.Enter();
        climbingStateHandler.CancelCurrentState();
    }
}
