using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes two localized texts, joined by a space, into the Text beside it (a quest's action and
/// its item, e.g. "Kill enemies with" + "Fire Arrow").
/// </summary>
public class LocalizedCombinedAsset : MonoBehaviour
{
    public string firstLocalizedKey;
    public string secondLocalizedKey;

    void OnEnable()
    {
        GameManager.OnLanguageChanged += UpdateText;
        UpdateText();
    }

    void OnDisable()
    {
        GameManager.OnLanguageChanged -= UpdateText;
    }

    public void UpdateText()
    {
        if (!string.IsNullOrEmpty(firstLocalizedKey))
        {
            GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(firstLocalizedKey) + " " + LanguageManager.Instance.GetTextValue(secondLocalizedKey);
        }
    }
}
