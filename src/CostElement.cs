/*
 * A floating cost label that starts hidden and shows a number on request. Each LateUpdate it
 * copies the main camera's rotation and keeps the offset from its parent that it had in Awake.
 */
using TMPro;
using UnityEngine;

public class CostElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro textMesh;

    Vector3 offset;

    public void Awake()
    {
        gameObject.SetActive(false);

        // The offset is captured in world space, so a rotating parent does not swing the label; it
        // keeps the same world displacement.
        offset = transform.position - transform.parent.position;
    }

    public void SetCost(int cost)
    {
        textMesh.text = cost.ToString();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if(Camera.main == null)
        {
            return;
        }

        // Skipped when there is no main camera, leaving the last pose in place.
        transform.rotation = Camera.main.transform.rotation;
        transform.position = transform.parent.position + offset;
    }
}
