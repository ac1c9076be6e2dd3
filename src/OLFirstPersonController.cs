/*
 * Moves the player on foot with a CharacterController and drives the protagonist animator's speed,
 * turn, facing and backwards parameters. It also plays footstep and landing sounds and applies
 * optional head bob and FOV kick. FixedUpdate reads input through the base class, projects it onto
 * the ground, and applies gravity or a stick-down force. When FPSNavMeshCheck is on, it tests the
 * move against the navmesh through a persistent NavMeshQuery both before and after moving. Camera
 * resets are batched into one SyncCameraTransform, which puts the body under the head and snaps it
 * to the navmesh or ground.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityStandardAssets.Utility;
using ExtensionMethods;
using Unity.Collections;
using UnityEngine.AI;
using UnityEngine.Experimental.AI;

[RequireComponent(typeof (CharacterController))]
[RequireComponent(typeof (AudioSource))]
public class OLFirstPersonController : FPSMovementBase 
{
    /// <summary>
    /// Scales the input speed's share of step-cycle and head-bob progress while running; walking
    /// uses a full 1.
    /// </summary>
    [SerializeField] [Range(0f, 1f)] private float m_RunstepLenghten;
    [SerializeField] private float m_JumpSpeed;
    [SerializeField] private float m_StickToGroundForce;
    [SerializeField] private float m_GravityMultiplier;
    [SerializeField] private bool m_UseFovKick;
    [SerializeField] private FOVKick m_FovKick = new FOVKick();
    [SerializeField] private bool m_UseHeadBob;
    [SerializeField] private CurveControlledBob m_HeadBob = new CurveControlledBob();
    [SerializeField] private LerpControlledBob m_JumpBob = new LerpControlledBob();
    [SerializeField] private float m_StepInterval;
    [SerializeField] private AudioClip[] m_FootstepSounds;    // an array of footstep sounds that will be randomly selected from.
    [SerializeField] private AudioClip m_JumpSound;           // the sound played when character leaves the ground.
    [SerializeField] private AudioClip m_LandSound;           // the sound played when character touches back on ground.
    [SerializeField] float headDeltaY;
    /// <summary>
    /// These run only while this controller is disabled, because OnEnable and OnDisable always
    /// switch them opposite to it.
    /// </summary>
    [SerializeField] MaintainBodyOffsetBase[] bodyOffsets;
    [SerializeField] LayerMask sphereCastMask;
    [SerializeField] AnimEventAudio eventAudio;

    private bool m_Jump;
    private float m_YRotation;
    private CharacterController m_CharacterController;
    private CollisionFlags m_CollisionFlags;
    private bool m_PreviouslyGrounded;
    private Vector3 m_OriginalCameraPosition;
    private float m_StepCycle;
    private float m_NextStep;
    private bool m_Jumping;
    private AudioSource m_AudioSource;
    private bool syncRequested;
    private Animator protagonistAnimator;
    private int speedHash, turnfloatHash, facingHash, backwardsHash;

    NavMeshWorld navMeshWorld;
    NavMeshQuery navMeshQuery;
    /// <summary>
    /// Vector3.zero means no valid position is known. OnTeleport sets it so that the post-move
    /// check does not pull the player back to the pre-teleport spot.
    /// </summary>
    Vector3 lastValidPosition;
    NavMeshLocation lastNavMeshData;
    bool queryCreated = false;
    /// <summary>
    /// While this is still false, a failed post-move check rebuilds the query instead of only
    /// snapping back.
    /// </summary>
    bool hadAnyValidPosition = false;
    /// <summary>
    /// Re-armed with 5 seconds on every valid navmesh sample and cleared whenever a query is built.
    /// FixedUpdate rebuilds the query when the timer reports SetAndFinished.
    /// </summary>
    SimpleTimer validNavPositionTimer;


    // Use this for initialization
    private void Awake()
    {
        m_CharacterController = GetComponent<CharacterController>();
        speedHash = Animator.StringToHash("speed");
        turnfloatHash = Animator.StringToHash("turnfloat");
        facingHash = Animator.StringToHash("facing");
        backwardsHash = Animator.StringToHash("backwards");
        // Subscribed here and removed in OnDestroy, so these handlers follow the object's
        // lifetime, not its enabled state.
        PlayerSpawning.OnTeleport += OnTeleport;
        PlayerSpawning.OnDidRespawn += OnDidRespawn;
    }


    // Use this for initialization
    private void Start()
    {
        protagonistAnimator = PlayerSockets.instance.ProtagonistSkob.GetComponent<Animator>();
        m_Camera = Camera.main;
        m_OriginalCameraPosition = m_Camera.transform.localPosition;
        m_FovKick.Setup(m_Camera);
        m_HeadBob.Setup(m_Camera, m_StepInterval);
        m_StepCycle = 0f;
        // The step cycle starts at 0, so the first threshold is also 0 and the first progress made
        // crosses it.
        m_NextStep = m_StepCycle/2f;
        m_Jumping = false;
        m_AudioSource = GetComponent<AudioSource>();
		m_MouseLook.Init(transform , m_Camera.transform);
        m_GamepadLook.Init(transform, m_Camera.transform);

        allowLockCursor = m_MouseLook.lockCursor;

        VRModeManager.instance.OnAnyCameraReset += OnAnyCameraReset;
    }

    protected void OnDestroy()
    {
        // The query holds persistent native memory, so it is disposed when one was created.
        if(queryCreated)
        {
            navMeshQuery.Dispose();
        }
        PlayerSpawning.OnTeleport -= OnTeleport;
        PlayerSpawning.OnDidRespawn -= OnDidRespawn;
        if(VRModeManager.instance != null)
        {
            VRModeManager.instance.OnAnyCameraReset -= OnAnyCameraReset;
        }
    }

    void OnTeleport(Vector3 arg1, Quaternion arg2)
    {
        needsLookReset = true;
        lastValidPosition = Vector3.zero;
    }

    void OnDidRespawn()
    {
        needsLookReset = true;
    }


    protected void OnEnable()
    {
        m_CharacterController.enabled = true;
        for(int i = 0; i < bodyOffsets.Length; i++)
        {
            bodyOffsets[i].enabled = false;
        }
    }

    protected void OnDisable()
    {
        if(m_CharacterController != null)
            m_CharacterController.enabled = false;
        for (int i = 0; i < bodyOffsets.Length; i++)
        {
            bodyOffsets[i].enabled = true;
        }
        // Zeroing the parameters keeps the body from holding its last walk and turn pose once this
        // stops updating them.
        if(protagonistAnimator.gameObject.activeInHierarchy)
        {
            protagonistAnimator.SetFloat(speedHash, 0);
            protagonistAnimator.SetFloat(turnfloatHash, 0);
            protagonistAnimator.SetFloat(facingHash, 0);
            protagonistAnimator.SetBool(backwardsHash, false);
        }

        BetaVersionLabel.ClearBetaWarning(navMeshCheckWarning);
        BetaVersionLabel.ClearBetaWarning(navMeshNotReadyWarning);
    }

    void OnAnyCameraReset()
    {
        // Several camera resets before the next update collapse into one SyncCameraTransform call,
        // which clears the flag when it runs.
        if(!syncRequested)
        {
            syncRequested = true;
            Updater.instance.AddSingleUpdate(SyncCameraTransform);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        float rotationSpeed = RotateView();

        // On the frame the controller lands, vertical speed is zeroed so accumulated fall speed
        // does not carry over.
        if (!m_PreviouslyGrounded && m_CharacterController.isGrounded)
        {
            PlayLandingSound();
            m_MoveDir.y = 0f;
            m_Jumping = false;
        }
        // Walking off an edge without jumping also zeroes vertical speed, so the fall starts from
        // rest instead of from the stick-down force.
        if (!m_CharacterController.isGrounded && !m_Jumping && m_PreviouslyGrounded)
        {
            m_MoveDir.y = 0f;
        }

        m_PreviouslyGrounded = m_CharacterController.isGrounded;

        UpdateMouseLock();
        for(int i = 0; i < bodyOffsets.Length; i++)
        {
            bodyOffsets[i].OnMove();
        }

        Vector3 moveDir = m_MoveDir.Flatten();
        float mag = moveDir.magnitude;
        if (protagonistAnimator.gameObject.activeInHierarchy)
        {
            protagonistAnimator.SetFloat(speedHash, mag);
            protagonistAnimator.SetFloat(turnfloatHash, rotationSpeed);
            Vector3 fw = transform.forward.Flatten();
            // Signed angle between the flattened forward and move directions, or 0 with no
            // horizontal move. Beyond 90 degrees either way counts as backwards. Negative angles
            // are wrapped, so -30 becomes 330 and facing lies in 0..360.
            float dirAngle = m_MoveDir.x == 0 && m_MoveDir.z == 0 ? 0 : Vector3.SignedAngle(fw, m_MoveDir.Flatten(), Vector3.down);
            protagonistAnimator.SetBool(backwardsHash, Mathf.Abs(dirAngle) > 90);
            if (dirAngle < 0)
                dirAngle += 360;
            protagonistAnimator.SetFloat(facingHash, dirAngle);
        }

        CheckRunToggle();
    }

    private void PlayLandingSound()
    {
        if (m_LandSound)
        {
            m_AudioSource.clip = m_LandSound;
            m_AudioSource.Play();
        }
        // Landing puts the next footstep only 0.5 cycle units ahead, so a step sound soon follows
        // touchdown.
        m_NextStep = m_StepCycle + .5f;
    }


    public void SyncCameraTransform()
    {
        syncRequested = false;
        Transform camParent = VRModeManager.instance.ActiveConfig.root.transform;
        Transform camTrans = VRModeManager.instance.ActiveConfig.head;

        //move the player to the new camera position
        Vector3 oldCamPos = camTrans.position;
        Quaternion oldCamRot = camTrans.rotation;
        Vector3 oldParentPos = camParent.position;
        Quaternion oldParentRot = camParent.rotation;

        // The body moves to the head's world position, raised by headDeltaY. The rig root is then
        // put back at its old world position and shifted by any remaining head drift, so the head
        // stays where it was.
        transform.position = new Vector3(oldCamPos.x, oldCamPos.y + headDeltaY, oldCamPos.z);

        camParent.position = oldParentPos;

        Vector3 headOffset = oldCamPos - camTrans.position;
        camParent.position = oldParentPos + headOffset;

        // While the spawn is immobilized, only this alignment runs and no navmesh or ground snap
        // is applied.
        if(PlayerTeleport.spawnImmobilized)
        {
            return;
        }

        if(PlayerSpawning.SpawnSucceeded)
        {
            if(!navMeshWorld.IsValid() || !queryCreated)
            {
                SetupNavMeshQuery();
            }
        }

        Vector3 position = transform.position;
        bool foundNavMeshPosition = false;

        if(navMeshWorld.IsValid() && queryCreated && !PlayerTeleport.spawnImmobilized)
        {
            // Subtracting a downward half unit samples half a unit above the body, in a 0.1 by 1.5
            // by 0.1 box, so a body slightly off the surface is still matched.
            NavMeshLocation location = navMeshQuery.MapLocation(position - new Vector3(0f, -0.5f, 0f), new Vector3(0.1f, 1.5f, 0.1f), 0, -1);
            if(navMeshQuery.IsValid(location.polygon))
            {
                transform.position = location.position;
                foundNavMeshPosition = true;
            }
        }

        if(!foundNavMeshPosition)
        {
            //attempt ground snap from up in the air
            RaycastHit hit;
            // Fallback: cast 15 units down from half a unit up, on the Ground layer only and
            // ignoring triggers. The body stands on the hit, or stays put if nothing is hit.
            var mask = (1 << LayerMask.NameToLayer("Ground"));
            if(Physics.Raycast(transform.position + new Vector3(0,0.5f,0), Vector3.down, out hit, 15f, mask, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point;
            }
        }
    }

    private void FixedUpdate()
    {
        float speed;
        GetInput(out speed);

        if(!PlayerSpawning.SpawnSucceeded)
        {
            speed = 0f;
        }

        // always move along the camera forward as it is the direction that it being aimed at
        Vector3 desiredMove = transform.forward * m_Input.y + transform.right * m_Input.x;

        // get a normal for the surface that is being touched to move along it
        RaycastHit hitInfo;
        // The sphere starts one radius plus 0.1 above the feet and travels half the controller
        // height, so the normal comes from ground just under the body.
        Physics.SphereCast(transform.position + (Vector3.up * (0.1f+m_CharacterController.radius)), m_CharacterController.radius, 
                           Vector3.down, out hitInfo, m_CharacterController.height/2f, (int)sphereCastMask, QueryTriggerInteraction.Ignore);
        // Normalizing discards the input's magnitude, so speed alone sets the horizontal pace
        // along the ground plane.
        desiredMove = Vector3.ProjectOnPlane(desiredMove, hitInfo.normal).normalized;

        // A WalkableObject under the body overrides the footstep sound type and any other collider
        // clears the override. With no hit, the previous setting is kept.
        if(eventAudio != null && hitInfo.collider != null)
        {
            var walkObj = hitInfo.collider.GetComponent<WalkableObject>();
            if(walkObj == null)
            {
                eventAudio.ClearSurfaceTypeOverride();
            }
            else
            {
                eventAudio.SetSurfaceTypeOverride(walkObj.SoundTypeOverride);
            }
        }

        m_MoveDir.x = desiredMove.x*speed;
        m_MoveDir.z = desiredMove.z*speed;


        if (m_CharacterController.isGrounded)
        {
            m_MoveDir.y = -m_StickToGroundForce;
        }
        else
        {
            m_MoveDir += Physics.gravity*m_GravityMultiplier*Time.fixedDeltaTime;
        }

        // Immobilized or not yet spawned, the whole move is zeroed, including gravity.
        if(PlayerTeleport.immobilized || !PlayerSpawning.SpawnSucceeded)
        {
            m_MoveDir = Vector3.zero;
        }
        Vector3 movement = m_MoveDir * Time.fixedDeltaTime;

        if(!CustomBuildOptions.instance.FPSNavMeshCheck)
        {
            BetaVersionLabel.SetBetaWarning(navMeshCheckWarning);
        }

        if(CustomBuildOptions.instance.FPSNavMeshCheck && !PlayerTeleport.immobilized)
        {
            if(navMeshWorld.IsValid() && queryCreated)
            {
                BetaVersionLabel.ClearBetaWarning(navMeshNotReadyWarning);
                Vector3 pos = m_CharacterController.transform.position;
                // Pre-move check: sample the predicted position in a thin box. If it lies on the
                // mesh, the current position is recorded as the last valid one and the move goes
                // ahead.
                NavMeshLocation location = navMeshQuery.MapLocation(pos + movement, new Vector3(0.02f, 0.5f, 0.02f), 0, -1);
                if(navMeshQuery.IsValid(location.polygon))
                {
                    lastValidPosition = pos;
                    lastNavMeshData = location;
                    hadAnyValidPosition = true;
                    validNavPositionTimer.Set(5f);
                }
                else
                {
                    // Otherwise the vertical part is dropped and a wider 0.25 box is tried. A hit
                    // turns the move into a step straight onto that navmesh point and clears
                    // vertical speed; a miss cancels the move for this step.
                    movement.y = 0;
                    location = navMeshQuery.MapLocation(pos + movement, new Vector3(0.25f, 0.5f, 0.25f), 0, -1);
                    if(navMeshQuery.IsValid(location.polygon))
                    {
                        movement = location.position - pos;
                        m_MoveDir.y = 0;
                    }
                    else
                    {
                        movement = Vector3.zero;
                    }
                }
            }
            else
            {
                BetaVersionLabel.SetBetaWarning(navMeshNotReadyWarning);
            }
        }

        if(float.IsNaN(m_CharacterController.velocity.x))
        {
            m_CharacterController.enabled = false;
            m_CharacterController.enabled = true;
        }

        m_CollisionFlags = m_CharacterController.Move(movement);
        
        if(!CustomBuildOptions.instance.FPSNavMeshCheck)
        {
            BetaVersionLabel.SetBetaWarning(navMeshCheckWarning);
        }

        if(CustomBuildOptions.instance.FPSNavMeshCheck && !PlayerTeleport.immobilized)
        {
            if(navMeshWorld.IsValid() && queryCreated)
            {
                BetaVersionLabel.ClearBetaWarning(navMeshNotReadyWarning);
                NavMeshLocation location = navMeshQuery.MapLocation(m_CharacterController.transform.position, new Vector3(0.02f, 0.5f, 0.02f), 0, -1);
                // Post-move check: off the mesh, the body is put back at the last valid position
                // unless it is unset. If no check has passed yet, the query is disposed and
                // rebuilt.
                if(!navMeshQuery.IsValid(location.polygon))
                {
                    if(lastValidPosition != Vector3.zero)
                    {
                        m_CharacterController.transform.position = lastValidPosition;
                    }
                    if(!hadAnyValidPosition)
                    {
                        navMeshQuery.Dispose();
                        queryCreated = false;
                        SetupNavMeshQuery();
                    }
                }
                else
                {
                    lastValidPosition = m_CharacterController.transform.position;
                    lastNavMeshData = location;
                    hadAnyValidPosition = true;
                    validNavPositionTimer.Set(5f);
                }
            }
            else
            {
                BetaVersionLabel.SetBetaWarning(navMeshNotReadyWarning);
                // With no usable query, one is built only once the spawn has succeeded.
                if(PlayerSpawning.SpawnSucceeded)
                {
                    SetupNavMeshQuery();
                }
            }
        }

        if(validNavPositionTimer.SetAndFinished)
        {
            if(queryCreated)
            {
                navMeshQuery.Dispose();
            }
            queryCreated = false;
            SetupNavMeshQuery();
        }

        ProgressStepCycle(speed);
        UpdateCameraPosition(speed);
        
        m_MouseLook.UpdateCursorLock();
    }

    private void PlayJumpSound()
    {
        if (m_JumpSound)
        {
            m_AudioSource.clip = m_JumpSound;
            m_AudioSource.Play();
        }
    }

    private void ProgressStepCycle(float speed)
    {
        // The cycle advances only while both the body and the input are moving. With velocity 2,
        // speed 4, walking and a 0.02 s fixed step, it grows by (2 + 4) × 0.02 = 0.12.
        if (m_CharacterController.velocity.sqrMagnitude > 0 && (m_Input.x != 0 || m_Input.y != 0))
        {
            m_StepCycle += (m_CharacterController.velocity.magnitude + (speed*(m_IsWalking ? 1f : m_RunstepLenghten)))*
                           Time.fixedDeltaTime;
        }

        if (!(m_StepCycle > m_NextStep))
        {
            return;
        }

        // Each footstep puts the next one m_StepInterval cycle units ahead, so faster movement
        // gives more frequent steps.
        m_NextStep = m_StepCycle + m_StepInterval;

        PlayFootStepAudio();
    }

    private void PlayFootStepAudio()
    {
        if (!m_CharacterController.isGrounded)
        {
            return;
        }
        // pick & play a random footstep sound from the array,
        // excluding sound at index 0
        if(m_FootstepSounds.Length <= 1)
            return;

        // The integer Random.Range excludes its upper bound, so n runs from 1 to Length-1.
        int n = UnityEngine.Random.Range(1, m_FootstepSounds.Length);
        m_AudioSource.clip = m_FootstepSounds[n];
        m_AudioSource.PlayOneShot(m_AudioSource.clip);
        // move picked sound to index 0 so it's not picked next time
        m_FootstepSounds[n] = m_FootstepSounds[0];
        m_FootstepSounds[0] = m_AudioSource.clip;
    }


    private void UpdateCameraPosition(float speed)
    {
        // Head bob is skipped when it is off on the component, in VR, when the HEADBOB option is
        // 0, or with no camera.
        if(!m_UseHeadBob || VRModeManager.instance.isVR || Options.GetOption(Options.AllOptions.HEADBOB) == 0 || m_Camera == null)
            return;
        Vector3 newCameraPosition;
        // While moving on the ground, the bob uses the same speed mix as the step cycle. Otherwise
        // it winds down and the height returns to the original camera height. Both paths subtract
        // the jump bob offset.
        if (m_CharacterController.velocity.magnitude > 0.01f && m_CharacterController.isGrounded)
        {
            m_Camera.transform.localPosition =
                m_HeadBob.DoHeadBob(m_CharacterController.velocity.magnitude +
                                    (speed * (m_IsWalking ? 1f : m_RunstepLenghten)));
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_Camera.transform.localPosition.y - m_JumpBob.Offset();
        }
        else
        {
            m_Camera.transform.localPosition = m_HeadBob.FinishHeadBob();
            newCameraPosition = m_Camera.transform.localPosition;
            newCameraPosition.y = m_OriginalCameraPosition.y - m_JumpBob.Offset();
        }
        m_Camera.transform.localPosition = newCameraPosition;
    }

    protected override void GetInput(out float speed)
    {
        // Read input
        bool wasWalking = m_IsWalking;

        base.GetInput(out speed);

		// Switching between walking and running while moving kicks the FOV up for running or down
		// for walking. StopAllCoroutines cancels any kick still running, along with every other
		// coroutine on this component.
		if (m_IsWalking != wasWalking && m_UseFovKick && m_CharacterController.velocity.sqrMagnitude > 0)
        {
            StopAllCoroutines();
            StartCoroutine(!m_IsWalking ? m_FovKick.FOVKickUp() : m_FovKick.FOVKickDown());
        }
    }

    private void SetupNavMeshQuery()
    {
        // A query is built only after a successful spawn, with no scene load pending and no
        // objects waiting in GameObjectAwakeManager. Otherwise nothing changes, and callers retry
        // on later steps.
        if(PlayerSpawning.SpawnSucceeded && !OLSceneManager.instance.IsTryingToLoadAnything && !GameObjectAwakeManager.instance.HasObjects)
        {
            navMeshWorld = NavMeshWorld.GetDefaultWorld();
            if(navMeshWorld.IsValid())
            {
                validNavPositionTimer.Clear();
                navMeshQuery = new NavMeshQuery(navMeshWorld, Allocator.Persistent, 0);
                queryCreated = true;
            }
        }
    }
}
