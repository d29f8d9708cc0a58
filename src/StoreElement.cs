using System;
using UnityEngine;

/// <summary>
/// One entry of the ElementsStore: the element's prefab and whether the player has it. A class, so
/// the lists that share an entry see each state change.
/// </summary>
[Serializable]
public class StoreElement
{
    public GameObject element;
    public ELEMENT_STATE state;
}
