/*
 * Scrolls credits by moving elementParent along direction at speed. Each ScrollInfo's text spawns
 * once the distance scrolled since the previous entry reaches its offset, and elements are pooled
 * per prefab index. While enabled it blocks the default panel. After allowMenuTime it shows an end
 * hint; any right-hand button then either starts the end cutscene picked by an Ink global or quits
 * to the main menu. The cutscene path sets a spawn point, kills the player, locks arrow switching
 * and quits when its timer ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditsScroller : MonoBehaviour
{
    [SerializeField]
    protected CreditsScrollElement[] scrollPrefabs;
    [SerializeField]
    protected Transform elementParent;
    [SerializeField]
    protected Transform appearPos;
    [SerializeField]
    protected float disappearOffset;
    [SerializeField]
    protected float speed;
    [SerializeField]
    protected Vector3 direction;
    [SerializeField]
    protected float fadeInDist;
    [SerializeField]
    protected float fadeOutDist;
    [SerializeField]
    protected float allowMenuTime;
    [SerializeField]
    protected GameObject endCreditsHint;
    [SerializeField]
    protected GameObject[] endCutscenes;
    [SerializeField]
    protected GameObject endCutscenesShared;
    [SerializeField]
    protected PlayerSpawnPoint endCutsceneSpawnPoint;
    [SerializeField]
    protected string endCutsceneSelectVar;
    [SerializeField]
    protected float endCutsceneDuration;

    /// <summary>
    /// One free list per prefab index: ReturnElement pushes onto it and GetElement pops from its
    /// end.
    /// </summary>
    List<CreditsScrollElement>[] scrollElementsFree;
    int nextScrollInfoIndex;
    /// <summary>
    /// The running total of spawned entries' offsets, so each ScrollInfo.offset is relative to the
    /// entry before it.
    /// </summary>
    float lastOffset;
    float currentOffset;
    Vector3 startRootPos;

    SimpleTimer allowMenuTimer;
    SimpleTimer endCutsceneTimer;

    [System.Serializable]
    public class ScrollInfo
    {
        public int scrollPrefab;
        public string text;
        public float offset;
    }
    [SerializeField]
    protected ScrollInfo[] scrollInfos;

    public float FadeInDist { get { return fadeInDist; } }
    public float FadeOutDist { get { return fadeOutDist; } }
    public Vector3 AppearPos { get { return appearPos.position; } }
    public float DisappearOffset { get { return disappearOffset; } }

    protected void Awake()
    {
        scrollElementsFree = new List<CreditsScrollElement>[scrollPrefabs.Length];
        for(int i = 0; i < scrollElementsFree.Length; ++i)
        {
            scrollElementsFree[i] = new List<CreditsScrollElement>();
        }

        // Normalized so speed is in units per second whatever the inspector vector's length.
        direction.Normalize();

        // Each frame the parent is placed at this base plus currentOffset, rather than moved by
        // small steps.
        startRootPos = elementParent.position;
    }

    protected void OnDestroy() 
    {
        // Also removed here in case the object is destroyed while still blocking.
        PanelUIRoot.RemoveDefaultPanelBlocker(this);
    }

    protected void OnEnable()
    {
        allowMenuTimer.Set(allowMenuTime);
        PanelUIRoot.AddDefaultPanelBlocker(this);
    }

    protected void Update()
    {
        currentOffset += speed * Time.deltaTime;
        elementParent.transform.position = startRootPos + currentOffset * direction;

        // This fires once, because the timer is cleared right after; the flow then moves to the
        // input branch.
        if(allowMenuTimer.SetAndFinished)
        {
            // Enable menu
            allowMenuTimer.Clear();
            endCreditsHint.SetActive(true);
        }
        else if(!allowMenuTimer.IsSet && !endCutsceneTimer.IsSet)
        {
            if(PlayerToolHand.rightHand.handHandler.AnyButton)
            {
                // Check which end cutscene to start.
                int index = -1;
                // If the variable is missing, the index is out of range, the cutscene is null or
                // there is no spawn point, the credits quit directly.
                if(InkConversation.TryGetInkGlobal(endCutsceneSelectVar, out index) && index >= 0 && index < endCutscenes.Length && endCutscenes[index] != null && endCutsceneSpawnPoint != null)
                {
                    // Start a cutscene
                    endCutscenes[index].SetActive(true);
                    if(endCutscenesShared != null)
                    {
                        endCutscenesShared.SetActive(true);
                    }
                    endCutsceneTimer.Set(endCutsceneDuration);

                    endCutsceneSpawnPoint.SetMainSpawnPoint();
                    PlayerDamageable.instance.KillPlayer(0.25f, true);

                    PlayerInventory.instance.Lock(PlayerInventory.PlayerUnlocks.ARRROW_SWITCHING);
                }
                else
                {
                    // The blocker is removed and the component disabled before Quit, so Update
                    // cannot start the quit again.
                    PanelUIRoot.RemoveDefaultPanelBlocker(this);
                    enabled = false;
                    QuitToMainMenu.instance.Quit();
                }
            }
        }
        else if(endCutsceneTimer.SetAndFinished)
        {
            PanelUIRoot.RemoveDefaultPanelBlocker(this);
            enabled = false;
            QuitToMainMenu.instance.Quit();
        }

        // A loop, so several entries can spawn in one frame when offsets are small or a frame is
        // long.
        while (nextScrollInfoIndex < scrollInfos.Length && currentOffset - lastOffset >= scrollInfos[nextScrollInfoIndex].offset)
        {
            CreditsScrollElement elem = GetElement(scrollInfos[nextScrollInfoIndex].scrollPrefab);
            // Placed past the appear point by the overshoot to keep spacing exact. For example,
            // lastOffset 10, entry offset 3 and currentOffset 13.4 put it 0.4 along direction.
            elem.transform.position = appearPos.position + direction * (currentOffset - (lastOffset + scrollInfos[nextScrollInfoIndex].offset));
            elem.SetText(scrollInfos[nextScrollInfoIndex].text);
            elem.gameObject.SetActive(true);

            lastOffset += scrollInfos[nextScrollInfoIndex].offset;
            ++nextScrollInfoIndex;
        }
    }

    CreditsScrollElement GetElement(int prefabIndex)
    {
        List<CreditsScrollElement> search = scrollElementsFree[prefabIndex];
        if(search.Count > 0)
        {
            CreditsScrollElement ret = search[search.Count - 1];
            search.RemoveAt(search.Count - 1);
            return ret;
        }

        // When the pool is empty, a new instance is made under elementParent so it scrolls with
        // it, and tagged with its prefab index for its later return.
        CreditsScrollElement inst = Instantiate(scrollPrefabs[prefabIndex].gameObject, elementParent).GetComponent<CreditsScrollElement>();
        inst.transform.localRotation = Quaternion.identity;
        inst.SetScroller(this, prefabIndex);

        return inst;
    }

    public void ReturnElement(CreditsScrollElement elem, int prefabIndex)
    {
        scrollElementsFree[prefabIndex].Add(elem);
    }
}
