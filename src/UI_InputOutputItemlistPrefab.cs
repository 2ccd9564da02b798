/*
 * Holds references to a list item's title, description, background and icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_InputOutputItemlistPrefab : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Image Background;
    public Image Icon;
}
