/*
 * Drives the control window of one nuclear building: an on/off toggle, a fuel-per-step counter,
 * and a temperature gauge with a spinning gear. Initialize binds the window to a
 * NuclearTechnology, picks a language row and wires the buttons. Update then polls the building
 * every frame to redraw temperature, status, colors and the fuel stock read from Porto. Status and
 * fuel labels come from SteamTechWindow's shared tables, indexed by the same lang value.
 */
using UnityEngine;
using UnityEngine.UI;

public class NuclearTechWindow : MonoBehaviour
{
    [Header("Temperature")]
    public Slider temperatureSlider;
    public Text temperatureText;
    public Text lowTemperatureText;
    public Text highTemperatureText;
    public Image sliderFill;

    [Header("Fuel")]
    public Text fuelText;
    public Text itemNameText;
    public Text itemValueText;
    
    [Header("Fuel Step")]
    public Text stepFuelText;
    public Text stepFuelValueText;
    public Button addButton;
    public Button subtractButton;

    [Header("ON / OFF")]
    public Text statusText;
    public Image onOffImage;
    public Image gearImage;
    public Button onOffButton;

    /// <summary>
    /// Rows are English, Portuguese and Spanish, the same order as SteamTechWindow's tables that
    /// this window also reads with lang.
    /// </summary>
    private static string[,] translations = { { "Fuel per step", "Temperature", "Low", "High" }, { "Combustível por etapa", "Temperatura", "Baixa", "Alta" }, { "Combustible por paso", "Temperatura", "Baja", "Alta" } };

    private int lang;

    private NuclearTechnology build;

    /// <summary>
    /// This enum value is used as an index into both porto.storage and shipWindow.shipItems, so
    /// both must be ordered by Porto.stackItem.
    /// </summary>
    private int currentFuel = (int)Porto.stackItem.Nuclear;

    /// <summary>
    /// Degrees per second that the gear turns; Update ramps this value between 0 and 30.
    /// </summary>
    private float gearSpeed = 30;

    [Header("")]
    public ShipOrdersWindow shipWindow;

    private Porto porto;

    private void Awake()
    {
        porto = FindObjectOfType<Porto>();
    }

    void Start()
    {

    }

    public void Initialize(PObject_Base build)
    {
        // Awake may have run before a Porto existed, so the lookup is retried here.
        if (porto == null)
        {
            porto = FindObjectOfType<Porto>();
        }

        if (!GameManagerClasses.IsEqualOrSubClass(build, typeof(NuclearTechnology)))
        {
            return;
        }

        this.build = (build as NuclearTechnology);

        // Listeners are removed before adding, so calling Initialize again for another building
        // does not stack handlers on the button.
        onOffButton.onClick.RemoveAllListeners();
        onOffButton.onClick.AddListener(() =>
        {
            GameManagerClasses.PlayButtonSound();

            // The colors are set at once for feedback, and Update repaints them every frame from
            // the building's state anyway.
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

        fuelText.text = SteamTechWindow.fuelString[lang, 0];
        stepFuelText.text = translations[lang, 0];
        temperatureText.text = translations[lang, 1];
        lowTemperatureText.text = translations[lang, 2];
        highTemperatureText.text = translations[lang, 3];

        itemNameText.text = shipWindow.shipItems[currentFuel].GetName();
        itemValueText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
        itemValueText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;

        // This value is read once here. Both button lambdas capture this local, so add and
        // subtract share one running value clamped to 0..64; for example, pressing add at 64 keeps
        // it at 64.
        int targetFuelAmount = this.build.GetTargetFuelAmount();
        stepFuelValueText.text = targetFuelAmount.ToString();

        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(() =>
        {
            GameManagerClasses.PlayButtonSound();

            targetFuelAmount = Mathf.Clamp(targetFuelAmount + 1, 0, 64);
            stepFuelValueText.text = targetFuelAmount.ToString();
            this.build.SetFuelAmount(targetFuelAmount);
        });

        subtractButton.onClick.RemoveAllListeners();
        subtractButton.onClick.AddListener(() =>
        {
            GameManagerClasses.PlayButtonSound();

            targetFuelAmount = Mathf.Clamp(targetFuelAmount - 1, 0, 64);
            stepFuelValueText.text = targetFuelAmount.ToString();
            this.build.SetFuelAmount(targetFuelAmount);
        });
    }

    private void Update()
    {
        temperatureSlider.value = Mathf.Clamp(build.GetTemperature(), 0, 1f);
        // Temperatures from 0 to 0.8 map to 0..1 of the blue-to-red blend through the 1.25 factor;
        // for example, 0.4 gives 0.5. From 0.8 up, the fill stays fully red.
        sliderFill.color = GameManagerClasses.LerpColor(Color.blue, Color.red, Mathf.Clamp(temperatureSlider.value, 0, 0.8f) * 1.25f);

        if (build.IsOn())
        {
            // Starting from 0, the gear reaches its cap of 30 after one second while the building
            // is on or stopping.
            gearSpeed = Mathf.Clamp(gearSpeed + (Time.deltaTime * 30f), 0, 30);
            gearImage.color = Color.green;
            onOffImage.color = Color.red;
            statusText.text = SteamTechWindow.statusString[lang, 0];

            // The fuel stock is refreshed only while the building is on or stopping; when it is
            // off, the text keeps its last value.
            itemValueText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
            itemValueText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;
        }
        else if (build.IsStopping())
        {
            gearSpeed = Mathf.Clamp(gearSpeed + (Time.deltaTime * 30f), 0, 30);
            gearImage.color = Color.yellow;
            onOffImage.color = Color.green;
            statusText.text = SteamTechWindow.statusString[lang, 2];

            itemValueText.text = GameManagerClasses.FormatCurrency(porto.storage[currentFuel]);
            itemValueText.color = porto.storage[currentFuel] != 0 ? Color.white : Color.red;
        }
        else
        {
            gearSpeed = Mathf.Clamp(gearSpeed - (Time.deltaTime * 30f), 0, 30);
            gearImage.color = Color.red;
            onOffImage.color = Color.green;
            statusText.text = SteamTechWindow.statusString[lang, 1];
        }

        // Subtracting from z turns the gear clockwise at gearSpeed degrees per second.
        gearImage.transform.localEulerAngles -= new Vector3(0, 0, Time.deltaTime * gearSpeed);
    }
}
