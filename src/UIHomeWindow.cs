/*
 * Builds a building's action buttons from one enabled flag per Items value, and lets callers
 * relabel, price or wire each button later by that value. instances holds the buttons from the
 * last Initialize. Each TryUpdate method acts on the first match and returns false when that item
 * was not enabled. Update shows an energy building's missing health in fillImage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIHomeWindow : MonoBehaviour
{
    public enum Items
    {
        /// <summary>
        /// Each value indexes buttons and enabledItens; Length equals the number of items before
        /// it.
        /// </summary>
        Move, Repair, Destroy, SellElectricity, TravelToOtherMap, WindSpeed, AddWaterWheel, Length
    }

    [System.Serializable]
    public class Buttons
    {
        public Sprite icon;
        public Color icon_Color;
        public Color icon_BackgroundColor;
        public TextData textData;
        public Color backgroundColor;
    }

    /// <summary>
    /// Index 0 of each language array is the title, and index 1 is the description.
    /// </summary>
    [System.Serializable]
    public class TextData
    {
        public string[] EN_Text;
        public string[] PT_Text;
        public string[] ES_Text;
    }

    public Transform container;
    public Image fillImage;
    public GameObject buttonPrefab;
    public Buttons[] buttons;

    private PObject_Base building;
    private List<HomeWindow_UIPrefabInfo> instances = new List<HomeWindow_UIPrefabInfo>();

    private void Update()
    {
        if(GameManagerClasses.IsEqualOrSubClass(building, typeof(GenericEnergyTechnology)))
        {
            // Health 75 gives a fill of 0.25; any other building shows an empty fill.
            fillImage.fillAmount = (100f - (building as GenericEnergyTechnology).GetHealth()) / 100f;
        }
        else
        {
            fillImage.fillAmount = 0;
        }
    }

    public void Initialize(bool[] enabledItens, PObject_Base obj)
    {
        building = obj;
        // Old rows are only destroyed at frame end, so clearing instances first keeps later
        // updates aimed at the new buttons alone.
        instances.Clear();

        for(int i = 0; i < container.childCount; i++)
        {
            Destroy(container.GetChild(i).gameObject);
        }

        // Position i is both the Items value and the buttons index, so buttons must be at least as
        // long as enabledItens.
        for(int i = 0; i < enabledItens.Length; i++)
        {
            if (!enabledItens[i])
                continue;

            HomeWindow_UIPrefabInfo info = Instantiate(buttonPrefab, container)
                .GetComponent<HomeWindow_UIPrefabInfo>();

            info.Icon.sprite = buttons[i].icon;
            info.Icon.color = buttons[i].icon_Color;
            info.IconBackground.color = buttons[i].icon_BackgroundColor;
            info.Background.color = buttons[i].backgroundColor;

            info.buttonType = (Items)i;
            info.Title.text = GetButtonTitle((Items)i);
            info.Description.text = GetButtonDesc((Items)i);
            instances.Add(info);
        }
    }

    public string GetButtonTitle(Items item)
    {
        int index = (int)item;

        // Spanish and Portuguese use their own arrays; every other language uses English.
        if (GameManager.language == SystemLanguage.Spanish)
        {
            return buttons[index].textData.ES_Text[0];
        }
        else if(GameManager.language == SystemLanguage.Portuguese)
        {
            return buttons[index].textData.PT_Text[0];
        }
        else
        {
            return buttons[index].textData.EN_Text[0];
        }
    }

    public string GetButtonDesc(Items item)
    {
        int index = (int)item;

        if (GameManager.language == SystemLanguage.Spanish)
        {
            return buttons[index].textData.ES_Text[1];
        }
        else if (GameManager.language == SystemLanguage.Portuguese)
        {
            return buttons[index].textData.PT_Text[1];
        }
        else
        {
            return buttons[index].textData.EN_Text[1];
        }
    }

    /// <summary>
    /// Shows the plain description and hides both cost panels.
    /// </summary>
    public bool TryUpdateButtonInfo(Items buttonType, string Title, string Description)
    {
        foreach(HomeWindow_UIPrefabInfo info in instances)
        {
            if(info.buttonType == buttonType)
            {
                info.Title.text = Title;
                info.Description.text = Description;
                info.Description.gameObject.SetActive(true);

                info.ResearchWindow.SetActive(false);
                info.MoneyWindow.SetActive(false);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hides the description and writes Description into the Money or Research panel; any other
    /// currency leaves the panels as they were.
    /// </summary>
    public bool TryUpdateButtonInfo(Items buttonType, string Title, string Description, GameManager.Currency currency)
    {
        foreach (HomeWindow_UIPrefabInfo info in instances)
        {
            if (info.buttonType == buttonType)
            {
                info.Title.text = Title;
                info.Description.gameObject.SetActive(false);

                if(currency == GameManager.Currency.Money)
                {
                    info.ResearchWindow.SetActive(false);
                    info.MoneyWindow.SetActive(true);
                    info.MoneyWindow.GetComponentInChildren<Text>().text = Description;
                }
                else if(currency == GameManager.Currency.Research)
                {
                    info.MoneyWindow.SetActive(false);
                    info.ResearchWindow.SetActive(true);
                    info.ResearchWindow.GetComponentInChildren<Text>().text = Description;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Replaces every listener on the button's own Button component, so only the latest action runs
    /// on click.
    /// </summary>
    public bool TryUpdateButtonAction(Items buttonType, Action action)
    {
        foreach (HomeWindow_UIPrefabInfo info in instances)
        {
            if (info.buttonType == buttonType)
            {
                Button btn = info.GetComponent<Button>();
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => { action(); });

                return true;
            }
        }

        return false;
    }
}
