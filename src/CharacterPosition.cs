/*
 * Holds inspector-set character anchor transforms for iPhone and iPad layouts, in play and
 * construction.
 */
using UnityEngine;

public class CharacterPosition : MonoBehaviour
{
    public Transform iphonePos;
    public Transform ipadPos;

    public Transform iphoneConstructionPos;
    public Transform ipadConstructionPos;
}
