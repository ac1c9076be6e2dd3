using ExtensionMethods;
using UnityEngine;

public class HandPrelandTarget : MonoBehaviour
{
    [SerializeField] protected float distance;
    [SerializeField] protected float maxAngle; //[0,90]

    private FlyToTarget thisTarget;

    protected void Awake()
    {
        thisTarget = GetComponent<FlyToTarget>();
    }

    protected void Update()
    {
        //Track to the player's view direction, up to a maximum angle (to keep out of the way in VR given head-hand occlusion)
        if (FlyingPetBrain.pet.flyTo.target == thisTarget && Camera.main != null)
        {
            var head = Camera.main ? Camera.main.transform : VRModeManager.instance.ActiveConfig.head;
            var observer = head.forward.Flatten(0).normalized;
            var toPet = (FlyingPetBrain.pet.transform.position - head.position).Flatten(0).normalized;
            // The target turns from the view direction toward the pet by at most maxAngle. A pet
            // 60° off the view with maxAngle 30 gets a target 30° off.
            var dir = Vector3.RotateTowards(observer, toPet, maxAngle * Mathf.Deg2Rad, 0f);
            // The target sits at a fixed distance from the head, so the pet hovers in view before
            // landing.
            transform.position = head.position + dir * distance;
        }
    }
}
