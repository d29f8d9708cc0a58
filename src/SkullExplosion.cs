/*
 * FX add-on that ejects this object's EjectParts pieces when the pooled effect plays.
 */
using UnityEngine;

public class SkullExplosion : FX
{
    EjectParts ejectParts;

    void Awake()
    {
        useGUILayout = false;

        ejectParts = GetComponent<EjectParts>();
    }

    public override void Play()
    {
        ejectParts.EjectBroken(false);
    }
}
