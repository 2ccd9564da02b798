/*
 * Opens and closes full-screen panels, the children of this object, by sliding them in from the
 * right edge of the canvas. Display toggles a panel by child index, so at most one regular panel
 * is current. Index 4 opens as a confirmation on top without replacing the current panel and is
 * closed by CloseConfirmationWindow. Each panel's running animation is stored so a new one can
 * stop it, and a short cooldown and the BlockSwitch flag gate input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowManager : MonoBehaviour
{

    public RectTransform CanvasRoot;
    public int currentOpenWindow = -1;
    // Panels by child index: 3 is the building placement panel, 6 the cable connection panel
    // (TapOnObject.connectionUI_WindowIndex). Both set BlockSwitch, so they stay open while the
    // player taps the world.
    public enum windows
    {
        generator = 3, ports = 6
    }
    private RectTransform[] panels;
    public bool BlockSwitch = false;
    public bool DisableOnClose = true;
    private bool confirmationWindowOpen = false;
    private Coroutine[] Animating;
    private TapOnObject tapWindow;

    private bool CanPress = true;

    public void BlockWindows(bool block)
    {
        BlockSwitch = block;
    }

    public void CloseConfirmationWindow()
    {
        try
        {
            StopCoroutine(Animating[4]);
        }
        catch { }

        Animating[4] = StartCoroutine(AnimateWindow(false, 4));
        confirmationWindowOpen = false;
    }

    public void Display(int index)
    {
        if (CanPress && !BlockSwitch)
        {
            // The confirmation flag stays set until CloseConfirmationWindow, and while it is set
            // Display neither closes the current panel nor changes which one is current.
            if (index == 4)
            {
                confirmationWindowOpen = true;
            }

            // A different index opens that panel and closes the previous one, while pressing the
            // current panel's index closes it instead.
            if (currentOpenWindow != index)
            {
                try
                {
                    StopCoroutine(Animating[index]);
                }
                catch { }

                Animating[index] = StartCoroutine(AnimateWindow(true, index));

                if (currentOpenWindow != -1 && !confirmationWindowOpen)
                {
                    try
                    {
                        StopCoroutine(Animating[currentOpenWindow]);
                    }
                    catch { }
                    Animating[currentOpenWindow] = StartCoroutine(AnimateWindow(false, currentOpenWindow));
                }

                if (!confirmationWindowOpen)
                {
                    currentOpenWindow = index;
                }
            }
            else if (currentOpenWindow != -1 && !confirmationWindowOpen)
            {
                try
                {
                    StopCoroutine(Animating[currentOpenWindow]);
                }
                catch { }
                Animating[currentOpenWindow] = StartCoroutine(AnimateWindow(false, currentOpenWindow));

                currentOpenWindow = -1;
            }
            else if (currentOpenWindow == index && !confirmationWindowOpen)
            {
                try
                {
                    StopCoroutine(Animating[currentOpenWindow]);
                }
                catch { }
                Animating[currentOpenWindow] = StartCoroutine(AnimateWindow(false, currentOpenWindow));

                currentOpenWindow = -1;
            }
            StartCoroutine(wait());

            // An interstitial ad is shown only when panel 1, 2 or 5 has just become the current
            // panel.
            if (index == 2 || index == 1 || index == 5)
            {
                if (currentOpenWindow == index)
                {
                    AdmobAd.Instance().ShowInterstitialAd();
                }
            }
        }

    }

    /// <summary>
    /// BlockSwitch also stops this, leaving blocked panels open; CloseConfirmationWindow is not
    /// blocked.
    /// </summary>
    public void CloseAll()
    {
        if (!BlockSwitch)
        {
            if (currentOpenWindow != -1)
            {
                try
                {
                    StopCoroutine(Animating[currentOpenWindow]);
                }
                catch { }
                Animating[currentOpenWindow] = StartCoroutine(AnimateWindow(false, currentOpenWindow));
            }
            currentOpenWindow = -1;
        }
    }

    /// <summary>
    /// Display ignores presses during this 0.3 second cooldown.
    /// </summary>
    IEnumerator wait()
    {
        CanPress = false;
        yield return new WaitForSeconds(0.3f);
        CanPress = true;
    }

    /// <summary>
    /// Each animation first calls CloseUI on the TapOnObject found in Start. The panel lerps from
    /// its current position toward x = 0 or x = canvas width over about one second, easing out. A
    /// closed panel is deactivated when DisableOnClose is set.
    /// </summary>
    IEnumerator AnimateWindow(bool open, int index)
    {
        tapWindow.CloseUI();
        Vector2 target = new Vector2();
        if (open)
        {
            panels[index].gameObject.SetActive(true);
            target = new Vector2(0f, 0f);
        }
        else
        {
            target = new Vector2(CanvasRoot.rect.width, 0f);
        }

        float t = 0f;

        while (t < 1f)
        {
            panels[index].anchoredPosition = Vector2.Lerp(panels[index].anchoredPosition, target, t);

            yield return null;

            t += Time.deltaTime;
        }

        if (!open && DisableOnClose)
        {
            panels[index].gameObject.SetActive(false);
        }

        panels[index].anchoredPosition = target;
        yield return null;
    }
    // Use this for initialization
    void Start()
    {
        tapWindow = FindObjectOfType<TapOnObject>();
        panels = new RectTransform[transform.childCount];
        Animating = new Coroutine[transform.childCount];
        // Every panel starts hidden and parked one canvas width to the right, the same spot
        // AnimateWindow closes panels to.
        for (int i = 0; i < transform.childCount; i++)
        {
            panels[i] = transform.GetChild(i).GetComponent<RectTransform>();
            panels[i].gameObject.SetActive(false);
            panels[i].anchoredPosition = new Vector3(CanvasRoot.rect.width, 0f);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
