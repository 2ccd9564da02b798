/*
 * Lists the energy connections of one building in a single direction and lets the player cut them.
 * StartUp clears the container, sets translated texts, then builds one clickable row per connected
 * building: input slots when inputWindow is true, output slots otherwise. Each row's click plays a
 * sound, destroys the row, breaks the link on both buildings and shows the add button only while a
 * free slot remains in that direction. DisconnectAll fires those same handlers.
 * AddConnectionButton hands the stored building and direction to TapOnObject to start a new cable.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputOutputWindow : MonoBehaviour
{
    public Text[] texts;
    public Text hintText;

    [Header("Prefab Instances")]
    public GameObject uiPrefab;
    public Transform Container;

    public Color mainColor;
    public GameObject addConnectionButton;

    /// <summary>
    /// Rows are Portuguese, Spanish and Chinese, as set in SetTextsLang. The first two columns fill
    /// texts, and the third is each row's tap hint.
    /// </summary>
    private string[,] inputTranslations = { { "Entrada", "Lista de saídas", "Toque para desconectar" }, { "Entrada", "Lista de salidas", "Toque para desconectar" } , { "输入", "输出列表", "点击以断开连接" } };
    private string[,] outputTranslations = { { "Saída", "Lista de entradas", "Toque para desconectar" }, { "Salida", "Lista de entradas", "Toque para desconectar" }, { "输出", "输入列表", "点击以断开连接" } };
    private string[,] hintTranslations = { { "A <b><color=#FF0000>Saída</color></b> envia energia.\n\nA <b><color=#00FF00>Entrada</color></b> recebe energia." }, { "La <b><color=#FF0000>Salida</color></b> envía energía.\n\nLa <b><color=#00FF00>Entrada</color></b> recibe energía." }, { "<b><color=#FF0000>输出</color></b> 输出能量.\n\n <b><color=#00FF00>输入</color></b> 接收能量." } };

    public bool inputWindow = true;

    private int lang;

    private PObject_Base baseitem;

    private void SetTextsLang()
    {
        lang = 2;
        if (GameManager.language == SystemLanguage.Portuguese)
        {
            lang = 0;
        }
        else if (GameManager.language == SystemLanguage.Spanish)
        {
            lang = 1;
        }
        hintText.text = hintTranslations[lang, 0];

        // texts must hold at most three entries, since each index reads one table column.
        for (int i = 0; i < texts.Length; i++)
        {
            if (inputWindow)
            {
                texts[i].text = inputTranslations[lang, i];
                continue;
            }
            texts[i].text = outputTranslations[lang, i];
        }
    }

    private void InitializeOutputList(GenericEnergyTechnology itemBase)
    {
        // One row per filled input slot; empty slots are skipped.
        for (int i = 0; i < itemBase.GetMaxInputConnections(); i++)
        {
            if (itemBase.GetInputByIndex(i) == null) continue;
            GameObject uiInstance = GameObject.Instantiate(uiPrefab, Container);
            UI_InputOutputItemlistPrefab uiInputOutput = uiInstance.GetComponent<UI_InputOutputItemlistPrefab>();

            PObject_Base connected = itemBase.GetInputByIndex(i);
            SO_Build item = connected.build as SO_Build;
            uiInputOutput.Icon.sprite = item.Icon;
            uiInputOutput.Title.text = item.GetName();
            uiInputOutput.Description.text = outputTranslations[lang, 2];
            uiInputOutput.Background.color = mainColor;
            uiInputOutput.Title.color = mainColor;
            // uiInstance and connected are declared inside the loop, so each listener captures its
            // own row and connection.
            uiInputOutput.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameManagerClasses.PlayButtonSound();
                Disconnect(uiInstance, itemBase, connected as GenericEnergyTechnology);
                // The free-slot count is reread after the disconnect, so freeing a slot makes the
                // add button reappear.
                addConnectionButton.SetActive(itemBase.GetAvaliableInputCount() > 0);
            });
        }
    }

    /// <summary>
    /// The button list is collected before any click runs, and Destroy is deferred to frame end, so
    /// every row's handler runs once even though each one destroys its own row.
    /// </summary>
    public void DisconnectAll()
    {
        Button[] buttons = Container.GetComponentsInChildren<Button>();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].onClick.Invoke();
        }
    }

    /// <summary>
    /// Removes the row first, then calls BreakConnection on each building with the other as
    /// argument, so the link is dropped from both ends.
    /// </summary>
    public void Disconnect(GameObject uiInstance, GenericEnergyTechnology building, GenericEnergyTechnology connected)
    {
        Destroy(uiInstance);
        building.BreakConnection(connected);
        connected.BreakConnection(building);

        Debug.Log("Disconnected [" + building.name + "] FROM [" + connected.name + "]");
    }

    /// <summary>
    /// Mirror of InitializeOutputList over output slots, used when inputWindow is false. The tap
    /// hint comes from inputTranslations, and the add button tracks free output slots.
    /// </summary>
    private void InitializeInputList(GenericEnergyTechnology itemBase)
    {
        for (int i = 0; i < itemBase.GetMaxOutputConnections(); i++)
        {
            if (itemBase.GetOutputByIndex(i) == null) continue;
            GameObject uiInstance = GameObject.Instantiate(uiPrefab, Container);
            UI_InputOutputItemlistPrefab uiInputOutput = uiInstance.GetComponent<UI_InputOutputItemlistPrefab>();

            PObject_Base connected = itemBase.GetOutputByIndex(i);
            SO_Build item = connected.build as SO_Build;
            uiInputOutput.Icon.sprite = item.Icon;
            uiInputOutput.Title.text = item.GetName();
            uiInputOutput.Description.text = inputTranslations[lang, 2];
            uiInputOutput.Background.color = mainColor;
            uiInputOutput.Title.color = mainColor;
            uiInputOutput.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameManagerClasses.PlayButtonSound();
                Disconnect(uiInstance, itemBase, connected as GenericEnergyTechnology);
                addConnectionButton.SetActive(itemBase.GetAvaliableOutputCount() > 0);
            });
        }
    }

    private void ClearContainer()
    {
        for (int i = 0; i < Container.childCount; i++)
        {
            Destroy(Container.GetChild(i).gameObject);
        }
    }

    public void StartUp(GenericEnergyTechnology itemBase)
    {
        // The building is kept before the null check and reused later by AddConnectionButton.
        baseitem = itemBase;

        if (itemBase == null)
        {
            Debug.LogWarning("PObject_Base is null");
            return;
        }

        ClearContainer();
        SetTextsLang();
        if (!inputWindow)
        {
            InitializeInputList(itemBase);
            addConnectionButton.SetActive(itemBase.GetAvaliableOutputCount() > 0);
        }
        else
        {
            InitializeOutputList(itemBase);
            addConnectionButton.SetActive(itemBase.GetAvaliableInputCount() > 0);
        }
    }

    public void AddConnectionButton()
    {
        // Passes the building from the last StartUp along with the same direction flag this window
        // lists by.
        FindObjectOfType<TapOnObject>().StartCableConnection(baseitem, inputWindow);
    }
}
