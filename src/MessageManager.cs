/*
 * Shows the battle's on-screen messages: one shared Message for the ready, aim, go and death
 * banners, plus pooled Message and MessageText copies for skull-shot icons and damage numbers
 * placed over world positions. ShowMessage picks the sprite or number for a type, places and
 * starts it, then launches a coroutine. That coroutine waits until the message's isShowing flag
 * turns false, returns pooled copies and runs the caller's callback. NextMessageAction chains
 * READY, AIM and GO through those callbacks. The READY and GO cases also advance the saved
 * first-time-user step and send an analytics event.
 */
using FenvotiaPool;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MessageManager : MonoBehaviour
{
    public Sprite ready;
    public Sprite aim;
    public Sprite go;
    /// <summary>
    /// DEATHS picks one of these at random; Random.Range with ints excludes the upper bound, so the
    /// index stays below Length, and the array needs at least one sprite.
    /// </summary>
    public Sprite[] deaths;
    public Sprite skullShot;

    public Message generalMessage;
    public Message skullShotMessage;
    public MessageText damageMessage;

    /// <summary>
    /// Pools for the messages that can appear several at once; generalMessage is a single shared
    /// instance and is never pooled.
    /// </summary>
    private Pool<Message> skullshotMessages;
    private Pool<MessageText> damageMessages;

    /// <summary>
    /// Hold the copy taken by the current ShowMessage call so the wait coroutine started after the
    /// switch gets that same copy; the coroutine keeps its own reference, so a later call
    /// overwriting these fields does not affect it.
    /// </summary>
    private Message skullshotMsg;
    private MessageText damageMsg;

    /// <summary>
    /// Scratch value shared by the SKULLSHOT and DAMAGE placement code.
    /// </summary>
    private Vector3 fixedPos;

    private static Action vr;

    void Awake()
    {
        // Each pool is built from the scene template, which is then deactivated so only copies
        // taken from the pool appear.
        skullshotMessages = new Pool<Message>(skullShotMessage);
        skullshotMessages.SetSize(5);
        skullShotMessage.gameObject.SetActive(false);

        damageMessages = new Pool<MessageText>(damageMessage);
        damageMessages.SetSize(18);
        damageMessage.gameObject.SetActive(false);
    }


    /// <summary>
    /// position is used only by SKULLSHOT and DAMAGE, and amount and critical only by DAMAGE;
    /// callback runs once the shown message has finished.
    /// </summary>
    public void ShowMessage(MESSAGE_TYPE type, System.Action callback = null, Vector3 position = new Vector3(), int amount = 0, bool critical = false)
    {
        switch (type)
        {
            case MESSAGE_TYPE.READY:
                Utils.Log("TUTORIALSTEP1: " + TutorialManager.instance.currentStep);
                Utils.Log("CURRENTFTUESTEP1: " + PersistentDataObject.instance.GetFtueStep());

                // Only the first matching branch runs: tutorial step STEP4 takes priority and sets
                // ApareceReady_1, otherwise a saved PulsaStartBattle_n step becomes
                // ApareceReady_n; any other step is left unchanged and no event is sent.
                if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_1);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaStartBattle_2))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_2);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaStartBattle_3))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_3);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaStartBattle_4))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_4);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaStartBattle_5))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_5);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.PulsaStartBattle_6))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceReady_6);
                    AnalyticsManager.instance.FtueStepEvent();
                }

                generalMessage.ChangeMessage(type, ready, 0.5f, 0.5f);
                break;
            case MESSAGE_TYPE.AIM:
                generalMessage.ChangeMessage(type, aim, 0.5f, 0.3f);
                break;
            case MESSAGE_TYPE.GO:
                Utils.Log("TUTORIALSTEP2: " + TutorialManager.instance.currentStep);
                Utils.Log("CURRENTFTUESTEP2: " + PersistentDataObject.instance.GetFtueStep());
                // Moves a saved ApareceReady_n step to ApareceGo_n, so GO records progress only
                // after READY did for the same n.
                if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_1))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_1);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_2))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_2);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_3))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_3);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_4))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_4);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_5))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_5);
                    AnalyticsManager.instance.FtueStepEvent();
                }
                else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceReady_6))
                {
                    PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceGo_6);
                    AnalyticsManager.instance.FtueStepEvent();
                }

                generalMessage.ChangeMessage(type, go, 0.2f, 0.5f);
                break;
            // These two types show nothing here but still reach the final else below, so their
            // callback runs once generalMessage is not showing, which may be at once.
            case MESSAGE_TYPE.LAST_WAVE:
                break;
            case MESSAGE_TYPE.WAVES:
                break;
            case MESSAGE_TYPE.DEATHS:
                generalMessage.ChangeMessage(type, deaths[UnityEngine.Random.Range(0, deaths.Length)], 1f, 2f, 2f, true);

                break;
            case MESSAGE_TYPE.SKULLSHOT:
                // Viewport coordinates run from 0 to 1; subtracting 0.5 centres them and scaling
                // by the canvas size gives a local offset. Example: viewport (0.75, 0.25) on a
                // 1920×1080 canvas gives (480, -270).
                fixedPos = LevelSettings.instance.gameCamera.WorldToViewportPoint(position);
                fixedPos.x -= 0.5f;
                fixedPos.y -= 0.5f;

                // The copy taken from the pool is placed and activated before ChangeMessage starts
                // its animation.
                skullshotMsg = skullshotMessages.Take();
                skullshotMsg.gameObject.transform.localPosition = new Vector3(fixedPos.x * LevelSettings.instance.guiManager.canvasRect.width,
                    fixedPos.y * LevelSettings.instance.guiManager.canvasRect.height, 0.0f);
                skullshotMsg.gameObject.SetActive(true);
                skullshotMsg.ChangeMessage(type, skullShot, 0.3f, 1f, 1.2f);
                break;
            case MESSAGE_TYPE.DAMAGE:
                // No damage number is shown once the player is dead, so none is awaited below.
                if (!LevelSettings.instance.characterController.IsDead())
                {

                    fixedPos = LevelSettings.instance.gameCamera.WorldToViewportPoint(position);
                    fixedPos.x -= 0.5f;
                    fixedPos.y -= 0.5f;


                    damageMsg = damageMessages.Take();
                    damageMsg.gameObject.transform.localPosition = new Vector3(fixedPos.x * LevelSettings.instance.guiManager.canvasRect.width,
                        fixedPos.y * LevelSettings.instance.guiManager.canvasRect.height, 0.0f);
                    damageMsg.gameObject.SetActive(true);
                    damageMsg.ChangeMessage(type, amount, 0.3f, 1f, critical);

                }




                break;
        }

        // Picks the instance to wait on: the pooled copy just taken for SKULLSHOT and DAMAGE,
        // otherwise the shared generalMessage.
        if (type.Equals(MESSAGE_TYPE.SKULLSHOT))
        {
            StartCoroutine(WaitForMessageEnd(skullshotMsg, callback));
        }
        else if (type.Equals(MESSAGE_TYPE.DAMAGE))
        {
            // Repeats the IsDead check so no wait is started for a copy that was never taken in
            // this call.
            if (!LevelSettings.instance.characterController.IsDead())
            {
                StartCoroutine(WaitForMessageTextEnd(damageMsg, callback));
            }
        }
        else
        {
            StartCoroutine(WaitForMessageEnd(generalMessage, callback));
        }
    }

    // Show generalMessage until finish
    IEnumerator WaitForMessageEnd(Message msg, System.Action callback)
    {
        // One WaitForEndOfFrame is reused for every poll instead of allocating one per frame; if
        // the message is already hidden, the loop is skipped and the callback runs in the same
        // frame.
        var waitForEndOfFrame = new WaitForEndOfFrame();
        while (msg.isShowing)
        {
            yield return waitForEndOfFrame;
        }

        // Only skull-shot copies go back to their pool; generalMessage also comes through here and
        // stays out of it. The release happens before the callback runs.
        if (msg.type.Equals(MESSAGE_TYPE.SKULLSHOT))
        {
            skullshotMessages.Release(msg);
        }
        if (callback != null)
        {
            callback();
        }
    }

    IEnumerator WaitForMessageTextEnd(MessageText msg, System.Action callback)
    {
        var waitForEndOfFrame = new WaitForEndOfFrame();
        while (msg.isShowing)
        {
            yield return waitForEndOfFrame;
        }

        // Damage copies return to their pool once their fade has ended, before the callback.
        if (msg.type.Equals(MESSAGE_TYPE.DAMAGE))
        {
            damageMessages.Release(msg);
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Each step shows its message and starts the next one from that message's callback, so AIM
    /// waits for READY to end and GO for AIM; after GO the character is set to READY. The other
    /// types do nothing, and passing AIM or GO starts the chain partway.
    /// </summary>
    public void NextMessageAction(MESSAGE_TYPE msg)
    {
        switch (msg)
        {
            case MESSAGE_TYPE.READY:
                ShowMessage(MESSAGE_TYPE.READY, () =>
                {
                    NextMessageAction(MESSAGE_TYPE.AIM);
                });
                break;
            case MESSAGE_TYPE.AIM:
                ShowMessage(MESSAGE_TYPE.AIM, () =>
                {
                    NextMessageAction(MESSAGE_TYPE.GO);
                });
                break;
            case MESSAGE_TYPE.GO:
                ShowMessage(MESSAGE_TYPE.GO, () =>
                {
                    LevelSettings.instance.characterController.ChangeState(CHARACTER_STATE.READY);
                });
                break;
            case MESSAGE_TYPE.LAST_WAVE:
                break;
            case MESSAGE_TYPE.WAVES:
                break;
            case MESSAGE_TYPE.DEATHS:
                break;
            case MESSAGE_TYPE.SKULLSHOT:
                break;
            case MESSAGE_TYPE.DAMAGE:
                break;

        }
    }

}
