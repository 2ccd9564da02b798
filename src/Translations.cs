/*
 * Sets each listed UI Text to its Portuguese, Spanish or English string according to
 * GameManager.language, and reapplies all of them whenever the language changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Translations : MonoBehaviour
{
    public Data[] data;

    private SystemLanguage current;

    void Start()
    {
        current = GameManager.language;

        for (int i = 0; i < data.Length; i++)
        {
            data[i].UpdateText();
        }
    }

    void Update()
    {
        // Polls each frame; calling Start stores the new language and refreshes every entry.
        if (GameManager.language != current)
        {
            Start();
        }
    }

    [System.Serializable]
    public class Data
    {
        public Text text;
        [TextArea]
        public string pt;

        [TextArea]
        public string en;

        [TextArea]
        public string es;

        public void UpdateText()
        {
            // Any language other than Portuguese or Spanish shows the English string.
            if (GameManager.language == SystemLanguage.Portuguese)
            {
                text.text = pt;
            }
            else if (GameManager.language == SystemLanguage.Spanish)
            {
                text.text = es;
            }
            else
            {
                text.text = en;
            }
        }
    }
}
