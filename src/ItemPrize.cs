/*
 * Holds a cost; StrategicObject extends it and pays or refunds from prize.
 */
using UnityEngine;

public class ItemPrize : MonoBehaviour {

    public int prize;

}
