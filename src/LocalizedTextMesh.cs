using TMPro;
using UnityEngine;

/// <summary>
/// LocalizedAsset for 3D text: writes into the TextMeshPro beside it, or else its TextMesh.
/// </summary>
public class LocalizedTextMesh : LocalizedAsset
{
    protected override void Write(string text)
    {
        TextMeshPro textPro = GetComponent<TextMeshPro>();
        if (textPro != null)
        {
            textPro.text = text;
        }
        else
        {
            GetComponent<TextMesh>().text = text;
        }
    }
}
