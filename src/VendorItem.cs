/*
 * Makes a shop item that the player picks up and buys by releasing it inside a sell-to-player
 * area. Awake records the starting pose and parent and anchors one end of a line there. While the
 * item is held or returning, a late update keeps the line's other end on the item. Releasing it
 * anywhere else, or failing to pay, sends it back to its starting pose with a short tween, after
 * which the update is removed and the line hidden. The shown price follows the store discount
 * through an event subscription that OnDestroy removes.
 */
using MoreMountains.NiceVibrations;
using System;
using TMPro;
using UnityEngine;

public class VendorItem : PlayerPickupableObject
{
    [SerializeField]
    protected LineRenderer shopLine;
    [SerializeField]
    protected int cost;
    [SerializeField]
    protected CostElement costElement;
    [SerializeField]
    protected string shopPickupText;
    [SerializeField]
    protected string shopBuyText;
    [SerializeField]
    protected int itemStackCount = 1;

    [Serializable]
    protected struct ItemPair
    {
        public InventoryItem itemPrefab;
        public int count;
    }

    [SerializeField]
    protected ItemPair[] additionalItems;


    /// <summary>
    /// The floor of discount times cost; for example, a discount of 0.8 and a cost of 25 give 20.
    /// This same value is both displayed and charged.
    /// </summary>
    private int DiscountedCost
    {
        get
        {
            return Mathf.FloorToInt(FlyingPetBrain.StoreDiscount * cost);
        }
    }
    
    public Vendor myVendor
    {
        get;
        set;
    }
    
    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        // Can be grabbed only while the player is in the vendor area, and not by the hand already
        // holding it.
        return myVendor.HasPlayer && (holder == null || handInteraction.ToolHand != holder.myHand);
    }

    protected void Awake()
    {
        noWhip = true;
        base.Awake();
        myVendor = GetComponentInParent<Vendor>();
        shopLine.enabled = false;
        shopLine.positionCount = 2;
        startingPosition = transform.position;
        startingRotation = transform.rotation;
        startingParent = transform.parent;

        shopLine.SetPosition(0, startingPosition);

        UpdateShopItemAction = UpdateShopItem;

        FlyingPetBrain.OnStoreDiscountChanged += OnDiscountChanged;
        // Called once directly so the cost display is correct before any discount change arrives.
        OnDiscountChanged();
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        if (Updater.instance != null)
        {
            Updater.instance.RemoveLateUpdate(returnTweenUpdateHandle);
            returnTweenUpdateHandle.Invalidate();
        }

        FlyingPetBrain.OnStoreDiscountChanged -= OnDiscountChanged;
    }

    protected void OnDiscountChanged()
    {
        costElement.SetCost(DiscountedCost);
    }

    public override bool OnBackpack()
    {
        return false;
    }

    public override bool OnTriggerUp()
    {
        if(holder != null)
        {
            HandInteraction triggerHand = holder.myHand.IsLeftHand ? HandInteraction.leftHand : HandInteraction.rightHand;
            // The hand's active trigger decides the outcome: only a VendorSellToPlayerArea
            // attempts a purchase.
            if(triggerHand.ActiveTrigger is VendorSellToPlayerArea)
            {
                if(TryBuy())
                    return true;
            }
        }

        // Reached when the item is not held, is not over the sell area, or the purchase failed;
        // the release always reports itself handled.
        VendorItemLetGo();
        return true;
    }

    public bool TryBuy()
    {
        // Nothing changes unless the full discounted cost is deducted.
        if(PlayerInventory.instance.TryDeductCurrency(DiscountedCost))
        {
            myVendor.ReleasedVendorItem();
            PlayerInventory.instance.AddItem(inventoryItemPrefab, itemStackCount);
            foreach(var item in additionalItems)
            {
                // Extra item counts below 2 are raised to 1, so a count of 0 or less still gives
                // one item.
                PlayerInventory.instance.AddItem(item.itemPrefab, item.count <= 1 ? 1 : item.count);
            }
            Vendor.AddCurrentVendorText(shopBuyText);
            Destroy();
            return true;
        }

        return false;
    }

    public override void Pickup(PlayerGrabObject holder, Transform newParent)
    {
        base.Pickup(holder, newParent);

        myVendor.PickUpVendorItem();

        // Any running return tween is stopped and the late update is registered afresh, so the
        // line follows the item while it is held.
        Updater.instance.RemoveLateUpdate(returnTweenUpdateHandle);
        returnTweenUpdateHandle.Invalidate();
        tweenReturnTimer.Clear();
        shopLine.enabled = true;
        if (!returnTweenUpdateHandle.IsValid)
        {
            returnTweenUpdateHandle = Updater.instance.AddLateUpdate(UpdateShopItemAction);
        }

        costElement.Show();
        
        Vendor.AddCurrentVendorText(shopPickupText);
    }

    private SimpleTimer tweenReturnTimer;
    private static readonly float ReturnTweenTime = 0.5f;
    private Vector3 startingPosition;
    private Quaternion startingRotation;
    private Transform startingParent;
    private Updater.UpdateHandle returnTweenUpdateHandle;

    public void VendorItemLetGo()
    {
        myVendor.ReleasedVendorItem();
        // The world pose is captured before LetGo and reapplied after reparenting, so the tween
        // starts from where the item was released.
        tweenStartPos = transform.position;
        tweenStartRot = transform.rotation;
        LetGo();
        transform.SetParent(startingParent, true);
        transform.SetPositionAndRotation(tweenStartPos, tweenStartRot);
        
        // Starting the timer makes UpdateTweenReturn move the item back over ReturnTweenTime
        // seconds.
        tweenReturnTimer.Set(ReturnTweenTime);
        if (!returnTweenUpdateHandle.IsValid)
        {
            returnTweenUpdateHandle = Updater.instance.AddLateUpdate(UpdateShopItemAction);
        }

        costElement.Hide();
    }

    private System.Action UpdateShopItemAction;
    private void UpdateShopItem()
    {
        UpdateTweenReturn();
        UpdateLine();
    }

    private Vector3 tweenStartPos;
    private Quaternion tweenStartRot;
    private void UpdateTweenReturn()
    {
        if(tweenReturnTimer.IsSet)
        {
            float t = tweenReturnTimer.Percent(ReturnTweenTime);
            Vector3 newPos = Vector3.Lerp(tweenStartPos, startingPosition, t);
            Quaternion newRot = Quaternion.Slerp(tweenStartRot, startingRotation, t);
            transform.SetPositionAndRotation(newPos, newRot);

            // When the tween completes, the late update is removed, which ends line updates, and
            // the line is hidden.
            if(t >= 1f)
            {
                Updater.instance.RemoveLateUpdate(returnTweenUpdateHandle);
                returnTweenUpdateHandle.Invalidate();
                shopLine.enabled = false;

                tweenReturnTimer.Clear();
            }
        }
    }

    private void UpdateLine()
    {
        // Point 0 stays at the start position set in Awake.
        shopLine.SetPosition(1, transform.position);
    }
}
