/*
 * Drives a tabbed window made of a row of tab buttons with a title bar, and a horizontally
 * laid-out container of windows that slides to show the chosen one. ActivateWindows must run
 * first: it shows or hides tabs and windows from a bool array, wires each visible tab to
 * ButtonPress and selects the first visible one. ButtonPress starts the slide, places the title
 * bar beside the chosen tab and applies that tab's colors and localized title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class TopWindowMenu : MonoBehaviour
{

    [Serializable]
    public class BarColors
    {
        public Color innerColor, outerColor, textColor;
    }
    public Transform titleBar;
    public Image[] innerImgs;
    public Image[] outerImgs;
    public Text currentWindowTitle;
    public BarColors[] colors;

    /// <summary>
    /// Indexed by [language, tab]: row 0 Portuguese, 1 Spanish, 2 Chinese. Tab indices count every
    /// tab, whether hidden or not.
    /// </summary>
    private string[,] windowTitles = new string[3, 9] {
        { "Visão geral", "Entrada", "Saída", "Encomendas", "Configurações", "Configurações", "Configurações", "Depósito", "Informações" },
        { "Visión general", "Entrada", "Salida", "Pedidos", "Ajustes", "Ajustes", "Ajustes", "Almacén", "Información" },
        { "概述", "输入", "输出", "命令", "设置", "设置", "设置", "仓库", "信息" }
    };

    private int currentWindowIndex = 0;
    public Transform windowContainer;
    private bool canSwitchWindow = true;
    private RectTransform containerRect;
    private HorizontalLayoutGroup hLayout;
    private HorizontalLayoutGroup windowHLayout;
    private GameObject[] DestroyOnClose;

    public void ActivateWindows(bool[] ActiveWindows)
    {
        containerRect = windowContainer.GetComponent<RectTransform>();
        containerRect.anchoredPosition = new Vector3(0f, containerRect.anchoredPosition.y);

        currentWindowIndex = 0;
        //Leio quais janelas serão usadas e oculto as restantes, além de atualizar a quantidade de abas e a janela ativa
        if (ActiveWindows.Length > windowContainer.childCount)
        {

            // Extra entries are ignored, so a longer array only warns; a shorter one aborts
            // because every container child needs an entry.
            Debug.LogWarning("Bool Array length is > than container child's count");
        }
        else if (ActiveWindows.Length < windowContainer.childCount)
        {
            Debug.LogError("Bool Array length is < than container child's count, aborting...");
            return;
        }

        int i;
        for (i = 0; i < windowContainer.childCount; i++)
        {
            windowContainer.GetChild(i).gameObject.SetActive(ActiveWindows[i]);

        }

        int selected = -1;

        int ButtonNumber = 0;

        int childIndex;
        // The title bar is one of this object's children, so the loop runs childCount - 1 times
        // and steps over it, which keeps i aligned with the window index. Example: with the title
        // bar at child 1, i = 1 reads child 2.
        for (i = 0, childIndex = 0; i < transform.childCount - 1; i++, childIndex++)
        {

            if (transform.GetChild(childIndex) == titleBar)
            {
                childIndex++;
            }

            transform.GetChild(childIndex).gameObject.SetActive(ActiveWindows[i]);

            if (ActiveWindows[i])
            {
                if (selected == -1)
                {
                    selected = i;
                }

                // The listener captures these copies because i and ButtonNumber keep changing
                // after this iteration. ButtonNumber counts only visible tabs, matching the
                // window's position among the active container children, while the tab index picks
                // the colors and title.
                int ButtonCopy = ButtonNumber;
                int IndexCopy = i;

                transform.GetChild(childIndex).GetComponent<Button>().onClick.RemoveAllListeners();
                transform.GetChild(childIndex).GetComponent<Button>().onClick.AddListener(() =>
                {
                    ButtonPress(ButtonCopy, IndexCopy);
                    GameManagerClasses.PlayButtonSound();
                });

                ButtonNumber++;
            }
        }

        ButtonPress(0, selected);
    }

    public void ButtonPress(int index, int colorIndex)
    {
        if (canSwitchWindow)
        {
            StartCoroutine(SwitchToWindow(index));
        }
        else
        {
            return;
        }

        if (hLayout == null)
            Awake();

        hLayout.enabled = true;

        // While the layout is enabled with the title bar placed after the chosen tab, the rebuild
        // positions it there. The layout is then disabled, so moving it back one index changes
        // only draw order, not position.
        titleBar.transform.SetSiblingIndex(colorIndex + 1);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

        if (colorIndex < colors.Length)
        {
            for (int i = 0; i < innerImgs.Length; i++)
            {
                innerImgs[i].color = colors[colorIndex].innerColor;
            }

            for (int i = 0; i < outerImgs.Length; i++)
            {
                outerImgs[i].color = colors[colorIndex].outerColor;
            }

            currentWindowTitle.color = colors[colorIndex].textColor;
        }
        try
        {
            int lang = 2;
            if (GameManager.language == SystemLanguage.Portuguese)
            {
                lang = 0;
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                lang = 1;
            }
            // A tab index past the nine title columns throws and is ignored, leaving the previous
            // title.
            currentWindowTitle.text = windowTitles[lang, colorIndex];
        }
        catch { }
        hLayout.enabled = false;

        titleBar.transform.SetSiblingIndex(colorIndex);

        currentWindowIndex = index;
    }

    void Awake()
    {
        hLayout = GetComponent<HorizontalLayoutGroup>();
        windowHLayout = windowContainer.GetComponent<HorizontalLayoutGroup>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator SwitchToWindow(int index)
    {
        canSwitchWindow = false;

        if (currentWindowIndex != index)
        {
            // Every step uses the first window's width plus spacing. Example: width 400 and
            // spacing 20 with index 2 give a target x of -840.
            float width = windowContainer.GetChild(0).GetComponent<RectTransform>().rect.width + windowHLayout.spacing;
            float target = width * index * -1;
            float t = 0f;

            while (t <= 1f)
            {
                // Lerping from the current position while t rises 2 per second eases out over
                // about half a second, and switching stays blocked until it finishes.
                containerRect.anchoredPosition = new Vector2(Mathf.Lerp(containerRect.anchoredPosition.x, target, t), containerRect.anchoredPosition.y);

                yield return null;

                t += Time.deltaTime * 2f;

            }

            containerRect.anchoredPosition = new Vector3(target, containerRect.anchoredPosition.y);
        }

        canSwitchWindow = true;
        yield return null;
    }
}
