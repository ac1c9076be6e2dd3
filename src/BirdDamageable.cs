/*
 * Tracks the pet's damage as a value from 0 to 1, along with needle objects spawned on the pet's
 * needle parent transforms. Reaching 1 sets exhausted, updates the animator and raises
 * OnBirdExhausted. Healing to 0.76 or below clears it and raises OnBirdRecovered, so the two
 * thresholds leave a gap between them. While needles are present they put a floor under damage,
 * and pulling one out, reported through the IPickup callback, removes it and heals a little.
 * Update applies regeneration buffs, feeds health to the animator and requests a needle-pull hint
 * after 30 seconds at full damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdDamageable : PlayerPickupableObject.IPickup
{
    public float damageTaken { get; private set; }
    public float lastDamageTime { get; private set; }
    public event System.Action OnBirdExhausted;
    public event System.Action OnBirdRecovered;
    private bool exhausted;

    public bool Exhausted => exhausted;

    public int needleCount => currentNeedles.Count;

    /// <summary>
    /// Seconds spent continuously at full damage; reset to 0 whenever damage drops below 1.
    /// </summary>
    private float fullDamageFor;

    private List<PlayerPullOutObject> currentNeedles = new List<PlayerPullOutObject>();

    public BirdDamageable()
    {
        damageTaken = 0f;
        lastDamageTime = -99f;
        exhausted = false;
    }

    private void CheckExhausted()
    {
        if (damageTaken >= 1f && !exhausted)
        {

            exhausted = true;
            FlyingPetBrain.pet.Anim.SetBool("exhausted", true);
            OnBirdExhausted?.Invoke();
            HintManager.RequestHint(HintManager.Hints.NEEDLEPULL, false);
        }
    }
    private void CheckRecovered()
    {
        if (damageTaken <= 0.76f && exhausted)
        {
            exhausted = false;
            FlyingPetBrain.pet.Anim.SetBool("exhausted", false);
            OnBirdRecovered?.Invoke();
        }
    }

    /// <summary>
    /// Sets damage directly, then brings the needle list to the requested count, clamped to the
    /// number of needle parents. Extra needles are taken from the front of the list and destroyed
    /// if still alive. Missing needles go into empty parents in index order.
    /// </summary>
    public void SetDamage(float damageAmount,int needles)
    {
        damageTaken = damageAmount;
        CheckExhausted();
        CheckRecovered();
        needles = Mathf.Clamp(needles, 0, FlyingPetBrain.pet.needleParents.Length);
        if (currentNeedles.Count > needles)
        {
            while (currentNeedles.Count > needles)
            {
                if (currentNeedles[0])
                {
                    currentNeedles[0].Destroy();
                }
                currentNeedles.RemoveAt(0);
            }
        }
        else if(currentNeedles.Count < needles)
        {
            for(int i = 0; i < FlyingPetBrain.pet.needleParents.Length; ++i)
            {
                if (FlyingPetBrain.pet.needleParents[i].childCount == 0)
                {
                    PooledPrefab pp = PrefabPools.instance.GetInstance(FlyingPetBrain.pet.needlePrefab, FlyingPetBrain.pet.needleParents[i], false, false);
                    if (pp == null) break;
                    pp.transform.localPosition = Vector3.zero;
                    pp.transform.localRotation = Quaternion.identity;
                    PlayerPullOutObject ppo = pp.GetComponent<PlayerPullOutObject>();
                    ppo.SetOnPickupNU(this);
                    currentNeedles.Add(ppo);
                }
                // The target counts down once for every parent visited, whether that parent is
                // occupied or not, so the loop stops after that many parents counted from index 0.
                needles--;
                if(needles == 0)
                {
                    break;
                }
            }
        }
    }

    public void TakeDamage(float damageAmount,bool canAddNeedles = false)
    {
        if (FlyingPetBrain.pet.birdHurtFeathersPrefab != null && damageAmount > FlyingPetBrain.pet.birdHurtEffectMinDamage)
        {
            PooledPrefab pp = PrefabPools.instance.GetInstance(FlyingPetBrain.pet.birdHurtFeathersPrefab, FlyingPetBrain.pet.birdBodyEffectsTransform != null ? FlyingPetBrain.pet.birdBodyEffectsTransform : FlyingPetBrain.pet.transform);
            pp.transform.localPosition = Vector3.zero;
        }
        lastDamageTime = Time.unscaledTime;
        // The resistance buff is applied to a base of 1 to give a multiplier. Negative results are
        // raised to 0, so taking damage can never heal.
        damageAmount *= (FlyingPetBrain.pet.buffable.Calculate(1f, BuffDefinition.BuffCategory.DAMAGERESISTANCE));
        if(damageAmount < 0f)
        {
            damageAmount = 0f;
        }
        // Damage is clamped to 1; for example, 0.9 plus 0.3 gives 1.
        damageTaken = Mathf.Clamp01(damageTaken + damageAmount);
        CheckExhausted();
        if (canAddNeedles)
        {
            // Example: with 8 parents and damageTaken 0.5, 4 needles should show. Each call adds
            // at most one needle, because of the break after the first empty parent.
            int needlesToShow = Mathf.FloorToInt(FlyingPetBrain.pet.needleParents.Length * damageTaken);
            if (currentNeedles.Count < needlesToShow)
            {
                for (int i = 0; i < FlyingPetBrain.pet.needleParents.Length; ++i)
                {
                    if (FlyingPetBrain.pet.needleParents[i].childCount == 0)
                    {
                        PooledPrefab pp = PrefabPools.instance.GetInstance(FlyingPetBrain.pet.needlePrefab, FlyingPetBrain.pet.needleParents[i], false, false);
                        if (pp == null) break;
                        pp.transform.localPosition = Vector3.zero;
                        pp.transform.localRotation = Quaternion.identity;
                        PlayerPullOutObject ppo = pp.GetComponent<PlayerPullOutObject>();
                        ppo.SetOnPickupNU(this);
                        currentNeedles.Add(ppo);
                        break;
                    }
                }
            }
        }
    }

    // removing the needle
    void PlayerPickupableObject.IPickup.OnPickup(PlayerPickupableObject ppo)
    {
        // The needle is removed from the list and the heal applied before this object unsubscribes
        // from its pickup callback.
        OnReleaseNeedle(ppo as PlayerPullOutObject);
        ppo.RemoveOnPickupNU(this);
    }

    private void OnReleaseNeedle(PlayerPullOutObject ppoo)
    {
        currentNeedles.Remove(ppoo);
        // Each pull heals a quarter of one needle's share; with 8 parents that is 1/8 * 0.25 =
        // 0.03125.
        float healAmnt = 1f / FlyingPetBrain.pet.needleParents.Length;
        HealDamage(healAmnt * 0.25f);
        FlyingPetBrain.pet.BirdAudio.PlaySoundNoMouthMovement("bird_pain");
        FlyingPetBrain.pet.Anim.SetTrigger("needleremoved");
        if (FlyingPetBrain.pet.birdNeedlePullFeathersPrefab != null)
        {
            PooledPrefab pp = PrefabPools.instance.GetInstance(FlyingPetBrain.pet.birdNeedlePullFeathersPrefab, FlyingPetBrain.pet.birdBodyEffectsTransform != null ? FlyingPetBrain.pet.birdBodyEffectsTransform : FlyingPetBrain.pet.transform);
            pp.transform.localPosition = Vector3.zero;
        }
    }

    public void HealDamage(float damageAmount)
    {
        // heal breaks the bird out of exhaustion if neccessary
        float minDamage = (((float)currentNeedles.Count / ((float)FlyingPetBrain.pet.needleParents.Length)) * 0.8f);
        damageTaken = Mathf.Clamp(damageTaken - damageAmount, minDamage, 1f);
        CheckRecovered();
    }

    public void Update()
    {
        float healAmnt = FlyingPetBrain.pet.buffable.Calculate(0f, BuffDefinition.BuffCategory.HEALTHREGEN);
        if (healAmnt != 0)
            HealDamage(healAmnt * Time.deltaTime);
        FlyingPetBrain.pet.Anim.SetFloat("health", 1f - damageTaken);
        // The full-damage timer does not advance while the game is quitting to the main menu.
        if(damageTaken >= 1f && !QuitToMainMenu.instance.quitting)
        {
            float hintTime = 30f;
            // The hint fires only on the single frame where the timer crosses 30 seconds.
            if (fullDamageFor <= hintTime && fullDamageFor + Time.deltaTime > hintTime)
            {
                HintManager.StopHint(HintManager.Hints.BIRDITEMGRAB);
                HintManager.RequestHint(HintManager.Hints.NEEDLEPULL, true);
            }
            fullDamageFor = fullDamageFor + Time.deltaTime;
        }
        else
        {
            fullDamageFor = 0f;
        }
    }

    /// <summary>
    /// Returns the oldest tracked needle, or null when there are none.
    /// </summary>
    public PlayerPullOutObject GetNeedle()
    {
        if(currentNeedles.Count > 0)
        {
            return currentNeedles[0];
        }
        return null;
    }

    /// <summary>
    /// Destroys every live needle and resets damage to 0. CheckRecovered then raises
    /// OnBirdRecovered if the bird was exhausted.
    /// </summary>
    public void ClearAll()
    {
        for(int i = 0; i < currentNeedles.Count; ++i)
        {
            if (currentNeedles[i])
            {
                currentNeedles[i].Destroy();
            }
        }
        currentNeedles.Clear();
        damageTaken = 0f;
        CheckRecovered();
    }
}
