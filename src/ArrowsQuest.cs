/*
 * An item quest whose target item is the arrow UserManager reports unlocked.
 */
using UnityEngine;

public class ArrowsQuest : ItemQuest {

	#region methods
	public override void StartQuest()
	{
		base.StartQuest ();
		itemType = UserManager.instance.GetUnlockedArrow();
	}

    #endregion
}
