using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes two localized texts, joined by a space, into the Text beside it (a quest's action and
/// its item, e.g. "Kill enemies with" + "Fire Arrow").
/// </summary>
public class LocalizedCombinedAsset : LocalizedAsset
{
    public string firstLocalizedKey;
    public string secondLocalizedKey;

    public override void UpdateText()
    {
        if (!string.IsNullOrEmpty(firstLocalizedKey))
        {
            GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(firstLocalizedKey) + " " + LanguageManager.Instance.GetTextValue(secondLocalizedKey);
        }
    }
}
