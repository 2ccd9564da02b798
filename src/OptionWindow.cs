/*
 * Builds the options screen: quality dropdowns, a sound slider, a render-scale slider, an FPS
 * toggle and a language picker. Each setting is saved in PlayerPrefs under a numbered key. Start
 * wires the listeners, then loads the saved values into the widgets and applies them. Apply saves
 * the widgets and pushes them into QualitySettings, the audio listener, the
 * TextureRenderController, the day/night cycle rate and a DetailDistance component. Revert only
 * reloads the widgets. Detail changes are held in two pending fields until Update finds a
 * DetailDistance in the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionWindow : MonoBehaviour
{
    public GameObject fpsText;
    public Button applyButton;
    public Button revertButton;
    public Toggle fpsToggle;
    public Slider soundVolume;
    public Text soundSliderText;
    public Slider renderScale;
    public Text renderScaleSliderText;
    /// <summary>
    /// The index in this array is the setting id passed to ChangeSetting and used in GetKey, so
    /// reordering these dropdowns changes both their saved keys and their effect.
    /// </summary>
    public Dropdown[] dSettings;

    /// <summary>
    /// -1 means nothing is pending; any other value is held until Update finds a DetailDistance to
    /// receive it.
    /// </summary>
    private int updateDetailDist = -1;
    private int updateDetailQuality = -1;

    private TextureRenderController renderController;

    private DetailDistance smallDetails;
    private ContentSizeFitter advOptSizeFitter;

    public ReflectionProbe reflectionProbe;
    /// <summary>
    /// Rows are chosen by UpdateLanguage (0 Portuguese, 1 Spanish, 2 any other language), and
    /// columns by option index. There are five columns, so a dropdown read at j + 1 can have at
    /// most four options.
    /// </summary>
    private string[,] qualityLabels = {
       { "Desligado", "Baixo", "Médio", "Alto", "极高" }
      ,{ "Apagado", "Bajo", "Medio", "Alto", "极高" }
      ,{ "关", "低", "中", "高", "极高" }
    };

    public Dropdown languageDropdown;

    /// <summary>
    /// Dropdown i maps to "Settings_i". The sliders and the toggle use ids after the array, so with
    /// nine dropdowns sound is 10, FPS is 11 and render scale is 12, which is the key
    /// TextureRenderController reads.
    /// </summary>
    private string GetKey(int id) {
        return "Settings_" + id;
    }

    void UpdateLanguage(){
        // This row mapping differs from the language dropdown's order (0 English, 1 Portuguese, 2
        // Spanish).
        int language = 2;
        if (GameManager.language == SystemLanguage.Portuguese)
            language = 0;
        else if (GameManager.language == SystemLanguage.Spanish)
            language = 1;
        for(int i = 0; i < dSettings.Length; i++){
            for(int j = 0; j < dSettings[i].options.Count; j++){
                // Dropdowns 0, 1, 4, 6 and 8 skip column 0, so their option 0 gets the column 1
                // label.
                if (i <= 1 || i == 4 || i == 6 || i == 8)
                    dSettings[i].options[j].text = qualityLabels[language, j + 1];
                else if (i == 2)
                {
                    // Only option 0 of the anti-aliasing dropdown is relabelled; the break leaves
                    // its other options as they are.
                    dSettings[i].options[j].text = qualityLabels[language, j];
                    break;
                }
                else
                    dSettings[i].options[j].text = qualityLabels[language, j];
            }
            // Needed so the closed dropdown shows the new caption and not the old one.
            dSettings[i].RefreshShownValue();
        }
        GameManagerClasses.UpdateUI_Data();
    }
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("OPWINDOW" + transform.name);

        // Falls back to the OS language when nothing has been saved.
        GameManager.language = (SystemLanguage)PlayerPrefs.GetInt("Language", (int)Application.systemLanguage);
        // Gives the dropdown index: Portuguese 1, Spanish 2, and 0 for anything else.
        int languageOption = GameManager.language == SystemLanguage.Portuguese ? 1 : GameManager.language == SystemLanguage.Spanish ? 2 : 0;

        languageDropdown.options[0].text = "中文";
        languageDropdown.options[1].text = "中文";
        languageDropdown.options[2].text = "中文";

        UpdateLanguage();

        languageDropdown.RefreshShownValue();

        PlayerPrefs.SetInt("Language", (int)GameManager.language);

        // Setting value to the loaded language's entry (English, Portuguese, Spanish) and invoking
        // onValueChanged by hand keeps the listeners in step even when value was already that entry
        // and no event would fire.
        languageDropdown.onValueChanged.AddListener(OnLanguageChanged);
        languageDropdown.value = languageOption;
        languageDropdown.onValueChanged.Invoke(languageOption);


        renderController = FindObjectOfType<TextureRenderController>();

        // The layout fitter two parents above the reflection dropdown. It is switched on only
        // briefly when a dependent row is shown or hidden.
        advOptSizeFitter = dSettings[5].transform.parent.parent.GetComponent<ContentSizeFitter>();

        smallDetails = FindObjectOfType<DetailDistance>();

        // Disables the button while it shows a saving label, then saves and applies. After 0.5 s
        // the label and the button come back in the current language.
        applyButton.onClick.AddListener(() => {
            applyButton.interactable = false;
            Text text = applyButton.GetComponentInChildren<Text>();

            text.text =  GameManager.language == SystemLanguage.Portuguese ? "Salvando.." : GameManager.language == SystemLanguage.Spanish ? "Guardando.." : "Saving.."; 
            ApplySettings(true);
            StartCoroutine(GameManagerClasses.WaitThenDo(0.5f, () => {
                text.text = GameManager.language == SystemLanguage.Portuguese ? "Aplicar" : GameManager.language == SystemLanguage.Spanish ? "Aplicar" : "Apply"; 
                applyButton.interactable = true;
            }));
        });

        revertButton.onClick.AddListener(OnRevertClicked);

        // Simple
        dSettings[0].onValueChanged.AddListener((value) => {
            // Preset listener: texture (1) and shadow (3) are forced to 0, and every other
            // dropdown, including this one, takes the preset index.
            for(int i = 0; i < dSettings.Length; i++)
                if (i == 3 || i == 1){
                    dSettings[i].value = 0;
                    dSettings[i].RefreshShownValue();
                }
                else{
                    // The upper bound is options.Count, so an index one past the last option can
                    // pass the clamp.
                    dSettings[i].value = Mathf.Clamp(value, 0, dSettings[i].options.Count);
                    dSettings[i].RefreshShownValue();
                }
        });

        soundVolume.onValueChanged.AddListener((value) => {
            // Label only; for example 0.8 shows "80%". The volume itself changes only on apply.
            soundSliderText.text = Mathf.RoundToInt(value * 100f).ToString() + "%";
        });

        renderScale.onValueChanged.AddListener((value) => {
            renderScaleSliderText.text = Mathf.RoundToInt(value * 100f).ToString() + "%";
        });

        dSettings[3].onValueChanged.AddListener((value) => {
            // Sombras...
            advOptSizeFitter.enabled = true;
            // The shadow-distance row is shown only while shadows are not off (value 0).
            dSettings[4].transform.parent.gameObject.SetActive(value != 0);
            // The fitter re-lays out the panel for 0.2 s and is then turned off again.
            StartCoroutine(GameManagerClasses.WaitThenDo(0.2f, () => {
                advOptSizeFitter.enabled = false;
            }));
        });

        dSettings[7].onValueChanged.AddListener((value) => {
            // Detalhes...
            advOptSizeFitter.enabled = true;
            // The detail-distance row is shown only when detail quality is not 0.
            dSettings[8].transform.parent.gameObject.SetActive(value != 0);
            StartCoroutine(GameManagerClasses.WaitThenDo(0.2f, () => {
                advOptSizeFitter.enabled = false;
            }));
        });

        // Runs after all listeners are added, so the invoked listeners update the labels and rows,
        // and then the values are applied.
        LoadSavedSettings(false);
    }

    /// <summary>
    /// Applies pending detail settings once a DetailDistance exists. It searches again each frame
    /// while anything is pending, so a component that appears later still receives them.
    /// </summary>
    void Update()
    {
        if (updateDetailQuality != -1 || updateDetailDist != -1)
        {
            smallDetails = FindObjectOfType<DetailDistance>();
            if (smallDetails != null)
            {
                // Each pending value is cleared only after it is sent, so each one is delivered
                // once.
                if(updateDetailDist != -1)
                {
                    smallDetails.SetDetailDistance(updateDetailDist);
                    updateDetailDist = -1;
                }
                if(updateDetailQuality != -1)
                {
                    smallDetails.SetDetailQuality((DetailDistance.DetailQuality)updateDetailQuality);
                    updateDetailQuality = -1;
                }
            }
        }
    }

    /// <summary>
    /// Turns a dropdown index into an engine setting. Cases 7 and 8 only queue their values for
    /// Update.
    /// </summary>
    private void ChangeSetting(int value, int settingId) {

        switch (settingId)
        {
            case 0: // Simple
                QualitySettings.SetQualityLevel(value);
                break;
            case 1: // Textura
                // Index 0 gives limit 3 (textures drop three mip levels), and index 3 gives 0
                // (full resolution).
                QualitySettings.masterTextureLimit = 3 - value;
                break;
            case 2: // Anti-serrilhamento
                // Sample count per index: 0 gives 1, 1 gives 2, 2 gives 4, and any higher index
                // gives 8.
                renderController.SetAntiAliasing(value == 0 ? 1 : (value == 1 ? 2 : (value == 2 ? 4 : 8)));
                break;
            case 3: // Sombra
                if(value == 0)
                    QualitySettings.shadows = ShadowQuality.Disable;
                else
                {
                    QualitySettings.shadows = ShadowQuality.All;
                    // The offset lines the indexes up with the ShadowResolution enum: 1 gives Low,
                    // 2 Medium, 3 High and 4 VeryHigh.
                    QualitySettings.shadowResolution = (ShadowResolution)value - 1;
                }
                break;
            case 4: // Distância da render
                // Shadow distance in world units: 100, 200, 350, or 500 for index 3 and above.
                QualitySettings.shadowDistance = value == 0 ? 100 : (value == 1 ? 200 : (value == 2 ? 350 : 500));
                break;
            case 5: // Reflexo
                if(value != 0)
                {
                    reflectionProbe.gameObject.SetActive(true);
                    QualitySettings.realtimeReflectionProbes = true;
                    // Probe resolution 16, 64, or 256 for index 3 and above.
                    reflectionProbe.resolution = value == 1 ? 16 : (value == 2 ? 64 : 256);
                    // Both coroutines wait the same 0.2 s, one switching the probe object off and
                    // one switching it back on.
                    StartCoroutine(GameManagerClasses.WaitThenDo(.2f, () => reflectionProbe.gameObject.SetActive(false)));
                    StartCoroutine(GameManagerClasses.WaitThenDo(.2f, () => reflectionProbe.gameObject.SetActive(true)));
                }
                else
                {
                    reflectionProbe.gameObject.SetActive(false);
                     QualitySettings.realtimeReflectionProbes = false;
                }
                break;
            case 6: // VelocidadeDoCiclo
                // Seconds between sun updates: 4, 2, 1, or 0 for index 3 and above.
                CicloDiaNoite.sunUpdateRateInSec = value == 0 ? 4 : (value == 1 ? 2 : (value == 2 ? 1 : 0));
                break;
            case 7: // Terreno (D-Quality)
                updateDetailQuality = value;
                break;
            case 8: // D-Dist
                // The index becomes a distance of 100, 200, 300, or 400 before it is queued.
                updateDetailDist = value == 0 ? 100 : (value == 1 ? 200 : (value == 2 ? 300 : 400));
                break;
        }

    }

    /// <summary>
    /// Loads stored values into the widgets (dropdowns default to 0, the sliders to 1.0, FPS off).
    /// When visualOnly is true, nothing is applied.
    /// </summary>
    public void LoadSavedSettings(bool visualOnly)
    {
        for (int i = 0; i < dSettings.Length; i++)
        {
            dSettings[i].value = PlayerPrefs.GetInt(GetKey(i), 0);
            // Invoking the listener by hand makes labels and dependent rows update even if the
            // value did not change. Dropdown 0 is processed first, so the values its preset
            // listener spreads are then overwritten by the saved values of the later dropdowns.
            dSettings[i].onValueChanged.Invoke(dSettings[i].value);
            dSettings[i].RefreshShownValue();
        }
        var id = dSettings.Length + 1;
        {
            soundVolume.value = PlayerPrefs.GetFloat(GetKey(id), 1.0f);
            soundVolume.onValueChanged.Invoke(soundVolume.value);
        }
        id += 1;
        {
            // Stored as 1 for on and 0 for off.
            fpsToggle.isOn = PlayerPrefs.GetInt(GetKey(id), 0) == 1 ? true : false;
        }
        id += 1;
        {
            renderScale.value = PlayerPrefs.GetFloat(GetKey(id), 1.0f);
            renderScale.onValueChanged.Invoke(renderScale.value);
        }

        if (!visualOnly)
            ApplySettings(false);
    }



    /// <summary>
    /// When save is true, this writes every widget and the language to PlayerPrefs and flushes
    /// them. In both cases it then pushes the current widget values into the game.
    /// </summary>
    private void ApplySettings(bool save)
    {
        if (save)
        {
            for (int i = 0; i < dSettings.Length; i++)
                PlayerPrefs.SetInt(GetKey(i), dSettings[i].value);
            var id = dSettings.Length + 1;
            {
                PlayerPrefs.SetFloat(GetKey(id), soundVolume.value);
            }
            id += 1;
            {
                PlayerPrefs.SetInt(GetKey(id), fpsToggle.isOn == true ? 1 : 0);
            }
            id += 1;
            {
                PlayerPrefs.SetFloat(GetKey(id), renderScale.value);
            }
            // Saving the language here means a language chosen before apply also survives.
            PlayerPrefs.SetInt("Language", (int)GameManager.language);
            PlayerPrefs.Save();
        }

        fpsText.SetActive(fpsToggle.isOn);
        AudioListener.volume = soundVolume.value;
        // The texture is rebuilt again if the anti-aliasing case below calls SetAntiAliasing.
        renderController.SetTexture(renderScale.value);

        // Runs in array order, so the preset (setting 0) sets the quality level before the
        // individual settings change it.
        for (int i = 0; i < dSettings.Length; i++)
            ChangeSetting(dSettings[i].value, i);
    }

    // Languages
    private void OnLanguageChanged(int value){
        // Sets the global language and relabels the picker in that language. It then relabels the
        // quality dropdowns and stores the choice. The store is written to disk only by
        // PlayerPrefs.Save during apply.
        if (value == 0){
            GameManager.language = SystemLanguage.English;
            languageDropdown.options[0].text = "English";
            languageDropdown.options[1].text = "Portuguese";
            languageDropdown.options[2].text = "Spanish";
        }else if (value == 1){
            GameManager.language = SystemLanguage.Portuguese;
            languageDropdown.options[0].text = "Inglês";
            languageDropdown.options[1].text = "Português";
            languageDropdown.options[2].text = "Espanhol";
        }else{
            GameManager.language = SystemLanguage.Spanish;
            languageDropdown.options[0].text = "Inglés";
            languageDropdown.options[1].text = "Português";
            languageDropdown.options[2].text = "Español";
        }
        
        UpdateLanguage();
        languageDropdown.RefreshShownValue();

        PlayerPrefs.SetInt("Language", (int)GameManager.language);
    }

    /// <summary>
    /// Same steps as the apply listener added in Start: disable the button, show the saving label,
    /// save and apply, then restore the label after 0.5 s.
    /// </summary>
    private void OnApplyClicked(){
        applyButton.interactable = false;
        Text text = applyButton.GetComponentInChildren<Text>();

        text.text =  GameManager.language == SystemLanguage.Portuguese ? "Salvando.." : GameManager.language == SystemLanguage.Spanish ? "Guardando.." : "Saving.."; 
        ApplySettings(true);

        StartCoroutine(GameManagerClasses.WaitThenDo(0.5f, () => {
                            text.text = GameManager.language == SystemLanguage.Portuguese ? "Aplicar" : GameManager.language == SystemLanguage.Spanish ? "Aplicar" : "Apply"; 
            applyButton.interactable = true;
        }));
    }

    /// <summary>
    /// Reloads the saved values into the widgets without applying them.
    /// </summary>
    private void OnRevertClicked(){
         LoadSavedSettings(true);
    }

    /// <summary>
    /// Same preset spread as the dropdown 0 listener in Start.
    /// </summary>
    private void OnPresetChanged(int value){
          for(int i = 0; i < dSettings.Length; i++)
                if (i == 3 || i == 1){
                    dSettings[i].value = 0;
                    dSettings[i].RefreshShownValue();
                }
                else{
                    dSettings[i].value = Mathf.Clamp(value, 0, dSettings[i].options.Count);
                    dSettings[i].RefreshShownValue();
                }
    }

    /// <summary>
    /// Same percentage label as the sound slider listener.
    /// </summary>
    private void OnSoundVolumeChanged(float value){
         soundSliderText.text = Mathf.RoundToInt(value * 100f).ToString() + "%";
    }

    private void OnRenderScaleChanged(float value){
         renderScaleSliderText.text = Mathf.RoundToInt(value * 100f).ToString() + "%";
    }

    /// <summary>
    /// Same as the shadow listener: shows the shadow-distance row when shadows are on, with a 0.2 s
    /// re-layout.
    /// </summary>
    private void OnShadowChanged(int value){
         // Sombras...
            advOptSizeFitter.enabled = true;
            dSettings[4].transform.parent.gameObject.SetActive(value != 0);
            StartCoroutine(GameManagerClasses.WaitThenDo(0.2f, () => {
                advOptSizeFitter.enabled = false;
            }));
    }

    private void OnDetailQualityChanged(int value){
         // Detalhes...
            advOptSizeFitter.enabled = true;
            dSettings[8].transform.parent.gameObject.SetActive(value != 0);
            StartCoroutine(GameManagerClasses.WaitThenDo(0.2f, () => {
                advOptSizeFitter.enabled = false;
            }));
    }

    /// <summary>
    /// Toggles only the probe object, leaving QualitySettings.realtimeReflectionProbes as it is.
    /// </summary>
    private void DisableReflectionProbe(){
        reflectionProbe.gameObject.SetActive(false);
    }

    private void EnableReflectionProbe(){
        reflectionProbe.gameObject.SetActive(true);
    }


    /// <summary>
    /// Same steps as OnLanguageChanged.
    /// </summary>
    private void OnLanguageSelected(int value){
        if (value == 0){
            GameManager.language = SystemLanguage.English;
            languageDropdown.options[0].text = "English";
            languageDropdown.options[1].text = "Portuguese";
            languageDropdown.options[2].text = "Spanish";
        }else if (value == 1){
            GameManager.language = SystemLanguage.Portuguese;
            languageDropdown.options[0].text = "Inglês";
            languageDropdown.options[1].text = "Português";
            languageDropdown.options[2].text = "Espanhol";
        }else{
            GameManager.language = SystemLanguage.Spanish;
            languageDropdown.options[0].text = "Inglés";
            languageDropdown.options[1].text = "Português";
            languageDropdown.options[2].text = "Español";
        }
        
        UpdateLanguage();

        languageDropdown.RefreshShownValue();

        PlayerPrefs.SetInt("Language", (int)GameManager.language);
    }

    /// <summary>
    /// Same as OnRevertClicked.
    /// </summary>
    private void RevertSettings(){
         LoadSavedSettings(true);
    }

    /// <summary>
    /// Same preset logic as OnPresetChanged.
    /// </summary>
    private void ApplyPreset(int value){
          for(int i = 0; i < dSettings.Length; i++)
                if (i == 3 || i == 1){
                    dSettings[i].value = 0;
                    dSettings[i].RefreshShownValue();
                }
                else{
                    dSettings[i].value = Mathf.Clamp(value, 0, dSettings[i].options.Count);
                    dSettings[i].RefreshShownValue();
                }
    }

    /// <summary>
    /// Same label formatting as OnRenderScaleChanged.
    /// </summary>
    private void UpdateRenderScaleText(float value){
         renderScaleSliderText.text = Mathf.RoundToInt(value * 100f).ToString() + "%";
    }

    /// <summary>
    /// Same as the detail-quality listener: shows dropdown 8's row when the value is not 0.
    /// </summary>
    private void ToggleDetailDistance(int value){
         // Detalhes...
            advOptSizeFitter.enabled = true;
            dSettings[8].transform.parent.gameObject.SetActive(value != 0);
            StartCoroutine(GameManagerClasses.WaitThenDo(0.2f, () => {
                advOptSizeFitter.enabled = false;
            }));
    }
}
