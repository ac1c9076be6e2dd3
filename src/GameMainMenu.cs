/*
 * Declares an empty behaviour with no fields or methods.
 */
using UnityEngine;
using TMPro;

public class GameMainMenu : MonoBehaviour
{
}
