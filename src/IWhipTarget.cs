using UnityEngine;

public interface IWhipTarget
{
	GameObject go { get; }

	Vector3 position { get; }

	float weight { get; }

	PlayerToolWhip.WhipPullDirection AutoWhipDirection { get; }

	void DoImpact(PlayerToolWhip whip);

	void DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction);

	void EnableWhipHint(bool show);

	void Release();
}
