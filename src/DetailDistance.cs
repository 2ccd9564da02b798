/*
 * Turns groups of scene detail objects on or off by a saved quality level, and each frame shows or
 * hides the children of active groups by their distance from the camera. OnEnable reads the
 * distance and quality from PlayerPrefs, falling back to 100 and Low, and applies them through the
 * two setters, which also write them back. OnDisable flushes PlayerPrefs to disk. Update only
 * culls children of groups left active by the quality setting.
 */
using System;
using UnityEngine;

public class DetailDistance : MonoBehaviour {

    public Transform cameraTransform;
    public Transform[] details;
    DetailDistance map2;
    int builtIndex;
    public float distance = 100;
    public enum DetailQuality
    {
        Off,
        Low,
        Medium,
        High
    }
    DetailQuality currentQuality = DetailQuality.High;
    void Awake()
    {
        builtIndex = gameObject.scene.buildIndex;
    }
    void OnEnable()
    {
        float d = PlayerPrefs.GetFloat("DetailDistance_Dist", -1);

        // -1 marks a missing key, so a stored distance of exactly -1 would also become 100.
        if (d == -1)
        {
            d = 100;
        }
        int q = PlayerPrefs.GetInt("DetailDistance_Quality", -1);

        if (q == -1)
        {
            q = (int)DetailQuality.Low;
        }
       
        SetDetailDistance(d);
        SetDetailQuality((DetailQuality)q);
    }
    void OnDisable()
    {
        PlayerPrefs.Save();
    }
    public void SetDetailDistance(float distance)
    {
        this.distance = distance;
        PlayerPrefs.SetFloat("DetailDistance_Dist", distance);
    }
    public void SetDetailQuality(DetailQuality quality)
    {
        PlayerPrefs.SetInt("DetailDistance_Quality", (int)quality);
        // High activates every group. Medium and Low keep only groups whose name contains that
        // word, so "Rocks_Low" is active only under Low. Off hides them all.
        if (quality == DetailQuality.High)
        {
            for (int i = 0; i < details.Length; i++)
            {
                // The catch skips entries that throw, such as a null element, so the remaining
                // groups still activate.
                try
                {
                    details[i].gameObject.SetActive(true);
                }
                catch
                {
                }
            }
        }
        else if (quality == DetailQuality.Medium)
        {
            for (int i = 0; i < details.Length; i++)
            {
                details[i].gameObject.SetActive(details[i].name.Contains("Medium"));
            }
        }
        else if (quality == DetailQuality.Low)
        {
            for (int i = 0; i < details.Length; i++)
            {
                details[i].gameObject.SetActive(details[i].name.Contains("Low"));
            }
        }
        else
        {
            for (int i = 0; i < details.Length; i++)
            {
                details[i].gameObject.SetActive(false);
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        // If no camera is tagged main, Camera.main is null and .transform throws. The catch
        // swallows that, so the lookup is retried next frame.
        if (cameraTransform == null)
        {
            try
            {
                cameraTransform = Camera.main.transform;
            }
            catch
            {
            }
        }
        if (cameraTransform == null)
        {
            return;
        }
        for (int i = 0; i < details.Length; i++)
        {
            if (details[i].gameObject.activeSelf)
            {
                for (int x = 0; x < details[i].childCount; x++)
                {
                    // The check is inclusive and covers direct children only. With distance 100, a
                    // child exactly 100 units away stays active.
                    if (Vector3.Distance(details[i].GetChild(x).position, cameraTransform.position) <= distance)
                    {
                        details[i].GetChild(x).gameObject.SetActive(true);
                    }
                    else
                    {
                        details[i].GetChild(x).gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
