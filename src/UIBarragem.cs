/*
 * Drives a dam panel. A slider sets a BarragemTechnology's water flow rate and labels it, and each
 * frame the water level moves a percentage label and two pairs of wave images.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBarragem : MonoBehaviour
{
    private PObject_Base build;
    public RectTransform[] bWater;
    public RectTransform[] rWater;
    public Text bFillText;
    public Slider controleVazao;
    public Text vazaoText;

    public float waveSpeed = 1;

    /// <summary>
    /// Also run by Initialize; removing listeners first keeps repeated calls from stacking
    /// handlers.
    /// </summary>
    private void Start()
    {
        if (controleVazao != null)
        {
            controleVazao.onValueChanged.RemoveAllListeners();
            string openText = "Open";
            string closeText = "Closed";

            if (GameManager.language == SystemLanguage.Portuguese)
            {
                openText = "Aberto";
                closeText = "Fechado";
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                openText = "Abierto";
                closeText = "Cerrado";
            }

            // The slider is inverted: the flow rate is 1 - value, so value 1 reads Closed, 0 reads
            // Open and 0.25 shows 75%.
            Action<float> action = (value) =>
            {
                if (build != null)
                {
                    (build as BarragemTechnology).SetWaterFlowRate((value - 1f) * -1f);
                }

                int percentageValue = Mathf.RoundToInt((value - 1) * -100);
                
                if(percentageValue == 0)
                {
                    vazaoText.text = closeText;
                }
                else if(percentageValue == 100)
                {
                    vazaoText.text = openText;
                }
                else
                {
                    vazaoText.text = percentageValue + "%";
                }
            };

            controleVazao.onValueChanged.AddListener((value) =>
            {
                action(value);
            });

            // Applies the slider's current value at once, so a newly bound building takes the
            // shown rate.
            action(controleVazao.value);
        }
    }

    public void Initialize(PObject_Base obj)
    {
        build = obj;

        Start();
    }

    void WaterAnim()
    {
        if (build == null)
            return;

        float offset = -75;
        float bFill = (build as BarragemTechnology).GetWaterLevel();

        // Levels of 0.95 and above are shown in red.
        if (bFill >= 0.95)
        {
            bFillText.text = "<color=#FF0000>" + Mathf.RoundToInt(bFill * 100f).ToString() + "%</color>";
        }
        else
        {
            bFillText.text = Mathf.RoundToInt(bFill * 100f).ToString() + "%";
        }

        // Maps a level clamped to 0..1 onto a height from -244 to -75, e.g. 0.5 gives -159.5; the
        // label and the bWater images sit at it.
        offset = -244 + Mathf.Clamp(bFill, 0f, 1f) * 169f;
        bFillText.rectTransform.anchoredPosition = new Vector2(bFillText.rectTransform.anchoredPosition.x, offset);

        // PingPong swings between 0 and 1 at waveSpeed, and SmoothStep eases this into 0..147.
        // Each pair's images start 147 apart, so they trade places and back.
        Vector2 wavePos = new Vector2(Mathf.SmoothStep(0, 147, Mathf.PingPong(Time.time * waveSpeed, 1)), 0);
        bWater[0].anchoredPosition = new Vector2(221f, offset) + wavePos;
        bWater[1].anchoredPosition = new Vector2(368f, offset) - wavePos;

        rWater[0].anchoredPosition = new Vector2(1075f, rWater[0].anchoredPosition.y) + wavePos;
        rWater[1].anchoredPosition = new Vector2(1222f, rWater[1].anchoredPosition.y) - wavePos;
    }

    private void Update()
    {
        WaterAnim();
    }
}
