namespace GlobalReference
{
  public interface IGlobalReference
  {
    System.Guid guid { get; }

    UnityEngine.Object Object { get; }
  }
}
