/*
 * Health bar that, while active, turns to face the game camera on each GameManager update. It
 * shows the value given to SetLife as the fill of its Front image.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    private UnityEngine.UI.Image healthBar;

    private void Awake()
    {
        this.healthBar = this.transform.Find("Front").GetComponent<UnityEngine.UI.Image>();
        base.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        GameManager.OnUpdate += this.DoUpdate;
    }

    private void OnDisable()
    {
        GameManager.OnUpdate -= this.DoUpdate;
    }

    private void DoUpdate()
    {
        base.transform.LookAt(LevelSettings.instance.gameCamera.transform.position);
    }

    public void SetLife(float value)
    {
        Utils.Log("Value: " + value);
        // fillAmount is a 0 to 1 fraction, so 0.25 fills a quarter of the bar.
        this.healthBar.fillAmount = value;
    }
}
