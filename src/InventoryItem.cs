/*
 * Represents an inventory entry that the player can trigger with a hand or the mouse. Each entry
 * carries the prefab of the world object it stands for, localized names, a quantity label and
 * flags. Using an entry either trades it with the open vendor or spawns its pickup prefab and
 * gives it to the grab tool. Spawning takes an instance from the prefab pool when the prefab has a
 * PooledPrefab component, and removes one from the player's inventory unless
 * doNotDecrementOnTakeOut is set. The display, crafting, placement and equip variants all go
 * through SpawnPickupItem with different parenting. A UI instance needs Init with the asset it
 * came from, because removal and held-object checks compare against sourcePrefab.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;
using TMPro;
using I2.Loc;
using ExtensionMethods;

public class InventoryItem : PlayerHandTrigger
{
    /// <summary>
    /// Item categories; COUNT sits after the real categories, so its value equals how many there
    /// are.
    /// </summary>
    public enum InventoryItemType
    {
        DEFAULT,
        INGREDIENT,
        BIRDGEAR,
        RECIPE,
        PLANTABLE,
        //NOT AN ACTUAL ITEM TYPE
        COUNT
    }

    [SerializeField]
    private PlayerPickupableObject pickupObjectPrefab;
    /// <summary>
    /// When true, taking the item out spawns its object without removing a count from the
    /// inventory.
    /// </summary>
    [SerializeField]
    private bool doNotDecrementOnTakeOut;
    [SerializeField]
    private TextMeshPro quantityText;
    [SerializeField]
    protected GameObject quantityBackground;
    [SerializeField, TermsPopup("")]
    private string infoText;
    [SerializeField, TermsPopup("")]
    private string shortName;
    /// <summary>
    /// Localization term whose translation contains '*' placeholders for the falcon's name; when
    /// this is empty, only the plain shortName term is used.
    /// </summary>
    [SerializeField, TermsPopup("")]
    private string shortNameFalconPossessive;
    [SerializeField]
    private bool hidden;
    [SerializeField]
    private InventoryItemType itemType;
    [SerializeField]
    private bool unique;

    [SerializeField]
    protected MeshFilter meshFilter;
    [SerializeField]
    protected MeshRenderer meshRenderer;

    public Material UiMaterial { get { return meshRenderer.sharedMaterial; } }
    public Mesh UiMesh { get { return meshFilter.sharedMesh; } }

    public bool DoNotDecrementOnTakeOut { get { return doNotDecrementOnTakeOut; } }

    public bool Hidden { get { return hidden; } }

    public InventoryItemType ItemType { get { return itemType; } }

    public virtual bool Unique { get { return unique; } }

    public PlayerPickupableObject PickupObject { get { return pickupObjectPrefab; } }

    /// <summary>
    /// Items with no pickup prefab are worth 0, and SellFromInventory refuses to sell anything
    /// worth 0.
    /// </summary>
    public int SellValue { get { return pickupObjectPrefab != null ? pickupObjectPrefab.SellValue : 0; } }

    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        // Hand interaction counts only in motion mode or when the right hand uses mouse controls,
        // and the base check must also pass.
        return (VRModeManager.instance.MotionMode || PlayerToolHand.rightHand.handHandler.IsMouseControls) && base.IsValidInteraction(handInteraction);
    }

    /// <summary>
    /// Reads the prefab without a null check; UseFromInventoryForCrafting tests pickupObjectPrefab
    /// before calling this.
    /// </summary>
    public bool IsCraftingIngredient { get { return pickupObjectPrefab.GetComponent<CraftingIngredient>() != null; } }

    /// <summary>
    /// One builder shared by every instance and cleared on each name build, so its contents are
    /// only valid until the next build; ShortName copies them out with ToString.
    /// </summary>
    private static StringFast shortNameStringFast = new StringFast(64);
    public string ShortName
    {
        get
        {
            // Substitution only happens when a possessive term is set and GetFalcName yields a
            // non-empty name; every other case falls through to the shortName translation. Each
            // '*' becomes the whole name and other characters are copied one by one, so "*'s Bell"
            // with the name "Kit" becomes "Kit's Bell".
            if(!string.IsNullOrEmpty(shortNameFalconPossessive))
            {
                //get falcon name from inks and replace placeholder with it
                string falconName;
                if(GetFalcName(out falconName))
                {
                    if (!string.IsNullOrEmpty(falconName))
                    {
                        shortNameStringFast.Clear();
                        string termApostrophe = LocalizationManager.GetTranslation(shortNameFalconPossessive);
                        for (int i = 0; i < termApostrophe.Length; ++i)
                        {
                            if (termApostrophe[i] == '*')
                            {
                                shortNameStringFast.Append(falconName);
                            }
                            else
                                shortNameStringFast.Append(termApostrophe[i]);
                        }

                        return shortNameStringFast.ToString();
                    }
                }
            }

            return LocalizationManager.GetTranslation(shortName);
        }
    }

    /// <summary>
    /// Builds the same name as ShortName but appends it to the caller's builder instead of
    /// allocating a new string.
    /// </summary>
    public void AppendShortNameToStringFast(StringFast sf)
    {
        if (!string.IsNullOrEmpty(shortNameFalconPossessive))
        {
            //get falcon name from inks and replace placeholder with it
            string falconName;
            if (GetFalcName(out falconName))
            {
                if (!string.IsNullOrEmpty(falconName))
                {
                    shortNameStringFast.Clear();
                    string termApostrophe = LocalizationManager.GetTranslation(shortNameFalconPossessive);
                    for (int i = 0; i < termApostrophe.Length; ++i)
                    {
                        if (termApostrophe[i] == '*')
                        {
                            shortNameStringFast.Append(falconName);
                        }
                        else
                            shortNameStringFast.Append(termApostrophe[i]);
                    }

                    char[] shortNameBuffer;
                    // The internal buffer can be longer than its contents, so only the returned
                    // length is appended.
                    int len = shortNameStringFast.GetInternalBuffer(out shortNameBuffer);

                    sf.Append(shortNameBuffer, len);
                    return;
                }
            }
        }

        sf.Append(LocalizationManager.GetTranslation(shortName));
    }

    /// <summary>
    /// Prefers the ink global "export_falcon_name" when it is non-empty. Otherwise it returns true
    /// whenever "falcon" exists, even if it is empty, which is why callers test for an empty name
    /// again.
    /// </summary>
    private bool GetFalcName(out string falcName)
    {
        falcName = null;
        if (InkConversation.TryGetInkGlobal("export_falcon_name", out falcName) && !string.IsNullOrEmpty(falcName))
            return true;

        if (InkConversation.TryGetInkGlobal("falcon", out falcName))
            return true;

        return false;
    }

    /// <summary>
    /// Same substitution as ShortName, written straight into the TextMeshPro without creating a
    /// string.
    /// </summary>
    public void SetShortNameToTextMeshPro(TextMeshPro tmpro)
    {
        if (!string.IsNullOrEmpty(shortNameFalconPossessive))
        {
            //get falcon name from inks and replace placeholder with it
            string falconName;
            if (GetFalcName(out falconName))
            {
                if (!string.IsNullOrEmpty(falconName))
                {
                    shortNameStringFast.Clear();
                    string termApostrophe = LocalizationManager.GetTranslation(shortNameFalconPossessive);
                    for (int i = 0; i < termApostrophe.Length; ++i)
                    {
                        if (termApostrophe[i] == '*')
                        {
                            shortNameStringFast.Append(falconName);
                        }
                        else
                            shortNameStringFast.Append(termApostrophe[i]);
                    }

                    shortNameStringFast.SetToTextMeshPro(tmpro);
                    return;
                }
            }
        }

        tmpro.SetText(LocalizationManager.GetTranslation(shortName));
    }

    public string InfoText { get { return LocalizationManager.GetTranslation(infoText); } }

    /// <summary>
    /// The asset this instance was made from, set by Init; it stays null on an entry that was never
    /// initialised.
    /// </summary>
    public InventoryItem sourcePrefab
    {
        get;
        private set;
    }

    public virtual void Init(InventoryItem mySourcePrefab)
    {
        sourcePrefab = mySourcePrefab;
    }

    /// <summary>
    /// The label is hidden for counts of 0 or 1, and while buying at a vendor (a vendor is open and
    /// sell mode is off). Otherwise the number is shown; for example, a count of 3 with no vendor
    /// shows "3". The background is toggled when there is one, and the text object otherwise.
    /// </summary>
    public void SetQuantity(int count)
    {
        if (quantityText != null)
        {
            if (count <= 1 || (PlayerInventoryUI.instance.CurrentVendor != null && !PlayerInventoryUI.instance.IsSellMode))
            {
                if (quantityBackground != null)
                    quantityBackground.SetActive(false);
                else
                    quantityText.gameObject.SetActive(false);
            }
            else
            {
                if (quantityBackground != null)
                    quantityBackground.SetActive(true);
                else
                    quantityText.gameObject.SetActive(true);
                quantityText.text = count.ToString();
            }
        }
    }

    /// <summary>
    /// Spawns the object unparented at newPos and starts the grab. Nothing happens if the grab tool
    /// already holds this item, is in the middle of a grab, or holds something that is not on the
    /// backpack.
    /// </summary>
    public void UseFromInventoryPrefab(PlayerToolHand pth, Vector3 newPos)
    {
        if (pth.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject pgo = (PlayerGrabObject)pth.CurrentTool;
            if (pgo.HeldObject)
            {
                // Holding an object of the same source asset blocks taking out a second copy.
                if (pgo.HeldObject.InventoryItemPrefab == sourcePrefab)
                    return;
            }
            if (pgo.GrabbingObject)
                return;

            // A held object that is on the backpack does not count as occupying the hand.
            if (!pgo.HeldObject || pgo.HeldObject.OnBackpack())
            {
                PlayerPickupableObject pObj = SpawnPickupItem(null);
                pObj.transform.position = newPos;
                pgo.StartPickup(pObj);

                PlayerInventoryUI.instance.ItemTaken();
            }
        }
    }

    /// <summary>
    /// Checks run in order. With no prefab, nothing happens. With a vendor open, the item is bought
    /// or sold and never spawned. Next, a melee tool is cleared from its hand. Last, the grab-tool
    /// path spawns the object under this item's root.
    /// </summary>
    public virtual void UseFromInventory(PlayerToolHand pth)
    {
        if (!pickupObjectPrefab)
            return;

        if (PlayerInventoryUI.instance.CurrentVendor != null)
        {
            // While the selling pause timer is running, presses at a vendor are ignored.
            if (PlayerInventoryUI.instance.sellingPauseTimer.UnsetOrFinished)
            {
                if (PlayerInventoryUI.instance.IsSellMode)
                    SellFromInventory(PlayerInventoryUI.instance.CurrentVendor);
                else
                    BuyFromInventory(PlayerInventoryUI.instance.CurrentVendor);
            }
            
            return;
        }

        if (pth.CurrentTool is PlayerToolMelee)
        {
            PlayerToolMelee toolMelee = (PlayerToolMelee)pth.CurrentTool;
            // Clears the hand's tool, so the grab-tool check below sees whatever tool the hand has
            // afterwards.
            toolMelee.myHand.ClearTool();
        }


        if (pth.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject pgo = (PlayerGrabObject)pth.CurrentTool;
            if (pgo.HeldObject)
            {
                if (pgo.HeldObject.InventoryItemPrefab == sourcePrefab)
                    return;
            }

            if (pgo.GrabbingObject)
                return;

            if (!pgo.HeldObject || pgo.HeldObject.OnBackpack())
            {
                HandInteraction.rightHand.SetHighlightTrigger(null);
                PlayerPickupableObject pObj = SpawnPickupItem(transform.root);
                if (VRModeManager.instance.GamepadMode)
                {
                    // In gamepad mode the object starts one unit behind the camera, along the
                    // camera's forward axis.
                    pObj.transform.position = VRModeManager.instance.ActiveConfig.camera.transform.position - VRModeManager.instance.ActiveConfig.camera.transform.forward;
                }
                pgo.StartPickup(pObj);
                PlayerInventoryUI.instance.ItemTaken();
            }
        }
    }

    //display only
    private Vector3 resetPos;
    private Quaternion resetRot;
    /// <summary>
    /// Restores the pose only if UseFromInventoryForDisplay moved the item.
    /// </summary>
    public void OnUnselected()
    {
        if (needsReset)
            ResetDisplay();
    }
    private bool needsReset = false;
    private void ResetDisplay()
    {
        needsReset = false;
        transform.localScale = Vector3.one;
        transform.localPosition = resetPos;
        transform.localRotation = resetRot;
    }

    /// <summary>
    /// Acts as a toggle. The first call saves the local pose and moves the item onto
    /// displayTransform's world position and rotation, copying its local scale. The next call
    /// restores the item; needsReset records which state it is in.
    /// </summary>
    public void UseFromInventoryForDisplay(Transform displayTransform)
    {
        if (!needsReset)
        {
            needsReset = true;
            resetPos = transform.localPosition;
            resetRot = transform.localRotation;

            transform.position = displayTransform.position;
            transform.rotation = displayTransform.rotation;
            transform.localScale = displayTransform.localScale;
        }
        else
        {
            ResetDisplay();
        }
    }

    /// <summary>
    /// Only crafting ingredients are spawned. Each one sits at spawnTransform's origin with a
    /// random rotation, is set up as an ingredient, and the UI is told an item was taken.
    /// </summary>
    public void UseFromInventoryForCrafting(Transform spawnTransform)
    {
        if (!pickupObjectPrefab)
            return;

        if (IsCraftingIngredient)
        {
            //spawn a random rotation item here not parented to the big root object after the ingredient spinning corrections
            PlayerPickupableObject pObj = SpawnPickupItem(spawnTransform);
            pObj.gameObject.transform.rotation = UnityEngine.Random.rotation;
            pObj.gameObject.transform.localPosition = Vector3.zero;

            pObj.SetupAsCraftingIngredient();

            PlayerInventoryUI.instance.ItemTaken();
        }
    }

    /// <summary>
    /// Same as crafting but with no ingredient check; returns null when there is no prefab.
    /// </summary>
    public PlayerPickupableObject UseFromInventoryForPlacement(Transform spawnTransform)
    {
        if (!pickupObjectPrefab)
            return null;

        //spawn a random rotation item here not parented to the big root object after the ingredient spinning corrections
        PlayerPickupableObject pObj = SpawnPickupItem(spawnTransform);
        pObj.gameObject.transform.rotation = UnityEngine.Random.rotation;
        pObj.gameObject.transform.localPosition = Vector3.zero;

        pObj.SetupAsCraftingIngredient();

        PlayerInventoryUI.instance.ItemTaken();

        //spawn at parent, backpack can do some stuff like hopper and balls etc
        return pObj;
    }

    /// <summary>
    /// Like placement, except the inventory UI is not told that an item was taken.
    /// </summary>
    public PlayerPickupableObject UseFromInventoryForEquip(Transform spawnTransform)
    {
        if (!pickupObjectPrefab)
            return null;

        //spawn a random rotation item here not parented to the big root object after the ingredient spinning corrections
        PlayerPickupableObject pObj = SpawnPickupItem(spawnTransform);
        pObj.gameObject.transform.rotation = UnityEngine.Random.rotation;
        pObj.gameObject.transform.localPosition = Vector3.zero;

        pObj.SetupAsCraftingIngredient();

        //spawn at parent, backpack can do some stuff like hopper and balls etc
        return pObj;
    }

    /// <summary>
    /// Creates the object under parent, either by instantiating it or by taking it from the pool,
    /// and copies this item's world pose onto it. It removes one count unless configured not to,
    /// then calls CreateFromInventory. Callers may override the pose afterwards.
    /// </summary>
    private PlayerPickupableObject SpawnPickupItem(Transform parent)
    {
        PooledPrefab pp = pickupObjectPrefab.GetComponent<PooledPrefab>();

        GameObject spawned;
        if (pp == null)
        {
            spawned = GameObject.Instantiate(pickupObjectPrefab.gameObject, parent);
        }
        else
        {
            pp = PrefabPools.instance.GetInstance(pp, parent, true, false);
            spawned = pp.gameObject;
        }

        spawned.transform.rotation = transform.rotation;
        spawned.transform.position = transform.position;

        if (!doNotDecrementOnTakeOut)
            PlayerInventory.instance.RemoveItem(sourcePrefab == null ? this : sourcePrefab, 1);

        PlayerPickupableObject ppo = spawned.GetComponent<PlayerPickupableObject>();
        ppo.CreateFromInventory();

        return ppo;
    }

    /// <summary>
    /// Returns the spawned object, parented to the grab tool's root. Returns null when the grab
    /// tool holds anything or is in the middle of a grab.
    /// </summary>
    public PlayerPickupableObject SpawnInHand(PlayerGrabObject pgo)
    {
        if (pgo.HeldObject)
        {
            return null;
        }
        if (pgo.GrabbingObject)
            return null;

        if (!pgo.HeldObject || pgo.HeldObject.OnBackpack())
        {
            PlayerPickupableObject pObj = SpawnPickupItem(pgo.transform.root);
            pgo.StartPickup(pObj);
            PlayerInventoryUI.instance.ItemTaken();

            return pObj;
        }

        return null;
    }

    /// <summary>
    /// Returns early when motion mode is off, so this press path does nothing outside motion mode.
    /// </summary>
    protected override void OnHandPressed(PlayerToolHand pth)
    {
        //this interaction happens if motion mode is off but xr action is not properly toggling
        if (!VRModeManager.instance.MotionMode)
            return;

        UseFromInventory(pth);
    }

    public void BuyFromInventory(Vendor vend)
    {
        // Prices come from the vendor for the prefab's inventory asset, and a price of
        // int.MaxValue stops the purchase.
        int price = vend.GetPrice(pickupObjectPrefab.InventoryItemPrefab);
        if (price == int.MaxValue)
        {
            return;
        }
        // The discount buff is applied and then floored; for example, 10 buffed to 8.7 costs 8.
        // The item is added only if the currency deduction succeeds.
        int discountedPrice = Mathf.FloorToInt(FlyingPetBrain.pet.buffable.Calculate(price, BuffDefinition.BuffCategory.DISCOUNT));
        if (PlayerInventory.instance.TryDeductCurrency(discountedPrice))
        {
            PlayerInventory.instance.AddItem(pickupObjectPrefab.InventoryItemPrefab, 1, true);
            MasterAudio.PlaySoundAndForget("ui_shop_buy");
        }
    }

    public void SellFromInventory(Vendor vend)
    {
        // Requires a prefab, a positive sell value and an inventory asset. It then adds the value
        // as currency, removes one of that asset, and notifies the open vendor.
        if (pickupObjectPrefab != null && pickupObjectPrefab.SellValue > 0 && pickupObjectPrefab.InventoryItemPrefab != null)
        {
            PlayerInventory.instance.AddCurrency(pickupObjectPrefab.SellValue);
            PlayerInventory.instance.RemoveItem(pickupObjectPrefab.InventoryItemPrefab, 1);
            MasterAudio.PlaySoundAndForget("ui_shop_sell");

            if(PlayerInventoryUI.instance.CurrentVendor != null)
            {
                PlayerInventoryUI.instance.CurrentVendor.ItemSoldToVendor();
            }
        }
    }

    public void AddToInventorySilent()
    {
        PlayerInventory.instance.AddItem(this, 1, false);
    }

    public void AddToInventory()
    {
        PlayerInventory.instance.AddItem(this, 1, true);
    }

    public void RemoveFromInventory()
    {
        PlayerInventory.instance.RemoveItem(this, 1);
    }

    /// <summary>
    /// Removes the whole stored count; nothing happens when the count is zero.
    /// </summary>
    public void RemoveAllFromInventory()
    {
        int count = PlayerInventory.instance.GetItemCount(this);
        if (count > 0)
        {
            PlayerInventory.instance.RemoveItem(this, count);
        }
    }

    public void MultiAddToInventory(int count)
    {
        // Counts of zero or below are ignored.
        if (count > 0)
            PlayerInventory.instance.AddItem(this, count, true);
    }

    public override void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler)
    {
        GrabCheckInput(handInteraction, handHandler);
    }

    /// <summary>
    /// Empty by default; subclasses override it to react to pet equipment changes.
    /// </summary>
    public virtual void OnEquipmentChange()
    {

    }

    public override void CheckMouseInput(HandInteraction handInteraction, HandHandlerBase handHandler)
    {
        // Releasing the left mouse button passes this item to the inventory UI.
        if (handHandler.MouseLeftUp)
            PlayerInventoryUI.instance.MouseUse(this);
    }
}
