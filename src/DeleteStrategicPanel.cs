/*
 * A panel that offers to remove the strategic object held in strategicDelete, shows half its price
 * as the reward, and on click removes it and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeleteStrategicPanel : MonoBehaviour
{
    public Button destroyButton;
    Text destroyText;

    [HideInInspector]
    public StrategicObject strategicDelete;

    private void Awake() {
        destroyText = destroyButton.transform.Find("Reward").GetComponent<Text>();
    }

    private void OnEnable() {
        UpdateButtons();
    }

    void UpdateButtons() {
        // Shows half the price as the reward; for example, a price of 40 shows 20.
        destroyText.text = (strategicDelete.prize / 2).ToString();

        destroyButton.onClick.RemoveAllListeners();

        destroyButton.onClick.AddListener(() => DestroyStrategic());
    }

    void DestroyStrategic() {
        strategicDelete.RemoveStrategic();
        gameObject.SetActive(false);
    }
}
