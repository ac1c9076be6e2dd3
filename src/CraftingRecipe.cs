/*
 * Describes a recipe asset: required ingredient definitions with exact counts, the products, bird
 * cooking animation names, a recipe card and a trophy value, plus a test of whether a set of
 * inputs fits it exactly.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Recipe", menuName = "Crafting/Recipe")]
public class CraftingRecipe : ScriptableObject
{
    [System.Serializable]
    public struct Ingredient
    {
        [SerializeField]
        public CraftingIngredientDefinition ingredient;
        [SerializeField]
        public int count;
    }

    [SerializeField]public Ingredient[] ingredients;

    [SerializeField] public PlayerPickupableObject[] products;

    [SerializeField] protected string birdStartCookAnim;

    [SerializeField] protected string birdFinishCookAnim;

    [SerializeField] protected InventoryItem recipeCardPrefab;

    [SerializeField]
    protected TrophyManager.TrophyValues trophy;

    public string BirdStartCookAnim { get { return birdStartCookAnim; } }
    public string BirdFinishCookAnim { get { return birdFinishCookAnim; } }

    public InventoryItem RecipeCardPrefab { get { return recipeCardPrefab; } }

    public TrophyManager.TrophyValues Trophy { get { return trophy; } }

    /// <summary>
    /// Reorders the caller's list: matched items are swapped behind myEndcap so later lines cannot
    /// claim them, and true needs every count exact with no leftovers. E.g. [egg, flour, egg]
    /// against egg×2, flour×1: egg claims indices 2 and 0, leaving [flour, egg, egg] with endcap 1;
    /// flour then claims index 0, endcap 0, true.
    /// </summary>
    public bool Matches(List<CraftingIngredient> inputIngredients)
    {
        int myEndcap = inputIngredients.Count;
        for(int i = 0; i < ingredients.Length; i++)
        {
            int count = 0;
            for(int j = myEndcap - 1; j >= 0; j--)
            {
                var thisIng = inputIngredients[j];
                if(thisIng.IsA(ingredients[i].ingredient))
                {
                    count++;
                    myEndcap--;
                    if (myEndcap > 0)
                    {
                        var otherInd = inputIngredients[myEndcap];
                        inputIngredients[myEndcap] = inputIngredients[j];
                        inputIngredients[j] = otherInd;
                    }
                }
            }
            if(ingredients[i].count != count)
            {
                return false;
            }
        }
        return myEndcap == 0;
    }
}
