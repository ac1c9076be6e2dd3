/*
 * Shows an item's sell price, or a sold-out marker in its place, by toggling the price text, the
 * marker and its own GameObject; a cost of zero hides the whole element.
 */
using UnityEngine;
using TMPro;
public class InventoryUISellValueElement : MonoBehaviour
{
    [SerializeField]
    protected TextMeshPro textMesh;
    [SerializeField]
    protected GameObject soldOutElement;
    private int lastCost;

    public void Show(int cost) {
        soldOutElement.SetActive(false);
        if(cost == 0) {
            gameObject.SetActive(false);
        } else {
            textMesh.gameObject.SetActive(true);
            // Unchanged costs skip rebuilding the text.
            if(cost != lastCost) {
                lastCost = cost;
                textMesh.text = cost.ToString();
            }
            gameObject.SetActive(true);
        }
    }
    public void ShowSoldOut() {
        gameObject.SetActive(true);
        soldOutElement.SetActive(true);
        textMesh.gameObject.SetActive(false);
    }

    public void Hide() {

        gameObject.SetActive(false);
    }

}
