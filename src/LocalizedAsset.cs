using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes the text of localizedKey in the current language into the Text beside it: when enabled,
/// when the language changes, and when a caller sets a new key and calls UpdateText. An empty key
/// leaves the Text to the code that writes it.
/// </summary>
public class LocalizedAsset : MonoBehaviour
{
    public string localizedKey;

    void OnEnable()
    {
        GameManager.OnLanguageChanged += UpdateText;
        UpdateText();
    }

    void OnDisable()
    {
        GameManager.OnLanguageChanged -= UpdateText;
    }

    public virtual void UpdateText()
    {
        if (!string.IsNullOrEmpty(localizedKey))
        {
            Write(LanguageManager.Instance.GetTextValue(localizedKey));
        }
    }

    protected virtual void Write(string text)
    {
        GetComponent<Text>().text = text;
    }
}
