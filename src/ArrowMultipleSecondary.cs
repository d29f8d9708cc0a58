/*
 * Secondary arrow owned by an ArrowMultiple parent. When thrown, it leaves its holder and flies
 * under physics toward the character's aim point. When deactivated, it resets, goes back to the
 * parent's multipleArrows pool, and is parked inactive under the character's arrow holder.
 */
using UnityEngine;

public class ArrowMultipleSecondary : Arrow
{
    [HideInInspector]
    public ArrowMultiple arrowParent;

    protected override void DeactiveArrow()
    {
        StopAllCoroutines();

        ResetArrow();
        // Released only after ResetArrow, so the pool gets the arrow back in its reset state;
        // arrowParent must be set before this runs.
        arrowParent.multipleArrows.Release(this);
        gameObject.transform.parent = LevelSettings.instance.characterController.arrowParent;
        gameObject.SetActive(false);
    }

    public override void ThrowAction()
    {
        Utils.Log("Objetivo: " + LevelSettings.instance.characterController.GetPositionArrow());
        Utils.Log("OffsetThrowArrow: " + arrowParent.multipleOffset);

        // Unparenting stops the holder's transform from carrying the arrow during flight.
        transform.parent = null;

        setOffsetY(LevelSettings.instance.characterController.bowScript.offsetY_general, LevelSettings.instance.characterController.bowScript.offsetY_shot);
        Vector3 point = LevelSettings.instance.characterController.GetPositionArrow();
        Vector3 dir = (point - this.transform.position).normalized;

        body.isKinematic = false;
        trailRenderer.enabled = true;
        float force;
        force = LevelSettings.instance.characterController.GetForceThrowArrow();

        body.AddForce(dir * force, ForceMode.Impulse);
        // The vertical shot offset shrinks by the parent's multipleOffset fraction, e.g. 0.5 with
        // multipleOffset 0.2 becomes 0.4.
        offsetY_shot *= (1 - arrowParent.multipleOffset);
        flying = true;

        soundManager.PlayClip(throwSounds[Random.Range(0, throwSounds.Length)], false);

        arrowUpdateCoroutine = StartCoroutine(ArrowUpdate());
        // Deactivation is scheduled 2.5 seconds after launch; DeactiveArrow stops all coroutines,
        // so both coroutines started here end with it.
        deactiveArrowCoroutine = StartCoroutine(DeactiveArrowDelayed(2.5f));
    }
}
