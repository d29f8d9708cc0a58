/*
 * Button handler that, while an arrow button is linked, makes it interactable again and removes
 * the arrow at index from the equipment panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuiverButton : MonoBehaviour {

    public Button arrowButton;
    public int index;

    public void OnClickButton()
    {
        // With no linked arrow button, a click does nothing.
        if(arrowButton != null)
        {
            arrowButton.interactable = true;
            GUIManagerMenu.instance.equipmentPanelScript.RemoveArrow(index);
            SoundManager.instance.PlayClip(GUIManagerMenu.instance.equipmentPanelScript.discardSound, false);
        }
        
    }

}
