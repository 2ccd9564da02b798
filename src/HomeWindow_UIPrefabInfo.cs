/*
 * Holds references to the text, images and sub-windows of one home-window item, plus a button type
 * that is set from code.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeWindow_UIPrefabInfo : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Image Background;
    public Image IconBackground;
    public Image Icon;
    public GameObject MoneyWindow;
    public GameObject ResearchWindow;

    [HideInInspector]
    public UIHomeWindow.Items buttonType;
}
