using UnityEngine;

public interface IVelocityProvider
{
	Vector3 Velocity { get; }
}
