/*
 * Keeps the pet's health (1 minus damageTaken) between minHealth and maxHealth, optionally on
 * enable, by dealing or healing the difference.
 */
using UnityEngine;

public class BirdAutoDamage : MonoBehaviour
{
    [SerializeField]
    protected float minHealth;
    [SerializeField]
    protected float maxHealth;
    [SerializeField]
    protected bool setHealthOnEnable;

    public void OnEnable()
    {
        if(setHealthOnEnable && FlyingPetBrain.pet != null)
        {
            SetHealthToRange();
        }
    }

    public void SetHealthToRange()
    {
        if (FlyingPetBrain.pet != null)
        {
            BirdDamageable bd = FlyingPetBrain.pet.damageable;
            float health = 1f - bd.damageTaken;
            // Example: with max 0.5 and damageTaken 0.1, health is 0.9, so 0.4 damage is
            // requested. TakeDamage still scales that amount by the resistance buff.
            if (health > maxHealth) bd.TakeDamage(health - maxHealth);
            else if (health < minHealth) bd.HealDamage(minHealth - health);
        }
    }
}
