/*
 * Sets up one row with a title, an icon and four step buttons that change a non-negative amount.
 * Each new total is reported to the caller's callback. Startup returns ResetValue so the caller
 * can zero the row later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShipItem_PrefabData : MonoBehaviour
{
    public Text title;
    public Text value;
    public Image icon;

    public Button add10, add1, sub10, sub1;

    private int currentValue;

    public Action Startup(string title, Sprite icon, Action<int> action)
    {
        this.title.text = title;
        this.icon.sprite = icon;

        ////Add the actions for the buttons here
        if (add10 != null)
        {
            // Buttons are wired only when add10 is assigned. Each call to Startup adds another set
            // of listeners.
            SetOnClick(action);
        }

        return ResetValue;
    }

    private void SetOnClick(Action<int> action)
    {
        Action updateText = () => value.text = GameManagerClasses.FormatCurrency(currentValue);

        add1.onClick.AddListener(() =>
        {
            // add1 and sub1 step by 100, while add10 and sub10 step by 1000. The clamp keeps the
            // total at 0 or more, e.g. 0 minus 100 stays 0.
            currentValue = Mathf.Clamp(currentValue + 100, 0, int.MaxValue);
            updateText();
            action(currentValue);
            GameManagerClasses.PlayButtonSound();
        });

        add10.onClick.AddListener(() =>
        {
            currentValue = Mathf.Clamp(currentValue + 1000, 0, int.MaxValue);
            updateText();
            action(currentValue);
            GameManagerClasses.PlayButtonSound();
        });

        sub1.onClick.AddListener(() =>
        {
            currentValue = Mathf.Clamp(currentValue - 100, 0, int.MaxValue);
            updateText();
            action(currentValue);
            GameManagerClasses.PlayButtonSound();
        });

        sub10.onClick.AddListener(() =>
        {
            currentValue = Mathf.Clamp(currentValue - 1000, 0, int.MaxValue);
            updateText();
            action(currentValue);
            GameManagerClasses.PlayButtonSound();
        });
    }

    private void ResetValue()
    {
        // Zeroing does not call the callback, so the caller's copy of the total is left unchanged.
        currentValue = 0;
        value.text = "0";
    }
}
