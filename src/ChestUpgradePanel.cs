using UnityEngine;

/// <summary>
/// Names the world whose chests were upgraded. LevelManager.CompleteLevel stores it in
/// GUIManagerMenu.chestUpgradeWorld; nothing in the scripts reads it back.
/// </summary>
public class ChestUpgradePanel : MonoBehaviour {
	public enum WORLDS { WORLD2, WORLD3 }
}
