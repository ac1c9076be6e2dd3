// Stand-in for the VacuumShaders Terrain To Mesh library (VacuumShaders.TerrainToMesh): src/ imports the namespace but calls nothing in it, so it holds no public member.
namespace VacuumShaders.TerrainToMesh
{
	internal static class NamespaceHolder
	{
	}
}
