/*
 * Runs a small pool of on-screen notification slots, one for each child of notificationPool. Each
 * slot gets a NotificationData wrapper and its own AudioSource. DisplayNotification queues a
 * closure, and Update hands the oldest queued closure to the first free slot, at most one per
 * frame. Display styles the slot and starts Animation, which slides the slot in, schedules
 * WaitThenClose and frees the slot again after sliding out. Start builds every array, so it must
 * run before DisplayNotification is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Notification : MonoBehaviour
{

    public Transform notificationPool;
    public Sprite alertSprite, hintSprite, errorSprite;
    /// <summary>
    /// One wrapper per pool child, in child order; runningAnimations and sources use the same
    /// indices.
    /// </summary>
    private NotificationData[] notification;
    /// <summary>
    /// FIFO queue of pending displays; each closure receives the index of the free slot it should
    /// fill.
    /// </summary>
    private List<Action<int>> PendingNotifications;

    /// <summary>
    /// True while a slot is shown or animating; the flag is set in Display and cleared only when
    /// the slide-out finishes.
    /// </summary>
    private bool[] runningAnimations;
    /// <summary>
    /// Resting anchored position taken from the first child and shared by all slots.
    /// </summary>
    private Vector2 defaultPos;

    public AudioClip notificationSound;
    private AudioSource[] sources;
    private void Start()
    {
        notification = new NotificationData[notificationPool.childCount];
        runningAnimations = new bool[notificationPool.childCount];
        PendingNotifications = new List<Action<int>>();

        for (int i = 0; i < notificationPool.childCount; i++)
        {
            notification[i] = new NotificationData(notificationPool.GetChild(i));
            notification[i].GetRect().gameObject.SetActive(false);
        }
        // Needs at least one pool child, or indexing element 0 throws.
        defaultPos = notification[0].GetRect().anchoredPosition;

        sources = new AudioSource[notification.Length];
        for (int i = 0; i < sources.Length; i++)
        {
            // One AudioSource per slot, with spatialBlend 0 for flat 2D sound, so overlapping
            // notifications can each play the clip.
            sources[i] = gameObject.AddComponent<AudioSource>();
            sources[i].playOnAwake = false;
            sources[i].spatialBlend = 0f;
            sources[i].clip = notificationSound;
        }

    }

    private void Update()
    {
        if (PendingNotifications.Count > 0)
        {
            for (int i = 0; i < runningAnimations.Length; i++)
            {
                if (!runningAnimations[i])
                {
                    // Invoking before RemoveAt lets Display run while the entry is still queued;
                    // the break limits it to one dequeue per frame.
                    PendingNotifications[0].Invoke(i);
                    PendingNotifications.RemoveAt(0);
                    break;
                }
            }
        }
    }

    public enum Type
    {
        Hint, Alert, Error,
    }

    public void DisplayNotification(string Text, Type type, Sprite Icon)
    {
        // Only texts already on screen are compared, so a text still waiting in the queue can be
        // queued again.
        for (int i = 0; i < runningAnimations.Length; i++)
        {
            if (runningAnimations[i] && notification[i].GetText() == Text) return;
        }

        // The text, type and icon are captured now, and the slot index is supplied later by
        // Update.
        PendingNotifications.Add(index =>
        {
            Display(Text, type, Icon, index);
        });
    }

    public void DisplayNotification(string Text, Type type)
    {
        for (int i = 0; i < runningAnimations.Length; i++)
        {
            if (runningAnimations[i] && notification[i].GetText() == Text) return;
        }

        PendingNotifications.Add(index =>
        {
            Display(Text, type, null, index);
        });
    }

    private void Display(string Text, Type type, Sprite Icon, int index)
    {
        Sprite useSprite = null;
        switch (type)
        {
            case Type.Alert:
                notification[index].SetColor(Color.yellow);
                useSprite = alertSprite;
                break;
            case Type.Hint:
                notification[index].SetColor(new Color(0.81f, 0.81f, 0.81f, 1));
                useSprite = hintSprite;
                break;
            case Type.Error:
                notification[index].SetColor(Color.red);
                useSprite = errorSprite;
                break;
        }
        notification[index].SetTitle(Text);
        // Without a caller icon, the type's sprite is tinted black; a caller icon is shown
        // untinted in white.
        if (Icon == null) notification[index].SetIcon(useSprite, Color.black);
        else notification[index].SetIcon(Icon);
        sources[index].Play();
        // Marked busy before the coroutine starts so Update cannot hand this slot to another entry
        // in the same frame.
        runningAnimations[index] = true;
        StartCoroutine(Animation(true, index));
    }

    IEnumerator WaitThenClose(float time, int index)
    {
        yield return new WaitForSeconds(time);
        StartCoroutine(Animation(false, index));
    }

    /// <summary>
    /// Slides between defaultPos and its mirror on the y axis; for example, defaultPos (0, 50)
    /// gives startPos (0, -50).
    /// </summary>
    IEnumerator Animation(bool open, int index)
    {
        Vector2 startPos = new Vector2(defaultPos.x, defaultPos.y * -1);
        if (open)
        {
            // The 5 second countdown starts with the slide-in, so the slide-in time is counted
            // inside those 5 seconds.
            StartCoroutine(WaitThenClose(5, index));
            notification[index].GetRect().anchoredPosition = startPos;
            notification[index].GetRect().gameObject.SetActive(true);
            // Becoming the first sibling makes this slot render before, and so beneath, the other
            // pool children.
            notification[index].GetRect().SetAsFirstSibling();
        }

        float ratio = 0;

        while (ratio < 1)
        {
            if (open) notification[index].GetRect().anchoredPosition = Vector2.Lerp(startPos, defaultPos, ratio);
            else notification[index].GetRect().anchoredPosition = Vector2.Lerp(defaultPos, startPos, ratio);
            // Multiplying by 4 makes each slide last about 0.25 s; at 60 fps each frame adds about
            // 0.067.
            ratio += Time.deltaTime * 4;
            yield return null;
        }
        // Snaps to the exact end point, because the loop stops at the last ratio below 1.
        if (open) notification[index].GetRect().anchoredPosition = defaultPos;
        else
        {
            notification[index].GetRect().anchoredPosition = startPos;
            notification[index].GetRect().gameObject.SetActive(false);
            runningAnimations[index] = false;
        }
    }

    private class NotificationData
    {
        
        RectTransform rect;
        Text text;
        Image icon;
        Image[] outline;

        /// <summary>
        /// The cast requires obj to be a RectTransform. The last image named "Icon" becomes the
        /// icon, and the first Text found is the title.
        /// </summary>
        public NotificationData(Transform obj)
        {
            rect = (RectTransform)obj;
            text = obj.GetComponentInChildren<Text>();
            Image[] images = obj.GetComponentsInChildren<Image>();
            // One outline entry per image named "Color".
            outline = new Image[Array.FindAll(images, image => image.gameObject.name == "Color").Length];

            int x = 0;
            foreach (Image image in images)
            {
                if (image.gameObject.name == "Icon") icon = image;
                else if (image.gameObject.name == "Color")
                {
                    outline[x] = image;
                    x++;
                }
            }
        }

        public RectTransform GetRect()
        {
            return rect;
        }

        public void SetTitle(string text)
        {
            this.text.text = text;
        }

        public void SetColor(Color color)
        {
            for (int i = 0; i < outline.Length; i++) outline[i].color = color;
        }

        public void SetIcon(Sprite icon, Color color)
        {
            this.icon.color = color;
            this.icon.sprite = icon;
        }
        public void SetIcon(Sprite icon)
        {
            this.icon.color = Color.white;
            this.icon.sprite = icon;
        }

        public string GetText()
        {
            return text.text;
        }
    }
}
