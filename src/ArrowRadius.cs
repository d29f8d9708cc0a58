using UnityEngine;

public class ArrowRadius : Arrow
{
    public float effectiveRadius = 1.0f;

	protected override void OnTriggerEnter(Collider other)
	{
		base.OnTriggerEnter(other);
		// Every trigger contact also causes an explosion over effectiveRadius.
		ExplodeArrow(effectiveRadius);
	}
}
