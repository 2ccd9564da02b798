/*
 * Drives a furnace building's status panel. Initialize binds it to a FurnaceTechnology and wires
 * two buttons: one cycles the fuel through three kinds, the other toggles the furnace on and off.
 * Fuel icons and names come from the sibling ShipOrdersWindow's shipItems, and stock counts from
 * Porto.storage. Update then animates a gear and refreshes the status and stock text from the
 * building's state, so Initialize must bind a furnace first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamTechWindow : MonoBehaviour
{
    public Text fuelText;
    public Text statusText;
    public Image onOffImage;
    public Image gearImage;
    public Button onOffButton;
    public Button changeButton;

    [Header("")]
    public Image itemIconImage;
    public Text itemNameText;
    public Text itemStorageText;

    private FurnaceTechnology build;
    private float gearSpeed = 30;
    private ShipOrdersWindow shipWindow;
    private Porto porto;

    private int currentFuel;
    private int lang;

    public static string[,] fuelString = new string[3, 1] 
    { {"Fuel" },
    {"Combustível"},
    {"Combustible"}};

    public static string[,] statusString = new string[3, 3]
    {
        { "Working", "Stopped", "Stopping..."},
        { "Funcionando", "Parado", "Parando..."},
        { "En funcionamiento", "Estacionario", "Deteniendo..."}
    };

    void Awake()
    {
        // Needs a ShipOrdersWindow under the same parent to take fuel icons and names from; the
        // building panel has hidden that page by the time this runs.
        shipWindow = transform.parent.GetComponentInChildren<ShipOrdersWindow>(true);
        porto = FindObjectOfType<Porto>();
    }

    void Start()
    {
    }

    public void Initialize(PObject_Base build)
    {
        // Covers Initialize being called before Unity has run Awake.
        if (shipWindow == null) Awake();
        if(porto == null)
        {
            porto = FindObjectOfType<Porto>();
        }

        // Any building other than a FurnaceTechnology leaves the panel unchanged.
        if (!GameManagerClasses.IsEqualOrSubClass(build, typeof(FurnaceTechnology)))
            return;

        this.build = build as FurnaceTechnology;
        // Starts one below the building's fuel because the change listener is invoked at once and
        // increments first: fuel 2 becomes 1 here and back to 2 on that call.
        this.currentFuel = (int)this.build.GetCurrentFuel() - 1;

        changeButton.onClick.RemoveAllListeners();
        changeButton.onClick.AddListener(() =>
        {
            currentFuel++;
            // Cycles 0, 1, 2 and wraps to 0; the same index selects the fuel kind, the shipItems
            // entry and the storage slot.
            currentFuel = currentFuel <= 2 ? currentFuel : 0;
            this.build.ChangeToFuel((Porto.stackItem)currentFuel);
            itemIconImage.sprite = shipWindow.shipItems[currentFuel].icon;
            itemNameText.text = shipWindow.shipItems[currentFuel].GetName();
            itemStorageText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
            itemStorageText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;
        });
        changeButton.onClick.Invoke();
        // Added after the initial Invoke, so setting up the panel plays no click sound.
        changeButton.onClick.AddListener(() =>
        {
            GameManagerClasses.PlayButtonSound();
        });

        onOffButton.onClick.RemoveAllListeners();
        onOffButton.onClick.AddListener(() =>
        {
            GameManagerClasses.PlayButtonSound();
            this.build.SetOnOff(!this.build.IsOn());

            if (this.build.IsOn())
            {
                onOffImage.color = Color.red;
                gearImage.color = Color.green;
            }
            else
            {
                onOffImage.color = Color.green;
                gearImage.color = Color.red;
            }
        });

        lang = 0;
        if (GameManager.language == SystemLanguage.Portuguese)
        {
            lang = 1;
        }
        else if (GameManager.language == SystemLanguage.Spanish)
        {
            lang = 2;
        }

        fuelText.text = fuelString[lang, 0];
    }

    private void Update()
    {
        if(build.IsOn())
        {
            // gearSpeed ramps by 30 per second up to 30 while running or stopping and down to 0
            // when stopped, so a full change takes one second. Stock text refreshes only in the
            // first two states.
            gearSpeed = Mathf.Clamp(gearSpeed + Time.deltaTime * 30f, 0, 30);
            gearImage.color = Color.green;
            onOffImage.color = Color.red;
            statusText.text = statusString[lang, 0];
            itemStorageText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
            itemStorageText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;
        }
        else if(build.IsStopping())
        {
            gearSpeed = Mathf.Clamp(gearSpeed + Time.deltaTime * 30f, 0, 30);
            gearImage.color = Color.yellow;
            onOffImage.color = Color.green;
            statusText.text = statusString[lang, 2];
            itemStorageText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
            itemStorageText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;
        }
        else
        {
            gearSpeed = Mathf.Clamp(gearSpeed - Time.deltaTime * 30f, 0, 30);
            gearImage.color = Color.red;
            onOffImage.color = Color.green;
            statusText.text = statusString[lang, 1];
        }

        // Turns the gear by gearSpeed degrees per second.
        gearImage.transform.localEulerAngles -= new Vector3(0, 0, Time.deltaTime * gearSpeed);
    }

}
