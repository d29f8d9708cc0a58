using UnityEngine;

public class ArrowRadius : Arrow
{
    public float effectiveRadius = 1.0f;

	protected override void OnTriggerEnter(Collider other)
	{
		base.OnTriggerEnter(other);
		// Every trigger contact that stops the arrow also causes an explosion over effectiveRadius.
		if (!flying) ExplodeArrow(effectiveRadius);
	}
}
