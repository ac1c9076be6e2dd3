/*
 * Plays sounds from animation events and picks footstep sounds by the surface under each foot.
 * Sounds are played through MasterAudio at a foot transform or at the emitter. When
 * maxEventAABSRange is positive, the component registers with AnimEventAudioManager, which calls
 * OnUpdate on a few components each frame. OnUpdate turns the Animator's event firing off while
 * the camera is outside a square around the object, and back on inside it. The surface type comes
 * from a LegContactAnimator override or this component's own override, and otherwise from the
 * strongest splat-map channel of the terrain at that point.
 */
using UnityEngine;
using System.Collections.Generic;
using VacuumShaders.TerrainToMesh;
using DarkTonic.MasterAudio;
using UnityEngine.Audio;

public class AnimEventAudio : MonoBehaviour
{
    /// <summary>
    /// Sound group names are indexed by the integer value of the TerrainSoundType chosen for the
    /// foot, as are runFootstepSounds and shuffleFootstepSounds. Each array therefore needs an
    /// entry at every index that a returned sound type can take.
    /// </summary>
    [SerializeField]
    protected string[] footstepSounds;
    [SerializeField]
    protected string[] runFootstepSounds;
    [SerializeField]
    protected string[] shuffleFootstepSounds;
    [SerializeField]
    protected string emitterName;
    [SerializeField]
    protected Transform emitterTransform;
    [SerializeField]
    protected string[] footNames;
    /// <summary>
    /// Indexed by the footIndex passed in from the animation event. When this array is empty, the
    /// component's own transform is used for both the sound position and the surface lookup.
    /// </summary>
    [SerializeField]
    protected Transform[] footTransforms;
    [SerializeField]
    protected LegContactAnimator legContactAnimator;
    [SerializeField]
    protected SoundCollection soundCollection;
    /// <summary>
    /// Half-width, in world units on x and z, of the square inside which the Animator fires events.
    /// Zero or less turns off the distance check and the manager registration, and leaves anim
    /// unset.
    /// </summary>
    [SerializeField]
    protected float maxEventAABSRange;

    private Animator anim;
    /// <summary>
    /// Mirrors the last value written to anim.fireEvents, so OnUpdate only writes to the Animator
    /// when the inside/outside result changes.
    /// </summary>
    bool firing;

    /// <summary>
    /// Shared by every instance; the IfBell methods play nothing while it is false.
    /// </summary>
    public static bool BellsOn = false;

    /// <summary>
    /// Surface type used only when no LegContactAnimator is assigned; ClearSurfaceTypeOverride puts
    /// it back to NONE.
    /// </summary>
    private TerrainLoadTracker.TerrainSoundType overrideSoundType = TerrainLoadTracker.TerrainSoundType.NONE;

    /// <summary>
    /// Property IDs are looked up once per instance and reused by TransistorToyAudio.
    /// </summary>
    private int audioIndexID = Shader.PropertyToID("_AudioIndex");
    private int audioSpeedID = Shader.PropertyToID("_AudioSpeed");
    private int audioStartID = Shader.PropertyToID("_AudioStart");

    protected void Awake()
    {
        if (legContactAnimator)
        {
            // Turned on because GetSoundTypeInternal asks the leg animator for a per-foot sound
            // override before anything else.
            legContactAnimator.TrackSoundTypes = true;
        }

        // The Animator is only fetched when distance culling is on, which is also the only case in
        // which OnEnable registers this component with the manager.
        if (maxEventAABSRange > 0.0f)
        {
            anim = GetComponent<Animator>();
            firing = true;
        }
    }

    protected void OnEnable()
    {
        if (maxEventAABSRange > 0.0f)
        {
            AnimEventAudioManager.Add(this);
            // Runs the check right away, so fireEvents matches the camera distance before the
            // manager's rotating update reaches this entry.
            OnUpdate();
        }
    }

    protected void OnDisable()
    {
        if (maxEventAABSRange > 0.0f)
        {
            AnimEventAudioManager.Remove(this);
        }
    }

    /// <summary>
    /// Uses a horizontal box test on x and z, so height above or below the camera is ignored.
    /// </summary>
    public void OnUpdate()
    {
        if (VRModeManager.instance == null || VRModeManager.instance.ActiveConfig == null)
        {
            return;
        }

        Vector3 camPos = VRModeManager.instance.ActiveConfig.camera.transform.position;
        Vector3 npcPos = transform.position;

        float dx = camPos.x - npcPos.x;
        float dz = camPos.z - npcPos.z;

        // Example: with a range of 20, a camera offset of dx 15 and dz -25 fails on dz < -20, so
        // events stop. An offset of dx 15 and dz 19 is inside, so events resume.
        if (dx > maxEventAABSRange || dz > maxEventAABSRange || dx < -maxEventAABSRange || dz < -maxEventAABSRange)
        {
            if (firing)
            {
                firing = false;
                // With fireEvents off, the Animator raises no animation events, so none of this
                // component's event methods run.
                anim.fireEvents = false;
            }
        }
        else
        {
            if (!firing)
            {
                firing = true;
                anim.fireEvents = true;
            }
        }
    }

    /// <summary>
    /// This parameter is soundGroupName
    /// </summary>
    public void PlaySound(string soundGroupName)
    {
        MasterAudio.PlaySound3DAtTransformAndForget(soundGroupName, emitterTransform);
    }

    public void PlaySoundFollow(string soundGroupName)
    {
        MasterAudio.PlaySound3DFollowTransformAndForget(soundGroupName, emitterTransform);
    }

    /// <summary>
    /// This parameter is soundGroupName
    /// </summary>
    public void PlaySoundIfBell(string soundGroupName)
    {
        if (BellsOn)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(soundGroupName, emitterTransform);
        }
    }

    public void PlayFootstep(int footIndex)
    {
        var soundEnum = GetSoundTypeInternal(footIndex);
        // The enum is cast to an int and used as an index, so a sound type with value 2 plays
        // footstepSounds[2].
        var soundToPlay = footstepSounds[(int)soundEnum];

        // When footTransforms is non-empty, footIndex must be a valid index into it, both here and
        // in GetSoundTypeInternal.
        MasterAudio.PlaySound3DAtTransformAndForget(soundToPlay, footTransforms.Length > 0 ? footTransforms[footIndex] : transform);
    }

    public void PlayRunFootstep(int footIndex)
    {
        var soundEnum = GetSoundTypeInternal(footIndex);
        var soundToPlay = runFootstepSounds[(int)soundEnum];

        MasterAudio.PlaySound3DAtTransformAndForget(soundToPlay, footTransforms.Length > 0 ? footTransforms[footIndex] : transform);
    }

    public void PlayShuffle(int footIndex)
    {
        var soundEnum = GetSoundTypeInternal(footIndex);
        var soundToPlay = shuffleFootstepSounds[(int)soundEnum];

        MasterAudio.PlaySound3DAtTransformAndForget(soundToPlay, footTransforms.Length > 0 ? footTransforms[footIndex] : transform);
    }

    public void SetSurfaceTypeOverride(TerrainLoadTracker.TerrainSoundType tst)
    {
        overrideSoundType = tst;
    }

    public void ClearSurfaceTypeOverride()
    {
        overrideSoundType = TerrainLoadTracker.TerrainSoundType.NONE;
    }

    /// <summary>
    /// Looks up a group name by index in the SoundCollection and plays it at the emitter; the
    /// Follow variant below makes the sound track the emitter instead.
    /// </summary>
    public void PlaySoundFromCollection(int soundIndex)
    {
        if (!soundCollection)
        {
            WriteConsole.LogError("Missing sound collection", this);
        }

        var soundGroupName = soundCollection.GetString(soundIndex);

        PlaySound(soundGroupName);
    }

    public void PlaySoundFromCollectionFollow(int soundIndex)
    {
        if (!soundCollection)
        {
            WriteConsole.LogError("Missing sound collection", this);
        }

        var soundGroupName = soundCollection.GetString(soundIndex);

        PlaySoundFollow(soundGroupName);
    }

    public void PlaySoundFromCollectionIfBell(int soundIndex)
    {
        if (!soundCollection)
        {
            WriteConsole.LogError("Missing sound collection", this);
        }

        // BellsOn is tested before the lookup, so the collection is not read while bells are off;
        // PlaySoundIfBell tests it again.
        if (BellsOn)
        {
            var soundGroupName = soundCollection.GetString(soundIndex);

            PlaySoundIfBell(soundGroupName);
        }
    }

    /// <summary>
    /// Picks the texture channel with the highest splat weight at the terrain point. Channels are
    /// numbered across textures, four per texture. With two textures, the third channel of the
    /// second texture is index 6, so soundTypesForTextures[6] is returned.
    /// </summary>
    public static TerrainLoadTracker.TerrainSoundType GetSoundType(Vector3 pos)
    {        
        TerrainLoadTracker terrain;

        Vector2 terrainpoint = GetTerrainPoint(out terrain, pos);

        if (terrain != null)
        {
            // The terrain point is used as pixel coordinates in the splat textures, so it is
            // floored to whole pixels.
            var xIndex = Mathf.FloorToInt(terrainpoint.x);
            var yIndex = Mathf.FloorToInt(terrainpoint.y);

            int textureIndex = 0;
            int channelIndex;
            float maxValue = 0.0f;
            int maxValueIndex = -1;

            for (var n = 0; n < terrain.textures.Length; n++)
            {
                Color values = terrain.textures[n].GetPixel(xIndex, yIndex);

                for (channelIndex = 0; channelIndex < 4; channelIndex++)
                {
                    float channelValue = values[channelIndex];

                    // The strict comparison keeps the earliest channel on ties. A point where
                    // every channel is zero leaves maxValueIndex at -1, which gives DEFAULT.
                    if (channelValue > maxValue)
                    {
                        maxValue = channelValue;
                        maxValueIndex = textureIndex;
                    }

                    textureIndex++;
                }
            }

            // An index past the end of soundTypesForTextures also falls back to DEFAULT, so that
            // array may hold fewer entries than there are channels.
            if (maxValueIndex >= 0 && maxValueIndex < terrain.soundTypesForTextures.Length)
            {
                return terrain.soundTypesForTextures[maxValueIndex];
            }
            else
            {
                return TerrainLoadTracker.TerrainSoundType.DEFAULT;
            }
        }

        return TerrainLoadTracker.TerrainSoundType.DEFAULT;
    }

    /// <summary>
    /// Resolves a foot's surface type. A non-NONE override from the LegContactAnimator wins. When
    /// the leg animator reports NONE, the terrain is sampled and overrideSoundType is not
    /// consulted. Without a LegContactAnimator, overrideSoundType is used whenever its value is not
    /// negative. Otherwise the terrain is sampled at the foot, or at this object.
    /// </summary>
    TerrainLoadTracker.TerrainSoundType GetSoundTypeInternal(int index)
    {
        if (legContactAnimator)
        {
            var tst = legContactAnimator.GetSoundOverride(index);

            if (tst != TerrainLoadTracker.TerrainSoundType.NONE)
            {
                return tst;
            }
        }
        else if (overrideSoundType >= 0)
        {
            return overrideSoundType;
        }

        return GetSoundType(footTransforms.Length > 0 ? footTransforms[index].position
            : transform.position);
    }   

    /// <summary>
    /// Clears terrain before the lookup; AlwaysOnTerrain.FindTerrainForPoint sets it and returns
    /// the point on that terrain.
    /// </summary>
    private static Vector2 GetTerrainPoint(out TerrainLoadTracker terrain, Vector3 pos)
    {
        terrain = null;

        var terrainPoint = AlwaysOnTerrain.instance.FindTerrainForPoint(out terrain, pos);

        return terrainPoint;
    }

    /// <summary>
    /// Indexes 0 to 2 each set their own _AudioSpeed, then record the index and a start time as
    /// global shader floats. Any other index returns without changing anything.
    /// </summary>
    public void TransistorToyAudio(int index)
    {
        switch (index)
        {
            case 0:
                {
                    Shader.SetGlobalFloat(audioSpeedID, 1.1428572f);
                    break;
                }
            case 1:
                {
                    Shader.SetGlobalFloat(audioSpeedID, 1.4084507f);
                    break;
                }
            case 2:
                {
                    Shader.SetGlobalFloat(audioSpeedID, 1.0615711f);
                    break;
                }
            default:
                {
                    return;
                }
        }

        Shader.SetGlobalFloat(audioIndexID, index);
        // Shaders get the level-load clock value at which this index was chosen.
        Shader.SetGlobalFloat(audioStartID, Time.timeSinceLevelLoad);
    }

    public void DamagePlayer(float amount)
    {
        PlayerDamageable.instance.ReduceHealth(amount, false);
    }
}
