using UnityEngine;

public interface IPetTarget
{
	FlyingPetBrain.Priorities Priority { get; }

	Transform transform { get; }

	float noticeRange { get; }

	float ignoreRange { get; }

	bool AllowImmediateFixedTurn { get; }

	bool AllowTurn { get; }
}
