/*
 * Builds a panel of live statistic rows for one placed object and refreshes them once per second.
 * Initialize clears old rows, fills the build-date and time-in-game texts, picks a language row,
 * then InstantiateInfo chooses rows by the object's type. Each row pairs a UI prefab with a float
 * getter from that object. Update later calls every stored getter and writes the truncated,
 * currency-formatted value into its row, so Initialize must run before rows show data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InformationPanel : MonoBehaviour
{
    [Header("Texts")]
    public Text buildDateValue;
    public Text buildDateTitle;
    public Text totalTimeIngameValue;
    public Text totalTimeIngameTitle;

    /// <summary>
    /// Each table has one row per language: Portuguese at 0, Spanish at 1 and Chinese at 2,
    /// matching the lang value chosen in Initialize. The columns are the labels that
    /// InstantiateInfo uses.
    /// </summary>
    private string[,] commonInfo = { { "Entrada total", "Saída total" }, { "Entrada total", "Salida total" } , { "总输入", "总输出" } };
    private string[,] producerInfo = { { "Produção p/ segundo", "Produção total" }, { "Producción p/ segundo", "Producción total" }, { "输出 p/ 秒", "总输出" } };
    private string[,] transformerInfo = { { "Entrada p/ segundo", "Sobrecarga" }, { "Entrada p/ segundo", "Sobrecarga" }, { "输入 p/ 秒", "超载" } };
    private string[,] electricCentralInfo = { { "Lucro total" }, { "Beneficio total" }, { "利润总额" } };

    private PObject_Base instance;

    [Header("Prefab")]
    public Transform container;
    public GameObject infoPrefab;

    [Header("Colors")]
    public Color OutputColor;
    public Color InputColor;
    public Color ElectricityColor;
    public Color ResearchColor;
    public Color BackgroundColor;

    [Header("Icons")]
    public Sprite ElectricityIcon;
    public Sprite ResearchIcon;
    public Sprite MoneyIcon;

    private List<UpdateUiData> updateData;

    /// <summary>
    /// Pairs a row's view with the getter whose result Update writes into it.
    /// </summary>
    private class UpdateUiData
    {
        public UiData data;
        public Func<float> action;

        public UpdateUiData(UiData data, Func<float> action)
        {
            this.action = action;
            this.data = data;
        }
    }
    private class UiData
    {
        private HomeWindow_UIPrefabInfo info;

        /// <summary>
        /// The description text takes the icon's color, so a row's value is tinted like its icon,
        /// while only the icon backdrop uses imgBkgColor.
        /// </summary>
        public UiData(HomeWindow_UIPrefabInfo info, Color imgBkgColor, Color iconColor, Sprite icon, string title)
        {
            info.IconBackground.color = imgBkgColor;
            info.Icon.color = iconColor;
            info.Icon.sprite = icon;
            info.Title.text = title;
            info.Description.color = iconColor;

            this.info = info;
        }

        public void SetDescription(string text)
        {
            info.Description.text = text;
        }
    }

    public void Initialize(PObject_Base instance)
    {
        ClearContainer();

        updateData = new List<UpdateUiData>();

        this.instance = instance;

        buildDateValue.text = instance.GetBuildDate();
        totalTimeIngameValue.text = instance.GetTimeInGame();

        // Chinese is the fallback: any language other than Portuguese or Spanish keeps index 2.
        int lang = 2;
        if (GameManager.language == SystemLanguage.Portuguese)
        {
            lang = 0;
            buildDateTitle.text = "Data de construção";
            totalTimeIngameTitle.text = "Tempo no jogo";
        }
        else if (GameManager.language == SystemLanguage.Spanish)
        {
            lang = 1;
            buildDateTitle.text = "fecha de construcción";
            totalTimeIngameTitle.text = "Tiempo en juego";
        }
        else
        {
            buildDateTitle.text = "建成日期";
            totalTimeIngameTitle.text = "游戏时间";
        }

        InstantiateInfo(lang);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount stays stable during this loop
    /// and every old row is removed.
    /// </summary>
    private void ClearContainer()
    {
        for (int i = 0; i < container.childCount; i++)
        {
            Destroy(container.GetChild(i).gameObject);
        }
    }

    void InstantiateInfo(int lang)
    {
        // The exact-type comparison keeps ElectricCentral out of this branch even if it shares the
        // base type. Transformators get input-per-tick, overload and total-received rows, and
        // producers get production rows. Every object in this branch ends with a total-sent row,
        // and an object matching none of the three branches gets no rows.
        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)) && instance.GetType() != typeof(ElectricCentral))
        {
            if (((SO_Build)instance.build).EnergyType == GameManager.EnergyType.Transformator)
            {
                GenericEnergyTechnology transformator = (instance as GenericEnergyTechnology);
                InstantiateUI(InputColor, BackgroundColor, ElectricityIcon, transformerInfo[lang, 0], transformator.GetInputPerTick);
                InstantiateUI(ElectricityColor, BackgroundColor, ElectricityIcon, transformerInfo[lang, 1], transformator.GetExtraEnergy);
                InstantiateUI(InputColor, BackgroundColor, ElectricityIcon, commonInfo[lang, 0], transformator.GetTotalEnergyReceived);
            }
            else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyProducer)))
            {
                GenericEnergyProducer producer = (instance as GenericEnergyProducer);
                InstantiateUI(ElectricityColor, BackgroundColor, ElectricityIcon, producerInfo[lang, 0], producer.GetProductionPerSecond);
                InstantiateUI(ElectricityColor, BackgroundColor, ElectricityIcon, producerInfo[lang, 1], producer.GetTotalProduction);
            }
            InstantiateUI(OutputColor, BackgroundColor, ElectricityIcon, commonInfo[lang, 1], (instance as GenericEnergyTechnology).GetTotalEnergySent);
        }
        else if (instance.GetType() == typeof(ElectricCentral))
        {
            ElectricCentral central = (instance as ElectricCentral);
            InstantiateUI(InputColor, BackgroundColor, ElectricityIcon, transformerInfo[lang, 0], central.GetInputPerTick);
            InstantiateUI(InputColor, BackgroundColor, ElectricityIcon, commonInfo[lang, 0], central.GetTotalEnergyReceived);
            // The profit row uses MoneyIcon but keeps InputColor like the other two central rows.
            InstantiateUI(InputColor, BackgroundColor, MoneyIcon, electricCentralInfo[lang, 0], central.GetTotalEnergySold);
        }
        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericResearch)))
        {
            GenericResearch research = (instance as GenericResearch);
            InstantiateUI(ResearchColor, BackgroundColor, ResearchIcon, producerInfo[lang, 0], research.GetOutputPerTick);
            InstantiateUI(ResearchColor, BackgroundColor, ResearchIcon, producerInfo[lang, 1], research.GetTotalProduction);
        }
    }

    /// <summary>
    /// The argument order differs from UiData: the first color here tints the icon and value, and
    /// the second tints the icon backdrop.
    /// </summary>
    void InstantiateUI(Color iconColor, Color imgBkgColor, Sprite icon, string title, Func<float> action)
    {
        GameObject row = Instantiate(infoPrefab, container);

        updateData.Add(new UpdateUiData(new UiData(row.GetComponent<HomeWindow_UIPrefabInfo>(), imgBkgColor, iconColor, icon, title), action));
    }

    void Start()
    {

    }
    float time;
    void Update()
    {
        // time accumulates frame deltas until it reaches one second. The refreshing frame resets
        // it to 0 without adding its own delta, so refreshes come slightly more than a second
        // apart.
        if (time < 1)
        {
            time += Time.deltaTime;

            return;
        }

        time = 0;

        for (int i = 0; i < updateData.Count; i++)
        {
            // The cast truncates, so a getter returning 12.9 shows as 12 after FormatCurrency.
            updateData[i].data.SetDescription(GameManagerClasses.FormatCurrency((int)updateData[i].action.Invoke()));
        }
    }
}
