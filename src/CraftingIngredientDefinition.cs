/*
 * Empty asset whose instances serve as ingredient identities for IsA checks.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Ingredient", menuName = "Crafting/Ingredient")]
public class CraftingIngredientDefinition : ScriptableObject
{
}
