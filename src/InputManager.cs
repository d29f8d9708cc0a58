/*
 * Turns touches into bow aiming and shooting for the character, and into taps on level objects.
 * Each GameManager update tick runs DoUpdate, which does nothing while paused, after death or a
 * win, or during four blocking tutorial steps. Otherwise it walks the current touches. A new touch
 * is first raycast for tappable objects. If none is hit, the player is prepared in the action
 * phase and the touch is inside the horizontal band, the touch claims the aiming and shooting
 * fingers. Dragging shifts and turns the "Model" child within MoveDelimeter limits, and lifting
 * may fire. RelaxCharacter puts back the pose recorded in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Holds the move and rotation limits, set in the Inspector, plus the model's starting pose,
    /// which Awake writes into it. Every clamp and reset reads from this object.
    /// </summary>
    [SerializeField]
    public MoveDelimeter moveBowDelimeter;

    /// <summary>
    /// Set in Start from the reference resolution width but compared with raw screen-pixel touch x,
    /// with no scaling between the two.
    /// </summary>
    private float maxTouchPosition;
    private float minTouchPosition;
    private Vector2 referenceResolution;

    /// <summary>
    /// Finger ids of the touch that aims and the touch that charges the shot; -1 means no finger is
    /// held. Only one touch is tracked for each role.
    /// </summary>
    private int moveFinger = -1;
    private int shootFinger = -1;

    private Vector3 pos;
    private Vector3 oldPos;

    private bool firstTouch;
    private bool secondTouch;

    private float deltaPosX;
    private float deltaPosY;
    private float deltaRotX;
    private float deltaRotY;

    private Vector2 newOffsetPointer;
    private Vector3 newLocalPosition;
    private Vector3 newEulerAngles;

    /// <summary>
    /// Start indexes entries 0 to 3 by screen height, so it needs at least four values. The chosen
    /// value replaces both sensivityTranslate and sensivityRotate.
    /// </summary>
    public float[] sensivityRange;
    private float sensivityTranslateX;
    private float sensivityTranslateY;

    private float sensivityRotateX;
    private float sensivityRotateY;

    public float sensivityTranslate = 0.1f;
    public float sensivityRotate = 1.0f;
    public float deadZone = 0.01f;

    /// <summary>
    /// Per-axis dead zones in pixels, derived in Start; any frame delta at or below them is
    /// dropped.
    /// </summary>
    private float deadZoneX;
    private float deadZoneY;

    /// <summary>
    /// Reset to 1 on every CalculateRotation call, then raised for fast drags.
    /// </summary>
    private float acelerateFactorX = 1.0f;
    private float acelerateFactorY = 1.0f;

    /// <summary>
    /// Pixel-per-frame thresholds: a delta of at least 10 scales by 1.5, and one of at least 20
    /// scales by 2.
    /// </summary>
    private float aceleratePointNormal = 10.0f;
    private float aceleratePointBig = 20.0f;

    private CharacterController characterController;
    private Transform modelTransform;
    private GameObject touchedObject;
    private StageInfo stageInfo;
    private Ray touchRay;
    private RaycastHit[] touchHits;
    private Coroutine waitForIdleTenseCoroutine;

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        // Needs a direct child named "Model". The starting pose is stored here in Awake so it
        // already exists before any RelaxCharacter call or drag.
        modelTransform = transform.Find("Model").transform;
        moveBowDelimeter.setInitPosition(modelTransform.localPosition);
        moveBowDelimeter.setInitRotation(modelTransform.localEulerAngles);
    }

    void Start()
    {
        stageInfo = LevelSettings.instance.stageInfo;
        referenceResolution = LevelSettings.instance.guiManager.referenceResolution;
        // Height bands map to indices: up to 710 gives 0, 711–1070 gives 1, 1071–1210 gives 2, and
        // anything taller gives 3. For example, a 1080-pixel-high screen uses sensivityRange[2].
        if (Screen.height >= 0 && Screen.height <= 710)
        {
            sensivityTranslate = sensivityRange[0];
            sensivityRotate = sensivityRange[0];
        }
        else if (Screen.height <= 1070)
        {
            sensivityTranslate = sensivityRange[1];//normal
            sensivityRotate = sensivityRange[1];//normal
        }
        else if (Screen.height <= 1210)
        {
            sensivityTranslate = sensivityRange[2];//tablet 1280
            sensivityRotate = sensivityRange[2];//tablet 1280
        }
        else
        {
            sensivityTranslate = sensivityRange[3];
            sensivityRotate = sensivityRange[3];
        }
        // A new aiming touch is accepted only for x from 10% to 100% of the reference width. With
        // a 1920 width, that is 192 to 1920 pixels.
        maxTouchPosition = referenceResolution.x;
        minTouchPosition = referenceResolution.x * 0.1f;

        // Dividing by the reference size gives a per-pixel factor. For example, 0.1 / 1920 ≈
        // 0.0000521 per pixel horizontally.
        sensivityTranslateX = sensivityTranslate / referenceResolution.x;
        sensivityTranslateY = sensivityTranslate / referenceResolution.y;

        sensivityRotateX = sensivityRotate / referenceResolution.x;
        sensivityRotateY = sensivityRotate / referenceResolution.y;

        // With deadZone 0.01 and a 1920 width this is 0.01 / 96 ≈ 0.000104 pixels, so only
        // near-zero movement is ignored.
        deadZoneX = deadZone / (referenceResolution.x * 0.05f);
        deadZoneY = deadZone / (referenceResolution.y * 0.05f);
        Utils.Log("DeadZone: " + deadZoneX + " y " + deadZoneY);
    }

    private void OnEnable()
    {
        // Starting the construction phase frees both fingers and restores the model pose.
        // OnDisable removes the same four handlers, so a disabled object no longer reacts to the
        // static events.
        StageInfo.OnConstructionPhaseStarted += OnFirstTouchUp;
        StageInfo.OnConstructionPhaseStarted += RelaxCharacter;
        GameManager.OnUpdate += DoUpdate;
        GameManager.OnPause += RelaxCharacter;
    }

    private void OnDisable()
    {
        StageInfo.OnConstructionPhaseStarted -= OnFirstTouchUp;
        StageInfo.OnConstructionPhaseStarted -= RelaxCharacter;
        GameManager.OnUpdate -= DoUpdate;
        GameManager.OnPause -= RelaxCharacter;
    }

    private void DoUpdate()
    {
        // Input is ignored entirely during these four tutorial steps, while paused, and once the
        // character has died or won.
        if (!GameManager.instance.isPaused &&
            !characterController.IsDead() &&
            !characterController.HasWin() &&
            !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP2) && 
            !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP8) &&
            !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP12) &&
            !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP2))
        {

            // Runs on any tick that passes the gate above, with or without a touch, so STEP4 and
            // STEP6 advance to the next step at once.
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4))
            {
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP5);
            }
            else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP6))
            {
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP7);
            }

            foreach (Touch t in Input.touches)
            {
                if (CheckTouchBegan(t))
                {
                    // A touch that is not over a UI element closes any open panels before the tap
                    // is looked at.
                    if(!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(t.fingerId))
                        LevelSettings.instance.guiManager.ResetPanels();
                    // A tap that hits a tappable object is used up here. OnActionDone then frees
                    // the fingers and restores the pose, so the same tap never starts aiming.
                    if (CheckAction(t.position))
                    {
                        OnActionDone();
                    }
                    else if (characterController.IsPlayerPrepared() && stageInfo.IsAction())
                    {
                        if (t.position.x >= minTouchPosition)
                        {
                            if (t.position.x <= maxTouchPosition)
                            {
                                // The same touch is passed to both handlers, so one finger both
                                // aims and charges, and moveFinger and shootFinger end up holding
                                // the same id.
                                OnFirstTouchDown(t);
                                OnSecondTouchDown(t);

                                // FTUE analytics
                                // Analytics advances only from these two exact first-session
                                // steps, so each report fires once per step.
                                if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceGo_1))
                                {
                                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaCargarFlecha);
                                    AnalyticsManager.instance.FtueStepEvent(false, false, false);
                                }
                                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaX5))
                                {
                                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaPantalla);
                                    AnalyticsManager.instance.FtueStepEvent(false, false, false);
                                }
                                // /FTUE analytics
                            }
                        }
                    }
                }
                else if (stageInfo.IsAction() && t.fingerId == moveFinger && CheckTouchMoving(t))
                {
                    // Only the aiming finger's Moved phase aims; stationary touches change
                    // nothing. oldPos is updated after the calculation, so each delta is measured
                    // from the previous moved frame.
                    pos = GetPos(t);
                    CalculateRotation();
                    oldPos = pos;
                }
                else if (stageInfo.IsAction() && CheckTouchEnded(t))
                {
                    // The aiming finger is checked first. Lifting it releases both roles and may
                    // fire, while lifting a separate shooting finger only releases the shot.
                    if (t.fingerId == moveFinger)
                    {
                        OnFirstTouchUp();
                        OnSecondTouchUp();
                    }
                    else if (t.fingerId == shootFinger)
                    {
                        OnSecondTouchUp();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears both fingers, makes the character leave the tense state when in the action phase, and
    /// recentres the model and pointer.
    /// </summary>
    private void OnActionDone()
    {
        moveFinger = -1;
        shootFinger = -1;

        if (stageInfo.IsAction())
        {
            Utils.Log("Distense");
            characterController.ChangeState(CHARACTER_STATE.DISTENSE);
        }
        RelaxCharacter();
    }
    /// <summary>
    /// Ignored while a finger already aims. Setting oldPos and pos to the same point makes the
    /// first drag delta zero.
    /// </summary>
    private void OnFirstTouchDown(Touch t = new Touch())
    {
        if (moveFinger == -1)
        {
            moveFinger = t.fingerId;
            if (!characterController.IsPreparedToTense())
            {
                characterController.ChangeState(CHARACTER_STATE.TENSE);
            }
            oldPos = pos = GetPos(t);
        }
    }
    /// <summary>
    /// Also called when the construction phase starts, so a touch held over from the action phase
    /// stops aiming. It leaves the character state as it is.
    /// </summary>
    private void OnFirstTouchUp()
    {
        moveFinger = -1;
        shootFinger = -1;

        Utils.Log("Distense");
    }

    /// <summary>
    /// From IDLE_TENSE or TENSE the character starts tensing at once and any pending wait is
    /// stopped. From any other state a coroutine waits for IDLE_TENSE first.
    /// </summary>
    private void OnSecondTouchDown(Touch t = new Touch())
    {
        if (shootFinger == -1)
        {
            Utils.Log("OnSecondTouchDown");
            if (characterController.currentState.Equals(CHARACTER_STATE.IDLE_TENSE) || characterController.currentState.Equals(CHARACTER_STATE.TENSE))
            {
                characterController.ChangeState(CHARACTER_STATE.TENSING);
                if (waitForIdleTenseCoroutine != null)
                    StopCoroutine(waitForIdleTenseCoroutine);
            }
            else
                waitForIdleTenseCoroutine = StartCoroutine(WaitForIdleTense());
            shootFinger = t.fingerId;
        }
    }
    /// <summary>
    /// Releasing from SHOT_PREPARED fires the shot. Releasing from any state other than WAIT drops
    /// back to IDLE_TENSE, and a pending tense wait is cancelled either way.
    /// </summary>
    private void OnSecondTouchUp()
    {
        shootFinger = -1;

        if (waitForIdleTenseCoroutine != null)
            StopCoroutine(waitForIdleTenseCoroutine);

        if (characterController.currentState.Equals(CHARACTER_STATE.SHOT_PREPARED))
        {
            characterController.ChangeState(CHARACTER_STATE.SHOT);
        }
        else if (!characterController.currentState.Equals(CHARACTER_STATE.WAIT))
        {
            characterController.ChangeState(CHARACTER_STATE.IDLE_TENSE);
        }
    }
    /// <summary>
    /// Checks the state once per frame end until it becomes IDLE_TENSE, then switches to TENSING.
    /// It is stopped when the shooting finger lifts or a new charge starts.
    /// </summary>
    IEnumerator WaitForIdleTense()
    {
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        while (!characterController.currentState.Equals(CHARACTER_STATE.IDLE_TENSE))
            yield return waitForEndOfFrame;

        if(characterController.currentState.Equals(CHARACTER_STATE.IDLE_TENSE) || characterController.currentState.Equals(CHARACTER_STATE.TENSE))
        { 
            characterController.ChangeState(CHARACTER_STATE.TENSING);
        }
    }

    private bool CheckTouchBegan(Touch t = new Touch())
    {
        if (t.phase.Equals(TouchPhase.Began))
        {
            return true;
        }
        return false;
    }
    private bool CheckTouchMoving(Touch t = new Touch())
    {
        if (t.phase.Equals(TouchPhase.Moved))
        {
            return true;
        }
        return false;
    }
    private bool CheckTouchEnded(Touch t = new Touch())
    {
        // A touch the system cancels ends as a lifted one, so its fingers are freed.
        if (t.phase.Equals(TouchPhase.Ended) || t.phase.Equals(TouchPhase.Canceled))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The touch's Vector2 screen position becomes a Vector3 with z equal to 0.
    /// </summary>
    private Vector3 GetPos(Touch t = new Touch())
    {
        return t.position;
    }

    /// <summary>
    /// Turns one frame of finger movement into three outputs: a pointer offset, a model position
    /// and a model rotation. Each is clamped and written straight to its target.
    /// </summary>
    private void CalculateRotation()
    {
        deltaPosX = pos.x - oldPos.x;
        deltaPosY = pos.y - oldPos.y;
        if (Mathf.Abs(deltaPosX) <= deadZoneX)
        {
            deltaPosX = 0;
        }
        if (Mathf.Abs(deltaPosY) <= deadZoneY)
        {
            deltaPosY = 0;
        }
        acelerateFactorX = 1.0f;
        acelerateFactorY = 1.0f;
        // For example, a 12-pixel horizontal delta falls in the 1.5 band and becomes 18, while a
        // 25-pixel delta doubles to 50.
        if (Mathf.Abs(deltaPosX) >= aceleratePointBig)
        {
            acelerateFactorX = 2.0f;
        }
        else if (Mathf.Abs(deltaPosX) >= aceleratePointNormal)
        {
            acelerateFactorX = 1.5f;
        }
        if (Mathf.Abs(deltaPosY) >= aceleratePointBig)
        {
            acelerateFactorY = 2.0f;
        }
        else if (Mathf.Abs(deltaPosY) >= aceleratePointNormal)
        {
            acelerateFactorY = 1.5f;
        }

        deltaPosX *= acelerateFactorX;
        deltaPosY *= acelerateFactorY;
        // The scaled pixel deltas are copied before the translation scaling, so rotation keeps its
        // own sensitivity.
        deltaRotX = deltaPosX;
        deltaRotY = deltaPosY;

        // Frame-time and per-pixel scaling. With 18 pixels, a 0.016 deltaTime and 0.1/1920, the
        // result is about 0.000015 units.
        deltaPosX *= Time.deltaTime * sensivityTranslateX;
        deltaPosY *= Time.deltaTime * sensivityTranslateY;
        // sin(π/2 + x) equals cos(x), so this value swings between 1.0 and 1.5 over time, starting
        // at 1.0.
        float sinPoint = (1.0f - Mathf.Sin(Mathf.PI / 2.0f + Time.time * 3.5f)) * 0.25f + 1.0f;

        // Vertical finger motion is subtracted on y. Both pointer axes stay within 0.05–0.95, and
        // RelaxCharacter puts the pointer back at 0.5.
        newOffsetPointer = new Vector2(characterController.offsetPointer.x + deltaPosX, characterController.offsetPointer.y - deltaPosY);
        newOffsetPointer.x = Mathf.Clamp(newOffsetPointer.x, 0.05f, 0.95f);
        newOffsetPointer.y = Mathf.Clamp(newOffsetPointer.y, 0.05f, 0.95f);
        characterController.offsetPointer = newOffsetPointer;

        // Each move subtracts 0.2–0.3 from y before the clamp. With the default ±0.1 limits and
        // tiny deltas, y lands on the lower limit. Depth stays at the starting z.
        newLocalPosition = new Vector3(modelTransform.localPosition.x + deltaPosX, modelTransform.localPosition.y + deltaPosY - sinPoint * 0.2f, moveBowDelimeter.getInitPosition().z);
        newLocalPosition.x = Mathf.Clamp(
            newLocalPosition.x,
            moveBowDelimeter.getInitPosition().x + moveBowDelimeter.minTranslateX,
            moveBowDelimeter.getInitPosition().x + moveBowDelimeter.maxTranslateX
            );
        newLocalPosition.y = Mathf.Clamp(
            newLocalPosition.y,
            moveBowDelimeter.getInitPosition().y + moveBowDelimeter.minTranlateY,
            moveBowDelimeter.getInitPosition().y + moveBowDelimeter.maxTranslateY
            );
        modelTransform.localPosition = newLocalPosition;

        // For example, with rotate sensitivity 1 and a 1920 width, an 18-pixel horizontal delta at
        // a 0.016 frame time adds about 0.00015 degrees of yaw.
        deltaRotX *= Time.deltaTime * sensivityRotateX;
        deltaRotY *= Time.deltaTime * sensivityRotateY;

        // Horizontal finger motion (deltaRotX) drives yaw (Euler Y) and vertical motion drives
        // pitch (Euler X). Euler values read back from the transform are in 0..360, so each is
        // taken as the angle nearest the initial rotation before clamping around it.
        newEulerAngles = new Vector3(
            moveBowDelimeter.getInitRotation().x + Mathf.DeltaAngle(moveBowDelimeter.getInitRotation().x, modelTransform.localEulerAngles.x) + deltaRotY,
            moveBowDelimeter.getInitRotation().y + Mathf.DeltaAngle(moveBowDelimeter.getInitRotation().y, modelTransform.localEulerAngles.y) + deltaRotX,
            moveBowDelimeter.getInitRotation().z);
        // Example: with a starting yaw of 0, a read-back of 355 gives DeltaAngle -5, so yaw
        // becomes -5 plus the delta and stays inside -10..10. Read as 355, it would have been
        // clamped straight to 10.
        newEulerAngles.x = Mathf.Clamp(
            newEulerAngles.x,
            moveBowDelimeter.getInitRotation().x + moveBowDelimeter.minRotateX,
            moveBowDelimeter.getInitRotation().x + moveBowDelimeter.maxRotateX
            );
        newEulerAngles.y = Mathf.Clamp(
            newEulerAngles.y,
            moveBowDelimeter.getInitRotation().y + moveBowDelimeter.minRotateY,
            moveBowDelimeter.getInitRotation().y + moveBowDelimeter.maxRotateY
            );
        modelTransform.localEulerAngles = newEulerAngles;
    }

    /// <summary>
    /// Restores the position and rotation recorded in Awake and centres the pointer; it leaves both
    /// fingers and the character state unchanged.
    /// </summary>
    private void RelaxCharacter()
    {
        modelTransform.localPosition = moveBowDelimeter.getInitPosition();
        modelTransform.localEulerAngles = moveBowDelimeter.getInitRotation();
        characterController.offsetPointer = new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Raycasts through every collider under the touch. Throwables count in any phase. Base
    /// elements, then tower detectors, then strategic detectors count only during construction. An
    /// open panel blocks them all.
    /// </summary>
    private bool CheckAction(Vector3 touchPos)
    {
        touchRay = LevelSettings.instance.gameCamera.ScreenPointToRay(touchPos);
        touchHits = Physics.RaycastAll(touchRay);

        // The green ray is drawn for 1000 seconds and shows only in the editor's Scene view.
        Debug.DrawRay(touchRay.origin, touchRay.direction, Color.green, 1000);

        // In the action phase panels are closed first, so the open-panel check below only blocks
        // taps during construction.
        if (stageInfo.IsAction())
            LevelSettings.instance.guiManager.ResetPanels();

        if (!LevelSettings.instance.guiManager.HasPanelOpened())
        {
                if (TouchObjectWithTag(touchHits, "ThrowableObject"))
                {
                    ClickInThrowable();
                    return true;
                }
                else if (stageInfo.IsConstruction())
                {
                    if (TouchObjectWithTag(touchHits, "BaseElement"))
                    {
                        ClickInBaseElement();
                        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP1))
                        {
                            TutorialManager.instance.FinishStep();
                            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP2);
                        }

                        return true;
                    }
                    else if (TouchObjectWithLayer(touchHits, "TowerDetector"))
                    {
                        ClickInTower();
                        return true;
                    }
                    else if (TouchObjectWithLayer(touchHits, "StrategicDetector"))
                    {
                        ClickInStrategic();
                        return true;
                    }
                }
            }

        return false;
    }

    /// <summary>
    /// Each Click handler relies on touchedObject having just been set by the TouchObjectWith call
    /// that selected it.
    /// </summary>
    private void ClickInThrowable()
    {
        LevelSettings.instance.guiManager.ResetPanels();
        touchedObject.GetComponent<ThrowableObject>().Touched();
    }
    private void ClickInBaseElement()
    {
        LevelSettings.instance.guiManager.ResetPanels();
        touchedObject.GetComponent<BaseElement>().Touched();
    }
    private void ClickInTower()
    {
        LevelSettings.instance.guiManager.ResetPanels();
        // Towers and strategic objects are looked up on the root of the hit object's hierarchy,
        // not on the detector collider itself.
        touchedObject.transform.root.GetComponent<Towers>().Touched();
    }
    private void ClickInStrategic()
    {
        LevelSettings.instance.guiManager.ResetPanels();
        touchedObject.transform.root.GetComponent<StrategicObject>().Touched();
    }

    /// <summary>
    /// Picks the first hit, in RaycastAll order, whose layer matches and stores it in
    /// touchedObject. An unknown layer name gives -1 from NameToLayer, so nothing matches.
    /// </summary>
    private bool TouchObjectWithLayer(RaycastHit[] hits, string layer)
    {
        bool touched = false;
        for (int i = 0; i < hits.Length && !touched; i++)
        {
            Utils.Log("Layer: " + hits[i].collider.gameObject.layer);
            if (hits[i].collider.gameObject.layer.Equals(LayerMask.NameToLayer(layer)))
            {
                touched = true;
                touchedObject = hits[i].collider.gameObject;
            }

        }
        return touched;
    }

    /// <summary>
    /// Same first-match scan as the layer version, comparing tags instead.
    /// </summary>
    private bool TouchObjectWithTag(RaycastHit[] hits, string tag)
    {
        bool touched = false;
        for (int i = 0; i < hits.Length && !touched; i++)
        {
            if (hits[i].collider.CompareTag(tag))
            {
                touched = true;
                touchedObject = hits[i].collider.gameObject;
            }

        }
        return touched;
    }

    /// <summary>
    /// Limits are offsets from the starting pose, in local units for translation and degrees for
    /// rotation. The starting pose lives in private fields that only Awake sets.
    /// </summary>
    [System.Serializable]
    public class MoveDelimeter
    {
        public float minTranslateX = -0.5f;
        public float maxTranslateX = 0.5f;
        public float minTranlateY = -0.1f;
        public float maxTranslateY = 0.1f;
        public float minRotateX;
        public float maxRotateX = 20f;
        public float minRotateY = -10f;
        public float maxRotateY = 10f;

        private Vector3 initPosition;
        private Vector3 initRotation;
        public void setInitPosition(Vector3 v)
        {
            initPosition = v;
        }
        public Vector3 getInitPosition()
        {
            return initPosition;
        }
        public void setInitRotation(Vector3 v)
        {
            initRotation = v;
        }
        public Vector3 getInitRotation()
        {
            return initRotation;
        }
        
    }
}
