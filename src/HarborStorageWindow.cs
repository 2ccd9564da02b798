/*
 * Shows a harbor's stored amount per item and its container count against capacity, one UI row per
 * child of listParent. Initialize must run first: it binds the harbor, labels each row from the
 * orders window's item at the same index and sets the title language; until then Update does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameManagerClasses;

public class HarborStorageWindow : MonoBehaviour
{
    public ShipOrdersWindow ordersWindow;
    public Transform listParent;

    public Text containerCountTitle;
    public Text containerCount;

    Porto porto;
    // Start is called before the first frame update
    void Start()
    {

    }

    ShipItem_PrefabData[] itemList;
    public void Initialize(Porto harbor)
    {
        porto = harbor;

        if (itemList == null)
        {
            itemList = new ShipItem_PrefabData[listParent.childCount];
        }

        for (int i = 0; i < listParent.childCount; i++)
        {
            itemList[i] = listParent.GetChild(i).GetComponent<ShipItem_PrefabData>();
            itemList[i].title.text = ordersWindow.shipItems[i].GetName();
            itemList[i].icon.sprite = ordersWindow.shipItems[i].icon;
        }

        if(GameManager.language == SystemLanguage.Spanish)
        {
            containerCountTitle.text = "Contenedores";
        }
        else
        {
            containerCountTitle.text = "Containers";
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (porto == null) return;

        // Row i shows storage slot i, so listParent needs at least as many children as storage has
        // entries.
        for (int i = 0; i < porto.storage.Length; i++)
        {
            itemList[i].value.text = FormatCurrency(porto.storage[i]);
        }

        containerCount.text = porto.GetCurrentContainerCount() + " / " + porto.GetHarborMaxCapacity();
    }
}
