/*
 * A quest that counts progress only for events matching its itemType, or for any event flagged as
 * tower.
 */
using UnityEngine;

public class ItemQuest : Quest {

	#region methods

	public override void StartQuest()
	{
		base.StartQuest ();
	}

	public override void AddProgression(int amount, ELEMENT_TYPE type, bool tower = false)
	{
		
		Utils.Log ("ADDPROGRESIONITEM: " + type.ToString ());
		if ((type.Equals (itemType)) || tower) {
			base.AddProgression (amount, type, tower);
		}
	}

	#endregion
}
