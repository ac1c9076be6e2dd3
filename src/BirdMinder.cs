/*
 * Draws an off-screen marker for the flying pet on this camera. On each OnPreRender it picks a
 * tint from the pet's state, fades the glow in while the pet is off view and out while it is on
 * view or landed, then turns the glow toward the pet. In non-VR mode the glow slides along the
 * screen border, with rounded corners. In VR mode it sits on a cone around the view axis. The
 * static birdVoice level brightens the tint and is decayed here, and BirdOccludedGlow reads the
 * same value; wasHidden makes the first visible frame snap to the pet's angle instead of sweeping.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BirdMinder : MonoBehaviour
{
    [SerializeField]
    private Renderer glow;
    [Space]
    [SerializeField]
    private bool VRMode;
    [Header("Debug")]
    [SerializeField]
    private Transform debugThingy;

    [SerializeField] private float glowFadeInRate = 0.5f;
    [SerializeField] private float glowFadeOutRate = 2.0f;
    [SerializeField] private float angleChangeMaxRate = 180f;

    [SerializeField] private Color defaultColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    [SerializeField] private Color carryingColor = new Color(0.6752f, 1.0f, 0.664f, 0.5f);
    [SerializeField] private Color hurtColor = new Color(1.0f, 0.52f, 0.1f, 1.0f);

    [SerializeField] private float voiceFlashBrightness = 0.5f;
    [SerializeField] private float voiceFlashDuration = 0.5f;

    /// <summary>
    /// Flash level shared with BirdOccludedGlow. OnPreRender lowers it toward 0 by
    /// unscaledDeltaTime / voiceFlashDuration, so a value of 1 fades out in voiceFlashDuration
    /// seconds (0.5 s by default).
    /// </summary>
    public static float birdVoice = -1.0f;

    private MaterialPropertyBlock _matblock;
    private int _ColorID = Shader.PropertyToID("_TintColor");

    [Header("NonVR")]
    [SerializeField] private float glowViewOffset = 1f;
    [SerializeField] private float glowScreenInset = -0.3f;
    [SerializeField] private float glowRoundedEdgeRadius = 0.5f;

    [Header("VR")]
    [SerializeField] private float vrGlowViewOffset = 0.5f;
    [SerializeField] private float vrGlowFadeAngle = 30f;
    [SerializeField] private float vrGlowAngle = 45f;


    /// <summary>
    /// Held in radians between frames. Inside OnPreRender it briefly holds degrees, from the snap
    /// or the SmoothDampAngle step, until it is converted back right after the rotation is built.
    /// </summary>
    private float currentAngle;
    private float currentAngleVelocity;
    private float currentAlpha;
    private Vector3 defaultScale;
    /// <summary>
    /// Equals tan 30°, the half-angle tangent of a 60° field of view, so the glow keeps its
    /// authored scale at 60° and grows with wider views.
    /// </summary>
    private const float defaultProjectionScale = 0.57735026f;
    private bool wasHidden = true;

    static private bool unlocked
    {
        get
        {
            return PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE);
        }
    }

    void Awake() {
        _matblock = new MaterialPropertyBlock();
        if (glow != null) {
            defaultScale = glow.transform.localScale;
        }
    }

    private void OnPreRender() {
        // These conditions hide the glow at once, without the fade-out, and do not set wasHidden.
        if (FlyingPetBrain.pet == null || (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
            || !unlocked) {
            glow.gameObject.SetActive(false);
            return;
        }
        var worldPos = FlyingPetBrain.pet.transform.position;
        var petCol = FlyingPetBrain.pet.GetComponent<Collider>();
        if (petCol) {
            worldPos = petCol.bounds.center;
        }

        var cam = Camera.current;
        // viewPos is in this camera's local space (x right, y up, z forward) and drives both the
        // in-view test and the pointing angle; screenViewPos is in 0–1 viewport units.
        var viewPos = transform.InverseTransformPoint(worldPos);
        Vector3 screenViewPos = cam.WorldToViewportPoint(worldPos);
        var _glowColor = FlyingPetBrain.pet.damageable.Exhausted ? hurtColor : (FlyingPetBrain.pet.HeldObject != null ? carryingColor : defaultColor);
        // The tint is scaled by 1 + SmoothStep(birdVoice²) × voiceFlashBrightness, alpha included;
        // birdVoice 0.8 and brightness 0.5 give 1 + 0.704 × 0.5 ≈ 1.35.
        _glowColor = _glowColor * (1f + Mathf.SmoothStep(0, 1,BirdMinder.birdVoice * BirdMinder.birdVoice) * voiceFlashBrightness);
        BirdMinder.birdVoice = Mathf.Clamp01(BirdMinder.birdVoice - Time.unscaledDeltaTime / voiceFlashDuration);

        var vec = new Vector2(screenViewPos.x, screenViewPos.y);
        //transform vec from [0..1] to [-1..1]
        vec = vec * 2.0f - new Vector2(1.0f, 1.0f);
        var screenPosNormal = viewPos.normalized;
        var hideGlow = FlyingPetBrain.pet.LandedOnHand;
        var tempAlpha = 1.0f;
        if (VRMode) {
            // With the default 30° the glow hides when z exceeds cos 30° ≈ 0.866. tempAlpha is 0
            // inside that cone and rises outside it: z = 0.8 gives 0.15 + 0.066 / 0.15 ≈ 0.59, and
            // z below about 0.74 gives 1.
            var minDot = Mathf.Cos(vrGlowFadeAngle * Mathf.Deg2Rad);
            hideGlow = hideGlow || screenPosNormal.z > minDot;
            tempAlpha = Mathf.Clamp01(0.15f - (screenPosNormal.z - minDot) / 0.15f);
        }
        else {
            if (screenPosNormal.z > 0.1f) {
                float xHideFactor = 1.0f - Mathf.Abs(vec.x);
                float yHideFactor = 1.0f - Mathf.Abs(vec.y);
                hideGlow = hideGlow || (xHideFactor > 0.0f && yHideFactor > 0.0f);
                xHideFactor *= 4f * cam.aspect;
                yHideFactor *= 4f; 
                // Both factors are positive only when the pet's viewport point is inside [-1, 1]
                // on both axes. Example: aspect 1.78 with vec (0.9, 0) gives factors 0.71 and 4,
                // so tempAlpha is 0.29; off screen a factor is negative and tempAlpha is 1.
                tempAlpha = 1.0f - Mathf.Clamp01(Mathf.Min(xHideFactor, yHideFactor));
            }
        }
        // Fades use unscaled time, so they run while the game is paused; at the default rates
        // fade-out takes 0.5 s and fade-in 2 s. Reaching 0 disables the glow and arms the angle
        // snap.
        if (hideGlow) {
            currentAlpha = Mathf.MoveTowards(currentAlpha, 0f, glowFadeOutRate * Time.unscaledDeltaTime);
            if (currentAlpha <= 0f) {
                wasHidden = true;
                glow.gameObject.SetActive(false);
                return;
            } 
        }
        else {
            currentAlpha = Mathf.MoveTowards(currentAlpha, 1f, glowFadeInRate * Time.unscaledDeltaTime);
        }

        _glowColor.a *= Mathf.Min(currentAlpha, tempAlpha);
        glow.gameObject.SetActive(_glowColor.a > 0.0f);
        _matblock.SetColor(_ColorID, _glowColor);
        glow.SetPropertyBlock(_matblock);

        // vec = (hor, ver)
        // x becomes cos, y becomes sin, but in order to do VR as well I need to use
        // viewport coordinates, which range from -1 to 1 in each dimension
        // this means I need to flip the Y axis, and later correct for aspect ratio
        vec.x *= cam.aspect;
        // Angle measured from camera-up toward the right: a pet straight to the right gives
        // atan2(1, 0) = 90°.
        float angleVal = Mathf.Atan2(viewPos.x, viewPos.y);
        if(wasHidden) {
            currentAngleVelocity = 0.0f;
            currentAngle = angleVal * Mathf.Rad2Deg;
            wasHidden = false;
        } else {
            var deltaTime = Time.unscaledDeltaTime;
            if(deltaTime > 0.0f) {
                currentAngle = Mathf.SmoothDampAngle(currentAngle*Mathf.Rad2Deg, angleVal*Mathf.Rad2Deg, ref currentAngleVelocity, 1.0f/30.0f, angleChangeMaxRate, deltaTime);
            }
        }
        var quaternion = Quaternion.Euler(0f, 0f, -currentAngle);
        currentAngle *= Mathf.Deg2Rad;
        var cos = Mathf.Cos(currentAngle);
        float sin = Mathf.Sin(currentAngle);
        var dir = new Vector2(sin, cos);
        if(VRMode) {
            var vCos = Mathf.Cos(vrGlowAngle * Mathf.Deg2Rad);
            var vSin = Mathf.Sin(vrGlowAngle * Mathf.Deg2Rad);
            // Places the glow on a cone of half-angle vrGlowAngle at distance vrGlowViewOffset.
            // With 0.5 and 45°, that is 0.354 out along dir and 0.354 forward, tilted back by the
            // same angle.
            var newPos = dir*(vrGlowViewOffset*vSin);
            glow.transform.localPosition = new Vector3(newPos.x, newPos.y, vrGlowViewOffset * vCos);
            glow.transform.localRotation = quaternion * Quaternion.Euler(-vrGlowAngle, 0.0f, 0.0f);
        }
        else {
            //need to scale with camera FOV here
            var tan = Mathf.Tan(Mathf.Deg2Rad * cam.fieldOfView * 0.5f) / defaultProjectionScale;
            // At a 90° FOV the factor is tan 45° / tan 30° ≈ 1.73.
            glow.transform.localScale = defaultScale*tan;

            // just a clean way to do the square rounding - there's probably a closed form way to figure out the scale but
            // I'm not going to think about it for that long.
            vec = dir;
            vec.y *= cam.aspect;
            // Scaling y by aspect and dividing by the larger component puts the point on the
            // viewport border in the pet's screen direction.
            vec = vec/Mathf.Max(Mathf.Abs(vec.x), Mathf.Abs(vec.y));
            float cornerRadius = glowRoundedEdgeRadius; // Radius of our rounded corners (this is constant, and how far in from the corners we stop)
            if (Mathf.Abs(vec.x) > 1f - cornerRadius / cam.aspect && Mathf.Abs(vec.y) > 1f - cornerRadius) {
                // Calculate our projected vector MA.
                Vector2 angleVector = new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
                Vector2 centerToCorner = new Vector2(1f * cam.aspect - cornerRadius, 1f - cornerRadius);
                var p = Vector2.Dot(angleVector, centerToCorner);
                // Solves |t × angleVector − centerToCorner| = cornerRadius for the far root t = p
                // + s, in units where x spans ±aspect. With aspect 1, radius 0.5 and a 45°
                // direction, p = 0.707 and s = 0.5, giving (0.854, 0.854) instead of the square
                // corner (1, 1).
                var s = cornerRadius * cornerRadius - Vector2.Dot(centerToCorner, centerToCorner) + p * p;
                s = Mathf.Sqrt(s);
                Vector2 pos = dir*(p+s);
                vec = pos;
                vec.x /= cam.aspect;
            }
            // A negative inset moves the point outward; the default −0.3 pushes it 0.3 past the
            // border along dir, with x divided by aspect.
            vec -= dir * new Vector2(glowScreenInset / cam.aspect, glowScreenInset); // a little extra margin
            vec = vec * 0.5f + new Vector2(0.5f, 0.5f); // Transform into 0-1 range
            var screenPos = cam.ViewportToWorldPoint(new Vector3(vec.x, vec.y, glowViewOffset));
            glow.transform.position = screenPos;
            glow.transform.localRotation = quaternion;
        }
    }
}
