/*
 * Runs a cooking station: ingredients dropped into its trigger volume are collected, matched
 * against a list of recipes, consumed, and replaced by spawned products after timed prep, cook and
 * finish phases. A five-state machine drives the phases, and because it is ticked from Update it
 * only advances while the component is enabled; OnTriggerEnter and Open switch it on, and Close
 * switches it off. Open moves the station from INACTIVE to IDLE and holds the player still until
 * the opening timer lets IdleState open the inventory in crafting mode. The nested states share
 * the ingredient list, the spawned-product list, the chosen recipe and the itemsDirty flag with
 * the outer class. Along the way the flying pet is called to a landing spot and given the recipe's
 * cook animations.
 */
using DarkTonic.MasterAudio;
using ExtensionMethods;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CraftingTriggerArea : MonoBehaviour, IPetTarget
{
    [SerializeField]
    private float prepTime;
    [SerializeField]
    private float cookTime;
    [SerializeField]
    private float finishTime;
    [SerializeField]
    private float spawnInterval;
    [SerializeField]
    private Transform resultSpawnLocation;
    [SerializeField]
    private CraftingRecipe[] validRecipes = null;
    [SerializeField]
    private Transform[] ingredientSpawnLocations;
    [SerializeField]
    private FlyToTarget birdLandingTarget;
    [SerializeField]
    private Animator cookerAnim;
    [SerializeField]
    protected float openingTime = 1.0f;
    [SerializeField]
    protected Transform rootUIAnchor;
    [SerializeField]
    protected Collider basketCollider;
    [SerializeField]
    protected Transform recipeZoomLocation;
    [SerializeField]
    protected GameObject interactHint;

    /// <summary>
    /// Picked in IdleState, verified again in PrepState, and read by CookState and FinishState for
    /// the pet animations, the products, the recipe card and the trophy.
    /// </summary>
    private CraftingRecipe cookingRecipe;
    /// <summary>
    /// Set whenever the ingredient set may have changed; IdleState runs recipe matching only while
    /// it is set, then clears it.
    /// </summary>
    private bool itemsDirty;
    /// <summary>
    /// IdleState closes the station once this is false.
    /// </summary>
    private bool atStation;
    /// <summary>
    /// Records whether this object is registered as a PanelUIRoot disabler, so each AddDisabler is
    /// paired with exactly one RemoveDisabler.
    /// </summary>
    private bool disabledInventory;
    private PlayerHandTriggerCrafting craftingTrigger;
    public UnityEvent finishCookEvent;
    private OLStateMachine<CraftingStates> stateMachine;
    /// <summary>
    /// Ingredients inside the trigger, added by OnTriggerEnter without duplicates. Entries are
    /// pruned when destroyed or when their collider is disabled, and the list is emptied when a
    /// recipe is consumed or the station closes.
    /// </summary>
    private List<CraftingIngredient> currentTriggerObjects;
    /// <summary>
    /// Products spawned by FinishState that have not been taken yet; ReturnProducts sends the
    /// untaken ones to the player and clears the list.
    /// </summary>
    private List<PlayerPickupableObject> currentProductList;
    /// <summary>
    /// Keeps pet interest registered only once: it is set on the first ingredient and cleared when
    /// the last ingredient leaves while the station is IDLE.
    /// </summary>
    private bool addedInterest;
    /// <summary>
    /// Started by Open from INACTIVE. While it is set, IdleState waits for it instead of checking
    /// whether to close, and OpenInventory clears it.
    /// </summary>
    private SimpleTimer openingTimer;

    private enum CraftingStates
    {
        INACTIVE, IDLE, PREP, COOK, FINISH, COUNT
    }

    /// <summary>
    /// Explicit IPetTarget members give the pet interest priority, a notice range of 4 and an
    /// ignore range of 6, and allow both kinds of turn.
    /// </summary>
    FlyingPetBrain.Priorities IPetTarget.Priority { get { return FlyingPetBrain.Priorities.interest; } }
    Transform IPetTarget.transform { get { return transform; } }
    float IPetTarget.noticeRange { get { return 4.0f; } }
    float IPetTarget.ignoreRange { get { return 6.0f; } }
    bool IPetTarget.AllowImmediateFixedTurn { get { return true; } }
    bool IPetTarget.AllowTurn { get { return true; } }

	protected void Awake()
	{
        currentTriggerObjects = new List<CraftingIngredient>();
        currentProductList = new List<PlayerPickupableObject>();
        // Sized by COUNT so each enum value has a slot; the five AddState calls below fill them.
        stateMachine = new OLStateMachine<CraftingStates>((int)CraftingStates.COUNT);
        // Starts disabled so Update does not tick the machine until an ingredient arrives or Open
        // is called.
        enabled = false;
        stateMachine.AddState(new InactiveState(this));
        stateMachine.AddState(new IdleState(this));
        stateMachine.AddState(new PrepState(this));
        stateMachine.AddState(new CookState(this));
        stateMachine.AddState(new FinishState(this));
        stateMachine.SetState(CraftingStates.INACTIVE);
        if (basketCollider)
            basketCollider.enabled = false;
    }

	protected void OnDestroy()
	{
        if(FlyingPetBrain.pet != null)
            FlyingPetBrain.pet.RemoveInterestObject(this);
	}

	public void OnPlayerAtStation()
    {
        atStation = true;
    }

    public void OnPlayerLeftStation()
    {
        atStation = false;
        // Leaving only closes an idle station. During PREP, COOK or FINISH cooking carries on, and
        // IdleState acts on the cleared flag once the machine is back in IDLE.
        if (stateMachine.state == CraftingStates.IDLE)
            Close();
    }

    protected void OnTriggerEnter(Collider coll)
    {
        var comp = coll.GetComponent<CraftingIngredient>();
        if (!comp)
            return;

        // Enabled even for an ingredient already in the list, so ticking resumes.
        enabled = true;
        // Colliders on the same GameObject resolve to the same ingredient, so duplicates are
        // ignored and each ingredient counts once in recipe matching.
        if (currentTriggerObjects.Contains(comp) == true)
            return;

        currentTriggerObjects.Add(comp);
        itemsDirty = true;
        if (birdLandingTarget)
        {
            // The pet is only called to the landing target if it is not already landed there.
            if (FlyingPetBrain.pet.LandedAt != birdLandingTarget.transform)
                FlyingPetBrain.pet.RequestFlyToTarget(birdLandingTarget, true);
            if(!addedInterest)
            {
                addedInterest = true;
                FlyingPetBrain.pet.AddInterestObject(this);
            }
        }
    }

    protected void OnTriggerExit(Collider coll)
    {
        var comp = coll.GetComponent<CraftingIngredient>();
        if (!comp)
            return;

        itemsDirty = true;
        currentTriggerObjects.Remove(comp);

        // Interest is dropped only from IDLE; in the cooking states it stays registered.
        if (currentTriggerObjects.Count == 0 && stateMachine.state == CraftingStates.IDLE && addedInterest)
        {
            addedInterest = false;
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }
    }

    /// <summary>
    /// Hands every untaken product back to the player: an AutoPickupOffGround component collects it
    /// if one is present, otherwise the product goes straight to the backpack. It also lowers the
    /// tray and disables the basket collider that FinishState enabled.
    /// </summary>
    void ReturnProducts()
    {
        cookerAnim.SetBool("trayup", false);
        for (int ppoIter = 0; ppoIter < currentProductList.Count; ppoIter++)
        {
            if (currentProductList[ppoIter] != null && currentProductList[ppoIter].Held == false)
            {
                var autoPickupComp = currentProductList[ppoIter].GetComponent<AutoPickupOffGround>();
                if (autoPickupComp)
                    autoPickupComp.ForceAutoPickup();
                else
                    currentProductList[ppoIter].OnBackpack();
            }
        }
        currentProductList.Clear();
        if (basketCollider)
            basketCollider.enabled = false;
    }

    /// <summary>
    /// Receives the player's crafting hand trigger, which OpenInventory passes to the inventory UI.
    /// From INACTIVE it starts IDLE, immobilizes the player, blocks panels and starts the opening
    /// timer; from IDLE it opens the inventory at once. In every state it hides the hint, returns
    /// leftover products and enables ticking.
    /// </summary>
    public void Open(PlayerHandTriggerCrafting craftingTrigger)
    {
        this.craftingTrigger = craftingTrigger;

        if (stateMachine.state == CraftingStates.INACTIVE)
        {
            stateMachine.SetState(CraftingStates.IDLE);
            PlayerTeleport.AddImmobilizingObject(this, false);
            DisableInventory();
            openingTimer.Set(openingTime);
        }
        else if(stateMachine.state == CraftingStates.IDLE)
        {
            OpenInventory();
        }
        // Disable interact hint if bound.
        if(interactHint != null)
        {
            interactHint.gameObject.SetActive(false);
        }

        ReturnProducts();
        enabled = true;
    }

    /// <summary>
    /// Crafting mode is set on every call, but the rest runs only while the inventory is closed.
    /// Clearing the opening timer stops IdleState's wait, the panel block and the player
    /// immobilization are lifted, and the UI opens anchored to rootUIAnchor when one is set.
    /// </summary>
    private void OpenInventory()
    {
        PlayerInventoryUI.instance.SetCraftingMode(true, InventoryItem.InventoryItemType.INGREDIENT);
        if (!PlayerInventoryUI.instance.IsOpen)
        {
            openingTimer.Clear();
            UndisableInventory();
            PlayerTeleport.RemoveImmobilizingObject(this);
            PlayerInventoryUI.instance.OpenInWorldInteractionMode(craftingTrigger, rootUIAnchor != null);
            if (rootUIAnchor)
            {
                PlayerInventoryUI.instance.myRoot.SetWorldAnchor(rootUIAnchor);
            }
        }
    }

    /// <summary>
    /// Unblocks panels and restores the hint even when the station is already INACTIVE. Otherwise
    /// it resets to INACTIVE, sends each remaining ingredient and untaken product back to the
    /// player, releases the player and disables ticking.
    /// </summary>
    private void Close()
    {
        UndisableInventory();
        // Enable interact hint when done cooking if bound.
        if (interactHint != null)
        {
            interactHint.gameObject.SetActive(true);
        }
        if (stateMachine.state == CraftingStates.INACTIVE)
            return;
        stateMachine.SetState(CraftingStates.INACTIVE);
        for(int itemIter = 0; itemIter < currentTriggerObjects.Count; itemIter++)
        {
            if (currentTriggerObjects[itemIter] != null)
            {
                var autoPickupComp = currentTriggerObjects[itemIter].GetComponent<AutoPickupOffGround>();
                if (autoPickupComp)
                    autoPickupComp.ForceAutoPickup();
                else
                    currentTriggerObjects[itemIter].myPpo.OnBackpack();
            }
        }
        ReturnProducts();
        PlayerTeleport.RemoveImmobilizingObject(this);
        currentTriggerObjects.Clear();
        enabled = false;
    }

    private void DisableInventory()
    {
        if (disabledInventory)
            return;
        disabledInventory = true;
        PanelUIRoot.AddDisabler(this);
    }

    private void UndisableInventory()
    {
        if (!disabledInventory)
            return;
        disabledInventory = false;
        PanelUIRoot.RemoveDisabler(this);
    }

    protected void Update()
    {
        stateMachine.Tick();
    }

    public Transform GetIngredientSpawn()
    {
        // Random.Range with int arguments excludes the maximum, so the index runs from 0 to Length
        // - 1.
        return ingredientSpawnLocations[UnityEngine.Random.Range(0, ingredientSpawnLocations.Length)];

    }
    public Transform GetRecipeZoomLocation()
    {
        return recipeZoomLocation;
    }

    private void NotifyBirdStartCook()
    {
        // Plays the recipe's pet trigger only when the recipe names one and the pet is sitting on
        // this station's landing target.
        if(cookingRecipe && string.IsNullOrEmpty(cookingRecipe.BirdStartCookAnim) == false && birdLandingTarget && FlyingPetBrain.pet.LandedAt == birdLandingTarget.transform)
        {
            FlyingPetBrain.pet.Anim.SetTrigger(cookingRecipe.BirdStartCookAnim);
        }
    }

    private void NotifyBirdFinishCook()
    {
        if (cookingRecipe && string.IsNullOrEmpty(cookingRecipe.BirdFinishCookAnim) == false && birdLandingTarget && FlyingPetBrain.pet.LandedAt == birdLandingTarget.transform)
        {
            FlyingPetBrain.pet.Anim.SetTrigger(cookingRecipe.BirdFinishCookAnim);
        }
    }

    /// <summary>
    /// Drops destroyed or held products and destroyed ingredients, then reports whether anything
    /// untaken is still at the station, meaning an unheld product or an unheld ingredient. Held
    /// ingredients stay in the list but do not count. IdleState closes the station when this
    /// returns false.
    /// </summary>
    bool FixupLists()
    {
        bool anyItems = false;
        // Walks backwards so that removing the current index never skips an entry that has not
        // been visited yet.
        for (int prodIter = currentProductList.Count - 1; prodIter >= 0; prodIter--)
        {
            if (currentProductList[prodIter] == null || currentProductList[prodIter].Held == true)
                currentProductList.RemoveSwapAt(prodIter);
            else
                anyItems = true;
        }
        for (int triggIter = currentTriggerObjects.Count - 1; triggIter >= 0; triggIter--)
        {
            if (currentTriggerObjects[triggIter] == null)
                currentTriggerObjects.RemoveSwapAt(triggIter);
            else if (currentTriggerObjects[triggIter].myPpo.Held == false)
                anyItems = true;
        }
        return anyItems;
    }

    /// <summary>
    /// Pairs a recipe with its own ingredient array of the same length, so edits to that array
    /// leave recipe.ingredients untouched; Reset copies the recipe's entries back over it.
    /// </summary>
    private struct RecipeScratchData
    {
        public CraftingRecipe recipe;
        public CraftingRecipe.Ingredient[] ingredients;
        public RecipeScratchData(CraftingRecipe _recipe)
        {
            recipe = _recipe;
            ingredients = new CraftingRecipe.Ingredient[recipe.ingredients.Length];
            recipe.ingredients.CopyTo(ingredients, 0);
        }
        public void Reset()
        {
            recipe.ingredients.CopyTo(ingredients, 0);
        }
    }

    class InactiveState : OLBehaviorState<CraftingStates, CraftingTriggerArea>
    {
        public InactiveState(CraftingTriggerArea myBehavior)
            : base(CraftingStates.INACTIVE, myBehavior)
        {

        }

        /// <summary>
        /// Entering clears both cooker flags, and leaving sets 'using', so the cooker shows as in
        /// use from IDLE through FINISH.
        /// </summary>
        public override void OnStateEnter()
        {
            base.OnStateEnter();
            myBehavior.cookerAnim.SetBool("using", false);
            myBehavior.cookerAnim.SetBool("trayup", false);
        }

        public override void OnStateExit(CraftingStates nextState)
        {
            base.OnStateExit(nextState);
            myBehavior.cookerAnim.SetBool("using", true);
        }
    }

    class IdleState : OLBehaviorState<CraftingStates, CraftingTriggerArea>
    {
        public IdleState(CraftingTriggerArea myBehavior)
            : base(CraftingStates.IDLE, myBehavior)
        {

        }
        public override void OnStateEnter()
        {
            // Forces a recipe check on the next tick, including after an abort from PREP or the
            // end of FINISH.
            myBehavior.itemsDirty = true;
        }
        public override void OnTick()
        {
            base.OnTick();


            // While the opening timer runs, the close check is skipped, so the player is not
            // turned away before the inventory opens.
            if (myBehavior.openingTimer.IsSet)
            {
                if (myBehavior.openingTimer.finished)
                {
                    myBehavior.OpenInventory();
                }
            }
            else if (PlayerInventoryUI.instance.myRoot.IsOpen == false || myBehavior.atStation == false)
            {
                // With the inventory closed or the player gone, the station closes if the player
                // left or nothing untaken remains. If the player is present and items are still
                // waiting, it stays idle.
                if (!myBehavior.FixupLists() || !myBehavior.atStation)
                {
                    myBehavior.Close();
                    return;
                }
            }

            // Prunes destroyed ingredients and ones whose collider was disabled. If any ingredient
            // is being held, the tick ends here without matching and without clearing itemsDirty,
            // so matching waits until it is released.
            for (int itemIter = myBehavior.currentTriggerObjects.Count - 1; itemIter >= 0; itemIter--)
            {
                var item = myBehavior.currentTriggerObjects[itemIter];
                if (item == null)
                {
                    myBehavior.currentTriggerObjects.RemoveSwapAt(itemIter);
                    myBehavior.itemsDirty = true;
                }
                else if (item.GetComponent<Collider>().enabled == false)
                {
                    myBehavior.currentTriggerObjects.RemoveSwapAt(itemIter);
                    myBehavior.itemsDirty = true;
                }
                else if (item.myPpo != null && item.myPpo.holder != null)
                    return;
            }

            if (myBehavior.currentTriggerObjects.Count == 0)
                return;

            if(myBehavior.itemsDirty) 
            {
                // On a match the recipe is stored and PREP starts; the return skips clearing
                // itemsDirty.
                for (int iter = 0; iter < myBehavior.validRecipes.Length; iter++)
                {
                    if (myBehavior.validRecipes[iter].Matches(myBehavior.currentTriggerObjects) == true)
                    {
                        myBehavior.cookingRecipe = myBehavior.validRecipes[iter];
                        myMachine.SetState(CraftingStates.PREP);
                        return;
                    }
                }
            }
            // With no match, the same set is not tested again until an ingredient is added,
            // removed or pruned.
            myBehavior.itemsDirty = false;
        }
    }

    class PrepState : OLBehaviorState<CraftingStates, CraftingTriggerArea>
    {
        SimpleTimer timer;

        public PrepState(CraftingTriggerArea myBehavior)
            : base(CraftingStates.PREP, myBehavior)
        {

        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // Ingredients stay removable for prepTime seconds before they are checked and
            // consumed.
            timer.Set(myBehavior.prepTime);
            myBehavior.itemsDirty = true;
        }

        public override void OnTick()
        {
            base.OnTick();
            if (timer.finished)
            {
                // At the end of prep, any ingredient in someone's hand aborts back to IDLE and
                // plays the abort animation.
                for (int ppoIter = 0; ppoIter < myBehavior.currentTriggerObjects.Count; ppoIter++)
                {
                    var ppo = myBehavior.currentTriggerObjects[ppoIter];
                    if (ppo.myPpo.holder != null)
                    {
                        myMachine.SetState(CraftingStates.IDLE);
                        myBehavior.cookerAnim.SetTrigger("cookabort");
                        return;
                    }
                }
                // verify the recipe again
                if(myBehavior.cookingRecipe.Matches(myBehavior.currentTriggerObjects))
                {
                    // Ingredients are consumed and the list is emptied before COOK, so later
                    // states and Close find no ingredients to return.
                    for(int iter = 0; iter < myBehavior.currentTriggerObjects.Count; iter++)
                    {
                        myBehavior.currentTriggerObjects[iter].Consume();
                    }
                    myBehavior.currentTriggerObjects.Clear();
                    myMachine.SetState(CraftingStates.COOK);
                }
                else
                {
                    // The set changed during prep and no longer fits the chosen recipe; IDLE tests
                    // all recipes again.
                    myMachine.SetState(CraftingStates.IDLE);
                    myBehavior.cookerAnim.SetTrigger("cookabort");
                }
            }
        }
    }

    class CookState : OLBehaviorState<CraftingStates, CraftingTriggerArea>
    {
        SimpleTimer timer;

        public CookState(CraftingTriggerArea myBehavior)
            : base(CraftingStates.COOK, myBehavior)
        {

        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            timer.Set(myBehavior.cookTime);
            myBehavior.cookerAnim.SetTrigger("cookstart");
            // In gamepad mode the inventory is closed and panels are blocked for the cook;
            // FinishState's exit lifts the block.
            if (VRModeManager.instance.GamepadMode)
            {
                PlayerInventoryUI.instance.Close(false);
                myBehavior.DisableInventory();
            }
            myBehavior.NotifyBirdStartCook();
            myBehavior.cookerAnim.SetBool("trayup", true);
        }

        public override void OnTick()
        {
            base.OnTick();
            if (timer.finished)
            {
                myMachine.SetState(CraftingStates.FINISH);
            }
        }
    }

    class FinishState : OLBehaviorState<CraftingStates, CraftingTriggerArea>
    {
        SimpleTimer timer;
        int productIndex;

        public FinishState(CraftingTriggerArea myBehavior)
            : base(CraftingStates.FINISH, myBehavior)
        {

        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            productIndex = 0;
            // Each spawn waits spawnInterval, so the first product appears one interval after
            // entering.
            timer.Set(myBehavior.spawnInterval);
            if (myBehavior.finishCookEvent != null)
                myBehavior.finishCookEvent.Invoke();

            myBehavior.cookerAnim.SetTrigger("cookfinish");
            myBehavior.NotifyBirdFinishCook();

            // The basket collider stays on until ReturnProducts disables it.
            if (myBehavior.basketCollider)
                myBehavior.basketCollider.enabled = true;
        }

        public override void OnStateExit(CraftingStates nextState)
        {
            base.OnStateExit(nextState);

            // Leaving FINISH, whatever the next state, lifts the gamepad-mode panel block and
            // grants one recipe card and the recipe's trophy.
            myBehavior.UndisableInventory();

            PlayerInventory.instance.AddItem(myBehavior.cookingRecipe.RecipeCardPrefab, 1, true);
            TrophyManager.AwardTrophy(myBehavior.cookingRecipe.Trophy);        }

        public override void OnTick()
        {
            base.OnTick();
            if (timer.finished)
            {
                if(productIndex >= myBehavior.cookingRecipe.products.Length)
                {
                    myMachine.SetState(CraftingStates.IDLE);
                }
                else
                {
                    // Spawned products are parented to the spawn point and tracked, so
                    // ReturnProducts and FixupLists can deal with them later.
                    var inst = UnityEngine.Object.Instantiate(myBehavior.cookingRecipe.products[productIndex].gameObject, 
                                                              myBehavior.resultSpawnLocation.position,
                                                              myBehavior.resultSpawnLocation.rotation,
                                                              myBehavior.resultSpawnLocation);
                    myBehavior.currentProductList.Add(inst.GetComponent<PlayerPickupableObject>());
                    productIndex++;
                    if (productIndex >= myBehavior.cookingRecipe.products.Length)
                    {
                        // The last wait makes the whole phase last finishTime. For example, with
                        // spawnInterval 0.5, three products and finishTime 3, products spawn at
                        // 0.5, 1.0 and 1.5 seconds, then the timer is set to 3 - 0.5 * 3 = 1.5, so
                        // IDLE starts at 3 seconds.
                        timer.Set(myBehavior.finishTime - (myBehavior.spawnInterval * productIndex));
                    }
                    else
                    {
                        timer.Set(myBehavior.spawnInterval);
                    }
                }
            }
        }
    }
}
