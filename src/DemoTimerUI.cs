/*
 * Holds an inspector-assigned TextMeshPro reference and defines no behaviour.
 */
using TMPro;
using UnityEngine;

public class DemoTimerUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro textMesh;
}
