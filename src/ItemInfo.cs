using UnityEngine;

/// <summary>
/// Sprites and text shown for one game element; menu panels read bookIcon, gameIcon and objectName
/// from it.
/// </summary>
public class ItemInfo : MonoBehaviour{
	public Sprite gameIcon;
	public Sprite gameIconPushed;
	public Sprite gameIconDisabled;
	public Sprite gameIconDisabledPushed;
	public Sprite bookIcon;
	public Sprite bookIconPushed;
	public Sprite abilityIcon;
	public ELEMENT_TYPE previewElementType;
	public string objectName; // To set in inspector
	public string description; // To set in inspector
	public string objectPassive; // To set in inspector
	public string objectAbility; // To set in inspector

}
