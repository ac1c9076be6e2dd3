/*
 * Polls the pet's LandedOnHand each frame, firing OnHand when it turns true and OnLeftHand when it
 * turns false. OnEnable seeds the previous state: if the pet is already on the hand and
 * fireIfAlreadyOnHand is off, it counts as already landed; otherwise it counts as not landed, so
 * the first Update fires OnHand.
 */
using UnityEngine;
using UnityEngine.Events;

public class FireEventWhenBirdOnHand : MonoBehaviour
{
    [SerializeField]
    protected bool fireIfAlreadyOnHand;

    public UnityEvent OnHand;
    public UnityEvent OnLeftHand;
    private bool wasOnHand;

    void OnEnable()
    {
        if (FlyingPetBrain.pet.LandedOnHand && !fireIfAlreadyOnHand)
        {
            wasOnHand = true;
        }
        else
        {
            wasOnHand = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        bool isOnHand = FlyingPetBrain.pet.LandedOnHand;
        if (!wasOnHand)
        {
            if (isOnHand)
            {
                OnHand?.Invoke();
            }
        }
        else
        {
            if (!isOnHand)
            {
                OnLeftHand?.Invoke();
            }
        }

        wasOnHand = isOnHand;
    }
}
