/*
 * Tags a preview child object with the element type it shows.
 */
using UnityEngine;

public class PreviewElement : MonoBehaviour
{
    public ELEMENT_TYPE type;
}
