using System;

/// <summary>
/// Serializable so these public fields are saved with whatever holds them.
/// </summary>
[Serializable]
public class CompleteBuffDefinition
{
	public BuffDefinition.BuffCategory category;

	public BuffDefinition definition;

	public float time;
}
