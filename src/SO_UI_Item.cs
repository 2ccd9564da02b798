/*
 * Shows one shop entry's name, description, price text, image and locked state, and asks the
 * parent's SO_UI_Root to buy the entry at index when a pointer is released without dragging. Awake
 * caches the Button that both UpdateUi overloads enable or disable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SO_UI_Item : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public int index;
    public Image Image;
    public Text Name;
    public Text Description;
    public Text Price;
    public GameObject Locked;
    [HideInInspector]
    public Button button;
    [HideInInspector]
    public float price;
    public void UpdateUi(string name, string description, float price, Sprite image, bool locked)
    {
        this.price = price;
        Name.text = name;
        Description.text = description;
        Price.text = GameManagerClasses.FormatCurrency(price);
        Image.sprite = image;
        Locked.SetActive(locked);
        button.enabled = !locked;
    }
    /// <summary>
    /// Leaves the stored price, price text and image unchanged.
    /// </summary>
    public void UpdateUi(string name, string description, bool locked)
    {
        Name.text = name;
        Description.text = description;
        Locked.SetActive(locked);
        button.enabled = !locked;
    }
    void Awake()
    {
        // UpdateUi writes to button, so this must run first.
        button = GetComponent<Button>();
    }
    void Update()
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release that ends a drag does not trigger a purchase.
        if(!eventData.dragging) 
        {
            try
            {
                transform.parent.GetComponent<SO_UI_Root>().PurchaseItem(index);
            } catch {}
        }
    }
}
