/*
 * Controls one chest button on the map by its chest type and state. InitChest hides the button for
 * NO_CHEST, sets the sprite from LevelManager's chest sprites, and applies the state. UnlockChest
 * starts an endless shake and glow and attaches OpenChest as the click handler. OpenChest hides
 * the button, opens the chest panel for this type, and stops the shake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MapChestButton : MonoBehaviour
{
    public LevelManager.CHEST_STATE state;
    public GachaManager.CHEST_TYPES type;
    Tweener shakeTween;
    Image image;
    Button openButton;
    
    public ParticleSystem glowChest;
    ParticleSystem.EmissionModule emission;

    private void Awake()
    {
        image = GetComponent<Image>();
        openButton = GetComponent<Button>();
        emission = glowChest.emission;
    }

    public void InitChest()
    {
        // These components are fetched again here because Awake does not run on an inactive
        // object, so InitChest can be called before Awake has set them.
        if (image == null) image = GetComponent<Image>();
        if (openButton == null) openButton = GetComponent<Button>();

        if (type.Equals(GachaManager.CHEST_TYPES.NO_CHEST))
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Types not listed here keep whatever sprite the Image already has.
            switch (type)
            {
                case GachaManager.CHEST_TYPES.WOODEN_CHEST:
                    image.sprite = LevelManager.instance.woodenChestSprite;
                    break;
                case GachaManager.CHEST_TYPES.EPIC_CHEST:
                    image.sprite = LevelManager.instance.epicChestSprite;
                    break;
                case GachaManager.CHEST_TYPES.EVIL_CHEST:
                    image.sprite = LevelManager.instance.evilChestSprite;
                    break;
                case GachaManager.CHEST_TYPES.MAGIC_CHEST:
                    image.sprite = LevelManager.instance.magicChestSprite;
                    break;
            }
            
            switch (state)
            {
                // A locked chest keeps its button visible but gets no OpenChest listener from this
                // class.
                case LevelManager.CHEST_STATE.LOCKED:
                    glowChest.gameObject.SetActive(false);
                    break;
                case LevelManager.CHEST_STATE.UNLOCKED:
                    UnlockChest();
                    break;
                case LevelManager.CHEST_STATE.OPENED:
                    glowChest.gameObject.SetActive(false);
                    openButton.gameObject.SetActive(false);
                    break;
            }
        }
        
    }

    public void UnlockChest()
    {
        Utils.Log("UnlockChest");
        // Shakes for 3 seconds with strength 5 and vibrato 30, and SetLoops(-1) repeats it without
        // end. The tween is stored so OpenChest can kill it.
        shakeTween = transform.DOShakePosition(3, 5, 30).SetLoops(-1).SetEase(Ease.InOutExpo);
        glowChest.gameObject.SetActive(true);
        state = LevelManager.CHEST_STATE.UNLOCKED;
        
        // Clearing listeners first keeps repeated unlocks from attaching OpenChest more than once.
        openButton.onClick.RemoveAllListeners();
        openButton.onClick.AddListener(OpenChest);
    }

    public void OpenChest()
    {
        Utils.Log("OpenChest");
        openButton.onClick.RemoveAllListeners();
        glowChest.gameObject.SetActive(false);
        state = LevelManager.CHEST_STATE.OPENED;
        openButton.gameObject.SetActive(false);
        GUIManagerMenu.instance.OpenChestPanel(type);
        // Kill(true) completes the tween before killing it, so the button ends at the shake's end
        // position instead of mid-shake.
        shakeTween.Kill(true);
        AnalyticsManager.instance.MapChest();
    }
}
