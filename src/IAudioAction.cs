/// <summary>
/// The action passes itself, so one handler can serve many actions.
/// </summary>
public delegate void CompleteHandler(IAudioAction action);

public interface IAudioAction {
	void Start();
	void Pause();
	void Unpause();
	void Stop();
	void Destroy();
	float GetPlayLength();
	event CompleteHandler OnComplete;
}
