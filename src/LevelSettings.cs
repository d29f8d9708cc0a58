/*
 * Builds the battle scene for the level chosen on the map. The first instance instantiates the
 * stage info, scenario, base elements and character position prefabs, and then places the
 * character. The prefabs come from LevelManager's selected level once the tutorial is done, or
 * from TutorialManager's tutorial otherwise. Any later instance destroys its own GameObject.
 */
using UnityEngine;

public class LevelSettings : MonoBehaviour {

	public CharacterController characterController;
	public GUIManager guiManager;
	public FXManager fxManager;
	public MessageManager messageManager;
	public Camera gameCamera;
	public Camera guiCamera;

	public StageInfo stageInfo;
	public CharacterPosition characterPos;
	public GameObject scenario;
	public GameObject baseElements;
	public DropClick goldChest;

	public static LevelSettings instance;

	void Awake () {
		if (instance == null) {
			instance = this;
			if (GameManager.instance.tutorialDone) {
				// Relies on LevelManager.levelSelected, which StartLevel sets before the scene
				// loads.
				stageInfo = Instantiate (LevelManager.instance.levels [LevelManager.instance.levelSelected].stageInfo).GetComponent<StageInfo> ();
				scenario = Instantiate (LevelManager.instance.levels [LevelManager.instance.levelSelected].scenario);
				baseElements = Instantiate (LevelManager.instance.levels [LevelManager.instance.levelSelected].baseElements);
				characterPos = Instantiate (LevelManager.instance.levels [LevelManager.instance.levelSelected].characterPosition).GetComponent<CharacterPosition> ();
			} else {
				stageInfo = Instantiate (TutorialManager.instance.tutorial.stageInfo).GetComponent<StageInfo> ();
				scenario = Instantiate (TutorialManager.instance.tutorial.scenario);
				baseElements = Instantiate (TutorialManager.instance.tutorial.baseElements);
				characterPos = Instantiate (TutorialManager.instance.tutorial.characterPosition).GetComponent<CharacterPosition> ();
			}
			PrepareLevel ();
		} else {
			Destroy (gameObject);
		}
	}
	
	/// <summary>
	/// Non-tablet devices use the iphonePos marker and tablets use ipadPos. Both position and
	/// rotation are copied to the character.
	/// </summary>
	private void PrepareLevel(){
		if (!GameManager.instance.deviceType.Equals (DEVICE_TYPE.TABLET)) {
			characterController.transform.position = characterPos.iphonePos.position;
			characterController.transform.rotation = characterPos.iphonePos.rotation;
		} else {
			characterController.transform.position = characterPos.ipadPos.position;
			characterController.transform.rotation = characterPos.ipadPos.rotation;
		}
	}
}
