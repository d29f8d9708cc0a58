/*
 * Draws the aiming reticle on a UI canvas. UpdatePosition is called every frame of a draw; it
 * shrinks and recolours the image as tension grows and publishes a pointer rectangle in
 * reference-resolution units for aiming.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterReticleController : MonoBehaviour
{
    private RawImage image;
    public RectTransform canvasRect;
    Canvas canvas;
    RectTransform myRect;
    public Gradient reticleColors;

    Vector2 referenceResolution;

    public float reticleYOffset;

    float currentAlpha = 1;

    public float screenPointerMinSize = 0.1f;
    public float screenPointerMaxSize = 0.2f;

    /// <summary>
    /// Position comes from the pointer without the y flip; width and height fall to 0 at full
    /// tension.
    /// </summary>
    public Rect CurrentRectPointer { get; private set; }

    void Awake()
    {
        image = GetComponentInChildren<RawImage>();
        canvas = canvasRect.GetComponent<Canvas>();
        myRect = GetComponent<RectTransform>();
    }

    void Start()
    {
        DisableReticle();
        // referenceResolution stays zero until Start runs, so UpdatePosition needs Start first.
        referenceResolution = LevelSettings.instance.guiManager.referenceResolution;
    }

    public void UpdatePosition(float currentTenseTime, float timeTense, Vector2 offsetPointer)
    {
        if (currentTenseTime > timeTense)
        {
            currentTenseTime = timeTense;
        }

        float minSize = referenceResolution.y * screenPointerMinSize;
        float maxSize = referenceResolution.y * screenPointerMaxSize;

        float subSize = maxSize - minSize;
        // Shrinks linearly: with reference height 1000 and defaults it goes 200, then 150 at half
        // tension, then 100 at full.
        float size = maxSize - (subSize * (currentTenseTime / timeTense));
        Vector2 sizeTemp = new Vector2(size, size);

        CurrentRectPointer = new Rect(
            offsetPointer.x * referenceResolution.x,
            offsetPointer.y * referenceResolution.y,
            size * (1 - currentTenseTime / timeTense),
            size * (1 - currentTenseTime / timeTense));

        EnableReticle();

        float offsetColor = (currentTenseTime / timeTense);

        // Flipped for the screen-point conversion; Vector2 is a struct, so the caller's value is
        // unchanged.
        offsetPointer.y = 1 - offsetPointer.y;

        // These ratios turn reference units into canvas units so the image keeps its proportion on
        // any canvas.
        float pixelRatioW = canvasRect.sizeDelta.x / referenceResolution.x;
        float pixelRatioH = canvasRect.sizeDelta.y / referenceResolution.y;

        image.rectTransform.sizeDelta = new Vector2(sizeTemp.x * pixelRatioW, sizeTemp.y * pixelRatioH);

        Vector2 newPos = new Vector2(referenceResolution.x * offsetPointer.x, referenceResolution.y * offsetPointer.y);

        Vector2 posInCanvas = Vector2.zero;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(myRect, newPos, LevelSettings.instance.guiCamera, out posInCanvas);

        image.rectTransform.anchoredPosition = posInCanvas - (Vector2.up * reticleYOffset);

        Color actualColor = reticleColors.Evaluate(offsetColor);
        actualColor.a = currentAlpha;

        image.color = actualColor;
    }

    internal void DisableReticle()
    {
        if (image.enabled)
        {
            image.enabled = false;
        }
    }

    internal void EnableReticle()
    {
        if (!image.enabled)
        {
            image.enabled = true;
        }
    }

    public void SetVisible(bool visible)
    {
        // The new alpha takes effect on the next UpdatePosition call.
        currentAlpha = !visible ? 0 : 1;
    }
}
