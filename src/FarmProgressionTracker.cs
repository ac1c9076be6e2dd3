/*
 * Keeps two saved progress flags for the farm, cleared rocks and repaired water, under this
 * object's GUID. Start loads both flags and applies them, and each flag is saved as it changes.
 * The rocks object shows until the rocks are cleared, and the plots object shows only once both
 * flags are true.
 */
using UnityEngine;

public class FarmProgressionTracker : MonoBehaviour, GameSave.IGameSaveMainObjectAuto, IExec
{
    [SerializeField]
    [UGW(true)]
    private UnityGuidWrapper guid;

    [SerializeField]
    protected GameObject rocksObj;

    [SerializeField]
    protected GameObject plotsObj;

    [SaveElement]
    protected bool rocksCleared;

    [SaveElement]
    protected bool waterRepaired;

    public byte[] guidBytes => guid._GUIDBytes;
    public string guidBase64 { get => guid.base64cache; set => guid.base64cache = value; }

    protected void Start()
    {
        GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
        UpdateState();
    }

    public void ClearRocks()
    {
        rocksCleared = true;
        UpdateState();
        // GameSave.SaveField returns the updated cache string, which is stored back for later
        // saves and loads.
        guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "rocksCleared", rocksCleared);

        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("farm_clearingbomb", this.transform);
    }

    public void RepairWater()
    {
        waterRepaired = true;
        UpdateState();
        guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "waterRepaired", waterRepaired);
    }

    private void UpdateState()
    {
        rocksObj.SetActive(!rocksCleared);
        plotsObj.SetActive(rocksCleared && waterRepaired);
    }

    void IExec.Execute()
    {
        ClearRocks();
        RepairWater();
    }
}
