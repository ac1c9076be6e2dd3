/// <summary>
/// Declares no members, so all behavior comes from MeshHighlight.
/// </summary>
public class SkinnedMeshHighlight : MeshHighlight
{
}
