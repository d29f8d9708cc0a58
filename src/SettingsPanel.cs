/*
 * Settings panel controls that store music and sound volumes on GameManager and apply them to
 * SoundManager. Other handlers record which GUI element was used for analytics.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour {
    
    public Button closeButton;
    public Button musicOnButton;
    public Button musicOffButton;
    public Button soundsOnButton;
    public Button soundsOffButton;
    public Button privacySettingsButton;
    public Button restoreButton;
    public Button creditsButton;

    void Awake()
    {
        closeButton.onClick.AddListener(GUIManagerMenu.instance.CloseSettingsPanel);

        // Hides the child named "PanelDown" through AdsManager when the panel wakes.
        AdsManager.SetGameObjectActive(this.gameObject, "PanelDown", 0, false);

    }
    
    /// <summary>
    /// Music is either on or off, with volume 1 or 0. The value is stored on GameManager, applied
    /// to the SoundManager, and then EventsManager.CastChangeSound is raised.
    /// </summary>
    public void SetMusic(bool actived)
    {
        if(actived)
        {
            GameManager.instance.musicVolume = 1.0f;
        }
        else
        {
            GameManager.instance.musicVolume = 0.0f;
        }
        SoundManager.instance.SetVolumeMusic(GameManager.instance.musicVolume); 
        EventsManager.CastChangeSound();
    }

    /// <summary>
    /// Works like SetMusic, but applies the volume through SetVolumeAll.
    /// </summary>
    public void SetSounds(bool actived)
    {
        if (actived)
        {
            GameManager.instance.soundVolume = 1.0f;
        }
        else
        {
            GameManager.instance.soundVolume = 0.0f;
        }
        SoundManager.instance.SetVolumeAll(GameManager.instance.soundVolume);
        EventsManager.CastChangeSound();
    }

    /// <summary>
    /// Only records "creditos" as the GUI interactor and reports it; showing the credits is not
    /// done here.
    /// </summary>
    public void ShowCredits()
    {
        PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "creditos");
        AnalyticsManager.instance.UseGUI();
    }

    /// <summary>
    /// With no network, nothing is recorded and no page opens.
    /// </summary>
    public void ShowPrivacySettings()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "privacidad");
            AnalyticsManager.instance.UseGUI();
            Application.OpenURL("https://studio.example/product-privacy/");
        }
    }
}
