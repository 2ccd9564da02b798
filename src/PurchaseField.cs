/*
 * Places a buy button over each unbought land plot and, on click, charges the plot's price, hides
 * its area and removes fences no other unbought plot still uses. Bought state lives in two bool
 * arrays, one read when the current map index is 1 and one otherwise, indexed like the button
 * children, Areas, Prices and Terrain. Awake builds buttons and arrays, but only on map 1;
 * Initialize swaps in a map's areas, prices and fences; Update positions and scales the buttons
 * while enabled. The arrays save and load as one byte per plot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseField : MonoBehaviour
{
    [HeaderAttribute("UI")]
    public Transform[] Areas;
    /// <summary>
    /// One per child of this object; child i's button buys plot i, so children must line up with
    /// Areas, Prices and Terrain.
    /// </summary>
    RectTransform[] rts;
    Vector2[] baseSize;
    float dist;
    bool[] purchasedTerrains;
    bool[] purchasedTerrains1;
    public int[] Prices;
    WindowManager windowManager;

    bool running = true;

    [HeaderAttribute("Purchase")]
    public int ConfirmationWindowIndex;
    public GameObject Money_UI;
    public GameObject Research_UI;
    Text money_text;
    /// <summary>
    /// -1 means no purchase is pending; ConfirmPurchase returns it to -1 after either outcome.
    /// </summary>
    int currentPurchase = -1;

    [HeaderAttribute("Fences")]
    public Fences[] Terrain;

    int currentMapIndex = -1;

    Notification notification;

    [Serializable]
    public class Fences
    {
        public GameObject[] Fence;
    }

    // Event that confirms selected purchase
    public void BuyTerrain(int id)
    {
        // Since ConfirmPurchase clears currentPurchase on both of its outcomes, this only skips an
        // id that is still pending.
        if(currentPurchase == id)
        {
            return;
        }
        currentPurchase = id;
        ConfirmPurchase();
    }

    // Clear all previous element (avoid to show in inventory window on next start)
    private void OnDisable()
    {
        // Hides every button; Unity also calls this when enabled is set to false, as
        // ConfirmPurchase and Initialize do.
        for(int i = 0; i < rts.Length; i++)
        {
            rts[i].gameObject.SetActive(false);
        }
    }

    public void ButtonEnable()
    {
        // Once enabled, Update shows the buttons of unbought plots on the next frame.
        enabled = !enabled;
    }

    // Confirm purchase
    public void ConfirmPurchase()
    {
        if(currentPurchase != -1)
        {
            // Not enough money cancels the pending purchase, so a later click on the same plot
            // tries again.
            if(GameManager.Money < Prices[currentPurchase])
            {
                string warning = "没有足够的钱";
                if(GameManager.language == SystemLanguage.Portuguese)
                {
                    warning = "Dinheiro insuficiente";
                }
                else if(GameManager.language == SystemLanguage.Spanish)
                {
                    warning = "Dinero insuficiente";
                }

                notification.DisplayNotification(warning, Notification.Type.Error);
                CancelPurchase();
                return;
            }

            // Map index 1 records into purchasedTerrains and any other map into
            // purchasedTerrains1, the same choice Update and RemoveFences make.
            if (GameManager.CurrentMapIndex == 1)
            {
                purchasedTerrains[currentPurchase] = true;
            }
            else
            {
                purchasedTerrains1[currentPurchase] = true;
            }

            Areas[currentPurchase].gameObject.SetActive(false);
            Debug.Log(currentPurchase);
            RemoveFences(currentPurchase);

            GameManagerClasses.RemoveMoney(Prices[currentPurchase]);

            // Disabling stops Update and, through OnDisable, hides all buttons after a purchase.
            enabled = false;
            CancelPurchase();
        }
    }

    // Cancel current purchase
    public void CancelPurchase()
    {
        if(currentPurchase != -1)
        {
            currentPurchase = -1;
        }
    }

    /// <summary>
    /// A fence of the bought plot is hidden only when no other unbought plot lists the same
    /// GameObject. Example: a fence shared by plots 0 and 2 stays after buying 0 while 2 is
    /// unbought, and goes when 2 is bought; n counts matching plots, at most once each because of
    /// the break.
    /// </summary>
    void RemoveFences(int fieldId)
    {
        for (int i = 0; i < Terrain[fieldId].Fence.Length; i++)
        {
            int n = 0;
            for(int u = 0; u < Terrain.Length; u++)
            {
                if (u == fieldId)
                    continue;

                for (int j = 0; j < Terrain[u].Fence.Length; j++)
                {
                    if((GameManager.CurrentMapIndex == 1 ? 
                        !purchasedTerrains[u] : !purchasedTerrains1[u]) &&
                        Terrain[u].Fence[j] == Terrain[fieldId].Fence[i])
                    {
                        n++;
                        break;
                    }
                }
            }

            if (n == 0)
            {
                Terrain[fieldId].Fence[i].SetActive(false);
            }
        }
    }

    void Start()
    {
        notification = FindObjectOfType<Notification>();
        windowManager = FindObjectOfType<WindowManager>();
    }

    public void Initialize(Fences[] fences, Transform[] areas, int[] prices)
    {
        // Captured once here; CheckAlreadyPurchasedFields uses this copy, while Update and
        // ConfirmPurchase read GameManager.CurrentMapIndex each time.
        currentMapIndex = GameManager.CurrentMapIndex;
        Terrain = fences;
        Areas = areas;
        Prices = prices;

        for (int i = 0; i < areas.Length; i++)
        {
            // rts needs at least areas.Length entries; a button shows when its plot is unbought in
            // the array for the captured map.
            rts[i].gameObject.SetActive((i >= areas.Length || currentMapIndex != 1) ? 
                !purchasedTerrains1[i] : !purchasedTerrains[i]);
            // The price labels follow this map's prices; bought plots' buttons are inactive.
            rts[i].GetChild(2).GetComponentsInChildren<Text>(true)[0].text = GameManagerClasses.FormatCurrency(prices[i]);
        }
        CheckAlreadyPurchasedFields();

        // The purchase arrays and button listeners made by Awake are kept; OnDisable then hides
        // every button until the panel is enabled again.
        OnDisable();
        enabled = false;
    }

    /// <summary>
    /// Hides the area and fences of each plot already bought on the captured map; Areas must be at
    /// least as long as the purchase arrays.
    /// </summary>
    void CheckAlreadyPurchasedFields()
    {
        if(currentMapIndex == 1)
        {
            for (int i = 0; i < purchasedTerrains.Length; i++)
            {
                if (purchasedTerrains[i])
                {
                    Areas[i].gameObject.SetActive(false);
                    RemoveFences(i);
                }
            }
        }
        else
        {
            for (int i = 0; i < purchasedTerrains1.Length; i++)
            {
                if (purchasedTerrains1[i])
                {
                    Areas[i].gameObject.SetActive(false);
                    RemoveFences(i);
                }
            }
        }
    }

    void Awake()
    {
        // Arrays are only built on map 1; on other maps purchasedTerrains stays null and Update
        // does nothing.
        if (GameManager.CurrentMapIndex != 1)
            return;

        // Each child needs a Button, a RectTransform, a Text at child 0 and a Text under child 2.
        rts = new RectTransform[transform.childCount];
        baseSize = new Vector2[rts.Length];
        purchasedTerrains = new bool[Areas.Length];
        purchasedTerrains1 = new bool[Areas.Length];

        for (int i = 0; i < transform.childCount; i++)
        {
            // A fresh local per iteration gives each listener its own index; the shared loop
            // variable would hand every listener its final value, childCount.
            int copy = i;
            transform.GetChild(i).GetComponent<Button>().onClick.AddListener(() => BuyTerrain(copy));
            rts[i] = transform.GetChild(i).GetComponent<RectTransform>();
            string unlockText = "解锁";
            if (GameManager.language == SystemLanguage.Portuguese)
            {
                unlockText = "Desbloquear";
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                unlockText = "Desbloquear";
            }
            rts[i].GetChild(0).GetComponent<Text>().text = unlockText;
            rts[i].GetChild(2).GetComponentInChildren<Text>().text = GameManagerClasses.FormatCurrency(Prices[i]);
            baseSize[i] = rts[i].sizeDelta;
        }

        // Money_UI may be unset here; Update retries the lookup each frame while money_text is
        // null.
        try
        {
            money_text = Money_UI.GetComponentInChildren<Text>();
        }
        catch { }
    }

    void Update()
    {
        if (money_text == null && Money_UI != null)
        {
            money_text = Money_UI.GetComponentInChildren<Text>();
        }

        if (purchasedTerrains == null)
            return;

        if (running)
        {   
            for(int i = 0; i < Areas.Length; i++)
            {
                if (GameManager.CurrentMapIndex == 1 ?
                    !purchasedTerrains[i] : !purchasedTerrains1[i])
                {
                    // The button follows the screen position of a point 30 units above the plot.
                    rts[i].position = Camera.main.WorldToScreenPoint(Areas[i].position + new Vector3(0, 30f, 0));
                    dist = Vector3.Distance(Camera.main.transform.position, Areas[i].position);
                    // Scale shrinks with camera distance: 0 gives 2, 60 gives 1.5, and 180 or more
                    // gives the clamped 0.5.
                    dist = 2f - dist / 120f;
                    dist = Mathf.Clamp(dist, 0.5f, 2f);

                    // A negative z means the point is behind the camera; negative x or y means it
                    // is past the left or bottom edge.
                    if (rts[i].position.x < 0 || rts[i].position.y < 0 || rts[i].position.z < 0)
                        rts[i].gameObject.SetActive(false);
                    else
                        rts[i].gameObject.SetActive(true);

                    rts[i].localScale = new Vector2(dist, dist);
                }
                else
                {
                    rts[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// BitConverter writes one byte per bool, map 1 array first, so the block is twice the Areas
    /// length used when Awake sized the arrays.
    /// </summary>
    public byte[] GetDataToSave()
    {
        List<byte> toSave = new List<byte>();

        for(int i = 0; i < purchasedTerrains.Length; i++)
        {
            toSave.AddRange(BitConverter.GetBytes(purchasedTerrains[i]));
        }
        for (int i = 0; i < purchasedTerrains1.Length; i++)
        {
            toSave.AddRange(BitConverter.GetBytes(purchasedTerrains1[i]));
        }

        return toSave.ToArray();
    }

    /// <summary>
    /// Reads the same layout starting at index, returns the index just past it and then reapplies
    /// hiding for bought plots; a short array makes BitConverter throw.
    /// </summary>
    public int LoadSavedData(byte[] array, int index)
    {
        for(int i = 0; i < purchasedTerrains.Length; i++)
        {
            purchasedTerrains[i] = BitConverter.ToBoolean(array, index);
            index += 1;
        }
        for (int i = 0; i < purchasedTerrains1.Length; i++)
        {
            purchasedTerrains1[i] = BitConverter.ToBoolean(array, index);
            index += 1;
        }
        CheckAlreadyPurchasedFields();

        return index;
    }

}
