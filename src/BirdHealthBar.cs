/*
 * Shows the pet's remaining health on a renderer. Each LateUpdate the shader's _Frac is set to 1
 * minus the pet's damageTaken, and _Alpha flashes up when damage changes, then fades after a
 * delay. Visibility depends on the conversation camera, the health display option and an unlock
 * flag that PlayerInventory's change event keeps current. The bar also shakes for shakeDuration
 * after the last hit.
 */
using UnityEngine;
using System;


public class BirdHealthBar : MonoBehaviour
{
	[SerializeField]
	protected Renderer rend;

	[SerializeField]
	protected float shakeDuration = 1.0f;
	[SerializeField]
	protected float shakeScale = 0.1f;

	[SerializeField]
	protected float fadedOutAlpha = 0.35f;
	[SerializeField]
	protected float healingAlpha = 0.8f;

	[SerializeField]
	protected float fadeDelay = 1.5f;
	[SerializeField]
	protected float fadeRate = 0.25f;

	[SerializeField]
	protected float fullAlphaDamage = 0.8f;

	/// <summary>
	/// -1 means no damage value has been seen yet, so the first reading sets a zero target alpha
	/// instead of flashing the bar.
	/// </summary>
	private float lastValue = -1.0f;

	private MaterialPropertyBlock propBlock;
	private int pbvNameId;
	private bool isUnlocked;

	private float shakeTime;

	private float alpha;
	private float targetAlpha;
	private SimpleTimerReal fadeDelayTimer;

	private bool wasHidden = false;

    private int alphaID = Shader.PropertyToID("_Alpha");

    private void Awake()
	{
		pbvNameId = Shader.PropertyToID( "_Frac" );

		propBlock = new MaterialPropertyBlock();
		propBlock.SetFloat( pbvNameId, 1.0f );
		rend.SetPropertyBlock( propBlock );

		PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
		// Called once here so isUnlocked is correct before any unlock change fires.
		OnUnlockChange();
	}

	private void OnDestroy()
	{
		PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
	}

	private void OnUnlockChange()
	{
		isUnlocked = PlayerInventory.instance.IsUnlocked( PlayerInventory.PlayerUnlocks.REGULAR_CLOTHES ) &&
			PlayerInventory.instance.IsLocked( PlayerInventory.PlayerUnlocks.CREDITS_SCREEN );
	}

	private void LateUpdate()
	{
		if (ConversationCamera.instance.isActive || Options.GetOption(Options.AllOptions.BIRD_HEALTH_DISPLAY) == 0)
		{
			if (Options.GetOption(Options.AllOptions.BIRD_HEALTH_DISPLAY) == 0)
			{
				wasHidden = true;
			}

			rend.enabled = false;
            
        }
		else
        {
			rend.enabled = isUnlocked;
        }

		// Turning the display option back on shows the bar at full alpha once, and it fades
		// normally from there.
		if (wasHidden && Options.GetOption(Options.AllOptions.BIRD_HEALTH_DISPLAY) == 1)
		{
			wasHidden = false;
			alpha = 1.0f;
		}

		bool setPropBlock = false;
        
		if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.damageable.damageTaken != lastValue)
		{
			float damageTaken = FlyingPetBrain.pet.damageable.damageTaken;
			float healthTaken = (1.0f - damageTaken);
			propBlock.SetFloat( pbvNameId, healthTaken );
			setPropBlock = true;

			// The alpha target never drops here. It is 1 when damage rose or exceeds
			// fullAlphaDamage, else healingAlpha; for example, healing from 0.2 to 0.1 with alpha
			// 0.35 gives max(0.35, 0.8) = 0.8.
			targetAlpha = Mathf.Max( alpha, (damageTaken > lastValue || damageTaken > fullAlphaDamage) ? 1.0f : healingAlpha );

            if (lastValue == -1)
                targetAlpha = 0;

            if (alpha < targetAlpha)
			{
				alpha = targetAlpha;
			}

			propBlock.SetFloat(alphaID, alpha);

			// Above fullAlphaDamage the delay timer is cleared, so the bar keeps its raised alpha.
			if (damageTaken <= fullAlphaDamage)
			{
				fadeDelayTimer.Set( fadeDelay );
            }
			else
			{
				fadeDelayTimer.Clear();
			}

			lastValue = damageTaken;
			
		}

		if (fadeDelayTimer.SetAndFinished)
		{
			// After the delay, a damaged pet leaves a faint bar, while an undamaged one fades to
			// invisible.
			targetAlpha = (lastValue > 0) ? fadedOutAlpha : 0;
			fadeDelayTimer.Clear();
		}

		if (alpha != targetAlpha)
		{
			if (alpha < targetAlpha)
			{
				alpha = targetAlpha;
			}
			else
			{
				// Rises snap at once, and falls move fadeRate per unscaled second, so 1.0 to 0.35
				// at 0.25 takes 2.6 s.
				alpha = Mathf.MoveTowards( alpha, targetAlpha, Time.unscaledDeltaTime * fadeRate );
			}

			propBlock.SetFloat(alphaID, alpha);
			setPropBlock = true;
		}

        if (FlyingPetBrain.pet != null)
        {
            // Shake strength is the unelapsed fraction of shakeDuration, squared: 0.5 s into a 1 s
            // shake gives 0.25, an offset within 0.025 at shakeScale 0.1.
            float shakeSqr = 1 - Mathf.Clamp01((Time.unscaledTime - FlyingPetBrain.pet.damageable.lastDamageTime) / shakeDuration);
            if (shakeSqr > 0)
            {
                shakeSqr *= shakeSqr;
                Vector2 shakeValue = UnityEngine.Random.insideUnitCircle * shakeScale * shakeSqr;
                rend.transform.localPosition = shakeValue;
            }
            else
            {
                rend.transform.localPosition = Vector3.zero;
            }
        }


        if (setPropBlock) 
		{
			rend.SetPropertyBlock( propBlock );
		}
	}
}
