/*
 * Spreads the distance checks of registered AnimEventAudio components over frames. Once Init has
 * hooked OnUpdate into Updater, each update walks up to six list entries downward from
 * currentIndex, calling their OnUpdate and removing null entries. When it passes the start of the
 * list, it wraps back to the end.
 */
using System.Collections.Generic;
using ExtensionMethods;

public class AnimEventAudioManager
{
    public static readonly AnimEventAudioManager instance = new AnimEventAudioManager();

    private int currentIndex = 0;

    private List<AnimEventAudio> aeaList = new List<AnimEventAudio>(64);

    private const int num_to_evaluate = 5;

    public AnimEventAudioManager()
    {
       
    }

    public void Init()
    {
        Updater.instance.AddUpdate(OnUpdate);
    }

    public static void Add(AnimEventAudio aea)
    {
        instance.aeaList.Add(aea);
    }

    public static void Remove(AnimEventAudio aea)
    {
        instance.aeaList.RemoveSwap(aea);
    }

    protected void OnUpdate()
    {
        // Example: with 8 entries and currentIndex at -1, the walk restarts at 7, endIndex is 2,
        // and entries 7 down to 2 are visited. The next frame visits 1 and 0. An empty list gives
        // currentIndex -1 and endIndex 0, so nothing runs.
        if (currentIndex < 0 || currentIndex >= aeaList.Count)
        {
            currentIndex = aeaList.Count - 1;
        }

        int endIndex = currentIndex - num_to_evaluate;

        if (endIndex < 0)
        {
            endIndex = 0;
        }

        while (currentIndex >= endIndex)
        {
            var aea = aeaList[currentIndex];

            if (aea == null)
            {
                //remove it, it was destroyed or disabled
                aeaList.RemoveSwapAt(currentIndex);
            }
            else
            {
                aea.OnUpdate();
            }

            currentIndex--;
        }
    }
}
