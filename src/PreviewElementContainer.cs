/*
 * Shows the preview child that matches an item, together with its localized name and description.
 * Awake collects the PreviewElement components of elementsParent's direct children.
 * UpdateElementInfo activates each child whose type matches the item, deactivates the rest, and
 * updates both texts on a match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PreviewElementContainer : MonoBehaviour
{
    public GameObject iphoneCamera;
    public GameObject ipadCamera;
    public Transform elementsParent;

    public LocalizedAsset objectName;
    public LocalizedAsset description;

    List<PreviewElement> elements;

    // Use this for initialization
    void Awake()
    {
        elements = new List<PreviewElement>();

        foreach (Transform child in elementsParent)
        {
            // Only direct children are collected. A child without a PreviewElement adds a null
            // entry, and UpdateElementInfo would fail when it reaches that entry.
            elements.Add(child.GetComponent<PreviewElement>());
        }
    }

    public void UpdateElementInfo(ItemInfo itemInfo)
    {
        for (int j = 0; j < elements.Count; j++)
        {
            // When no child matches, all children are hidden and the name and description keep
            // their previous keys.
            if (elements[j].type.Equals(itemInfo.previewElementType))
            {

                objectName.localizedKey = itemInfo.objectName;
                objectName.UpdateText();

                description.localizedKey = itemInfo.description;
                description.UpdateText();

                elements[j].gameObject.SetActive(true);
            }
            else {
                elements[j].gameObject.SetActive(false);
            }
        }
    }
}
