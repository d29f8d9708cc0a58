/*
 * Holds the UI references for one reward row that LevelUnlockPanel fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUnlockContainer : MonoBehaviour {
	public Image icon;
	public LocalizedAsset text;
	public Image fill;
	public Text progression;
	public Text unlockedText;

}
