/*
 * Deactivates its own GameObject on Awake, so it starts hidden.
 */
using UnityEngine;

public class DesactiveScript : MonoBehaviour {

	void Awake () 
	{
		useGUILayout = false;
        gameObject.SetActive(false);
	}
}
