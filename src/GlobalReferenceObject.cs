/*
 * Holds a System.Guid in a form Unity can serialize. Only the byte array is stored:
 * OnBeforeSerialize writes the Guid's bytes, or null for Guid.Empty, while OnAfterDeserialize and
 * SetGuid rebuild the Guid and treat null or zero-length arrays as Guid.Empty.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using GlobalReference;


public class UGWAttribute : PropertyAttribute
{
  public bool AutoGenerate;
  public UGWAttribute(bool autoGenerate = true) { AutoGenerate = autoGenerate; }
}
[Serializable]
public class UnityGuidWrapper : ISerializationCallbackReceiver
{
  [SerializeField]
  public byte[] _GUIDBytes;

  private Guid _guid;
  public Guid GUID
  {
    get { return _guid; }
  }

  public string base64cache { get; set; }

  /// <summary>
  /// A non-empty array must be 16 bytes or the Guid constructor throws; base64cache is cleared so
  /// it cannot go stale.
  /// </summary>
  public void SetGuid(byte[] bytes) {
    _GUIDBytes = bytes;
    if (_GUIDBytes != null && _GUIDBytes.Length > 0) {
      _guid = new Guid(_GUIDBytes);
    } else {
      _guid = Guid.Empty;
    }
    this.base64cache = null;
  }

  public void OnBeforeSerialize() {
    if (_guid != Guid.Empty) {
      _GUIDBytes = _guid.ToByteArray();
    } else {
      _GUIDBytes = null;
    }
  }

  public void OnAfterDeserialize() {
    if (_GUIDBytes != null && _GUIDBytes.Length > 0) {
      _guid = new Guid(_GUIDBytes);
    } else {
      _guid = Guid.Empty;
    }
  }
}
