using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop screen. It opens on one zone; zones holds one object per ZONE value, in enum order.
/// </summary>
public class ShopPanel : MonoBehaviour {
	public enum ZONE { GEMS }

	public Button closeButton;
	public GameObject[] zones;

	void Awake() {
		closeButton.onClick.AddListener(GUIManagerMenu.instance.CloseShopPanel);
	}

	public void ShowZone(ZONE zone) {
		for (int i = 0; i < zones.Length; i++) {
			zones[i].SetActive(i == (int)zone);
		}
	}
}
