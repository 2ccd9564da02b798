/*
 * Runs a harbor shipping-order panel whose view is chosen every frame from
 * Porto.globalShippingTimeInfo. With no time left it shows a buy view, where rows built from
 * shipItems set container counts. While a shipment is timed it shows a progress view with a moving
 * ship icon, a timer and a refund. Initialize builds the buy rows and wires the buttons, and
 * Update calls it again when the timer ends. currentValues holds the per-item counts for both
 * views and is overwritten from porto.GetCurrentShipping() whenever that is non-null.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShipOrdersWindow : MonoBehaviour
{
    public GameObject progressWindow;
    public GameObject buyWindow;

    [Header("Info")]
    public Text[] infoTitles;
    public Text[] infoValues;
    public Button ConfirmButton;
    public Button ResetButton;

    [Header("Items")]
    public Transform container;
    public GameObject uiPrefab;
    public ShipItem[] shipItems;

    [Header("Progress Window")]
    public Button refundButton;
    public Text[] prgInfoTitles;
    public Text[] prgInfoValues;
    public Image fillTimer;
    public Transform prgContainer;
    public GameObject prgPrefab;
    public RectTransform shipIcon;
    public Vector2 targetPos;
    public Vector2 startPos;
    private float refundValue;

    [Header("Lock Screen")]
    public GameObject lockScreen;
    public Image lockScreenFillImage;

    private float remainingTime;
    private Porto porto;
    private int[] currentValues;
    private int lang;

    /// <summary>
    /// Update runs before Initialize has set porto, so porto must be assigned before this
    /// component is enabled.
    /// </summary>
    private void Update()
    {
        // Runs first so the progress rows below list the shipment's counts rather than the buy
        // selection.
        CheckForActiveShip();

        remainingTime = Porto.globalShippingTimeInfo > 0 ? Porto.globalShippingTimeInfo : 0;

        if (remainingTime > 0)
        {
            // Rows are rebuilt only when the container is empty: one row per item with a nonzero
            // count, with no change callback.
            if (prgContainer.childCount == 0)
            {
                for(int i = 0; i < currentValues.Length; i++)
                {
                    if(currentValues[i] > 0)
                    {
                        ShipItem_PrefabData row = Instantiate(prgPrefab, prgContainer).GetComponent<ShipItem_PrefabData>();
                        row.Startup(shipItems[i].GetName(), shipItems[i].icon, null);
                        row.value.text = GameManagerClasses.FormatCurrency(currentValues[i]);
                    }
                }
            }

            // On a shipment's first frame, Clean also destroys the rows just built. Destroy takes
            // effect at frame end, so the next frame finds prgContainer empty and rebuilds the
            // rows from the refreshed currentValues.
            if(!progressWindow.activeSelf)
            {
                progressWindow.SetActive(true);
                buyWindow.SetActive(false);
                currentValues = porto.GetCurrentShipping();
                prgInfoValues[1].text = Porto.GetContainersCount(currentValues).ToString();
                Clean();
            }


            // t is the share of the whole trip (start phase plus travel) still left, e.g. 270 s of
            // 60 + 240 gives 0.9. The icon slides from startPos at t = 1 to targetPos at t = 0.
            float t = remainingTime / (porto.GetShipStartTime() + porto.GetShipRealTripTime());
            shipIcon.anchoredPosition = Vector2.Lerp(targetPos, startPos, t);

            prgInfoValues[0].text = GameManagerClasses.FormatTime(TimeSpan.FromSeconds(remainingTime));
            fillTimer.fillAmount = t;

            // Refund is offered only while more than 1 s of the start phase remains. It pays the
            // unused share of that phase times the price, so 270 s left with a 60 s start and a
            // 240 s trip refunds 30 / 60, half the price.
            if((remainingTime - porto.GetShipRealTripTime()) <= 1f)
            {
                refundButton.gameObject.SetActive(false);
            }
            else
            {
                refundValue = ((remainingTime - porto.GetShipRealTripTime()) / porto.GetShipStartTime()) * porto.GetCurrentShippingPrice();
                prgInfoValues[2].text = GameManagerClasses.FormatCurrency((int)refundValue);
                refundButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if(!buyWindow.activeSelf)
            {
                buyWindow.SetActive(true);
                progressWindow.SetActive(false);
                shipIcon.anchoredPosition = new Vector2(-235, shipIcon.anchoredPosition.y);
                Initialize(porto);
            }
        }

        // Covers the panel while no shipment is timed but the ship's first child is active; the
        // fill follows Navio's path progress only while it moves out.
        if(remainingTime <= 0 && porto.ship.transform.GetChild(0).gameObject.activeSelf)
        {
            lockScreen.SetActive(true);
            if(Navio.IsMovingOut())
            {
                lockScreenFillImage.fillAmount = ((float)Navio.GetCurrentPathProgress() / (float)Navio.GetCurrentPathMaxLength());
            }
            else
            {
                lockScreenFillImage.fillAmount = 0;
            }
        }
        else
        {
            lockScreen.SetActive(false);
        }

    }


    /// <summary>
    /// Rebuilds the buy view for p, with one row per shipItems entry whose change callback writes
    /// its count through CalculateShipPrices.
    /// </summary>
    public void Initialize(Porto p)
    {
        Clean();

        porto = p;
        Action reset = () => { return; };

        for (int i = 0; i < shipItems.Length; i++)
        {
            ShipItem_PrefabData row = Instantiate(uiPrefab, container).GetComponent<ShipItem_PrefabData>();
            // A copy of i, so each callback keeps its own index rather than the loop variable's
            // final value.
            int clone = i;

            // The Action each Startup returns is chained into reset, so the Reset button runs
            // every row's action.
            reset += row.Startup(shipItems[i].GetName(), shipItems[i].icon, (int currentValue) =>
            {
                CalculateShipPrices(clone, currentValue);
            });
        }

        // Fixed at four counts, and CalculateShipPrices and ConfirmOrder read shipItems[i] for
        // each one, so shipItems needs at least four entries.
        currentValues = new int[4];
        container.parent.GetComponent<ScrollRect>().enabled = false;
        container.transform.position.Set(0, 0, 0);
        container.parent.GetComponent<ScrollRect>().enabled = true;

        CalculateShipPrices(0, 0);

        reset += () =>
        {
            // A fresh array of the same length zeroes every count, and recalculating then
            // refreshes the texts.
            currentValues = new int[currentValues.Length];
            CalculateShipPrices(0, 0);
            GameManagerClasses.PlayButtonSound();
        };

        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(() =>
        {
            ConfirmOrder();
        });

        ResetButton.onClick.RemoveAllListeners();
        ResetButton.onClick.AddListener(() =>
        {
            reset();
        });

        CheckForActiveShip();

        // Picks the row of translations and prgTranslations: 0 for English and any other language,
        // 1 for Portuguese, 2 for Spanish.
        lang = 0;
        if(GameManager.language == SystemLanguage.Portuguese)
        {
            lang = 1;
        }
        else if(GameManager.language == SystemLanguage.Spanish)
        {
            lang = 2;
        }


        for(int i = 0; i < infoTitles.Length; i++)
        {
            infoTitles[i].text = translations[lang, i];
        }

        for(int i = 0; i < prgInfoTitles.Length; i++)
        {
            prgInfoTitles[i].text = prgTranslations[lang, i];
        }

        refundButton.onClick.RemoveAllListeners();
        refundButton.onClick.AddListener(RefundButton);

    }

    /// <summary>
    /// Clearing remainingTime and cancelling before paying keeps the next Update from showing the
    /// refund again.
    /// </summary>
    private void RefundButton()
    {
        GameManagerClasses.PlayMoneySound();
        remainingTime = 0;
        porto.CancelShipping();
        GameManagerClasses.AddMoney(refundValue);
    }

    /// <summary>
    /// Overwrites only when a shipment exists, so with none the player's buy selection is kept.
    /// </summary>
    void CheckForActiveShip()
    {
        if (porto.GetCurrentShipping() != null)
        {
            currentValues = porto.GetCurrentShipping();
        }
    }

    /// <summary>
    /// Checks run in this order, and any failure returns silently after the click sound: nothing
    /// selected; harbor capacity exceeded (40 stored of 50 plus 12 selected gives 52, refused);
    /// price above GameManager.Money; or more than 27 containers in one shipment.
    /// </summary>
    void ConfirmOrder()
    {
        GameManagerClasses.PlayButtonSound();
        int currentValueTotal = Porto.GetContainersCount(currentValues);
        int containersAdded = porto.GetCurrentContainerCount() + currentValueTotal;

        if (currentValueTotal == 0)
            return;

        if (containersAdded > porto.GetHarborMaxCapacity())
            return;

        int totalValue = 0;
        for (int i = 0; i < currentValues.Length; i++)
            totalValue += shipItems[i].price * currentValues[i];

        if (totalValue > GameManager.Money)
            return;

        if (currentValueTotal > 27)
            return;

        porto.SucessSold(currentValueTotal, currentValues, totalValue);
        GameManagerClasses.RemoveMoney(totalValue);

        // Clears the selection as a Reset click would, then CheckForActiveShip loads the new
        // shipment's counts.
        ResetButton.onClick.Invoke();
        CheckForActiveShip();
    }

    /// <summary>
    /// Destroy is deferred to frame end, so childCount stays fixed while these loops walk children
    /// by index.
    /// </summary>
    void Clean()
    {
        for (int i = 0; i < container.childCount; i++)
            Destroy(container.GetChild(i).gameObject);

        for (int i = 0; i < prgContainer.childCount; i++)
            Destroy(prgContainer.GetChild(i).gameObject);
    }

    /// <summary>
    /// Stores one row's count, then refreshes the info texts. Warehouse load against capacity and
    /// shipment size against 27 each turn red when over. The total price follows, e.g. prices 100
    /// and 250 with counts 2 and 1 give 450.
    /// </summary>
    void CalculateShipPrices(int itemIndex, int currentValue)
    {
        currentValues[itemIndex] = currentValue;
        int currentValueTotal = Porto.GetContainersCount(currentValues);
        int containersAdded = porto.GetCurrentContainerCount() + currentValueTotal;

        if (containersAdded > porto.GetHarborMaxCapacity())
        {
            infoValues[0].text = "<color=#FF0000>" + containersAdded.ToString() + " / " + porto.GetHarborMaxCapacity().ToString() + "</color>";
        }
        else
        {
            infoValues[0].text = containersAdded.ToString() + " / " + porto.GetHarborMaxCapacity().ToString();
        }

        if (currentValueTotal > 27)
        {
            infoValues[1].text = "<color=#FF0000>" + currentValueTotal.ToString() + " / 27</color>";
        }
        else
        {
            infoValues[1].text = currentValueTotal.ToString() + " / 27";
        }

        int totalValue = 0;
        for (int i = 0; i < currentValues.Length; i++)
            totalValue += shipItems[i].price * currentValues[i];

        infoValues[2].text = GameManagerClasses.FormatCurrency(totalValue);
    }

    private static string[,] translations = new string[3, 3] {
        { "Warehouse", "Limit", "Total"},
        { "Depósito", "Limite", "Total"},
        { "Almacén", "Límite", "Total"}
    };
    private static string[,] prgTranslations = new string[3, 3]
    {
        { "Time left", "Containers", "Refund"},
        { "Tempo restante", "Containers", "Reembolsar"  },
        { "Tiempo restante", "Contenedores", "Reembolsar"  }
    };

    /// <summary>
    /// One orderable item; its index in shipItems matches its index in currentValues.
    /// </summary>
    [System.Serializable]
    public class ShipItem
    {
        public string name_pt;
        public string name_es;
        public string name_en;
        public Sprite icon;
        public int price;

        /// <summary>
        /// Falls back to the English name for every language other than Portuguese and Spanish.
        /// </summary>
        public string GetName()
        {
            if(GameManager.language == SystemLanguage.Portuguese)
            {
                return name_pt;
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                return name_es;
            }
            else
            {
                return name_en;
            }
        }
    }
}
