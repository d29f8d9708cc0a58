/*
 * Plays the gold sound and a pooled coin effect at the given position through the shared managers.
 */
using UnityEngine;

public class DropClick : MonoBehaviour
{
    public GameObject clashEffectPrefab;

    [Header("Sounds")]
    public AudioClip initGold;

    public void ShowGold(Vector3 pos)
    {
        InitDrop(pos);
    }

    void InitDrop(Vector3 pos)
    {
        SoundManager.instance.PlayClip(initGold, false);
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.COINS, pos);
    }
}
