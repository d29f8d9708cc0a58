using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Launches itself plus arrowNumber secondary arrows taken from its own pool.
/// </summary>
public class ArrowMultiple : Arrow
{
    public ArrowMultipleSecondary arrow;
    public FenvotiaPool.Pool<ArrowMultipleSecondary> multipleArrows;
    public int arrowNumber = 4;
    public Vector2 rangeDispersion = new Vector2(2, 3);

    public int multiplePoolSize = 8;

    public float multipleOffset;

    private MeshRenderer meshRenderer;

    protected override void Awake()
    {
        base.Awake();
        meshRenderer = transform.Find("Model").GetComponent<MeshRenderer>();
    }

    protected override void Start()
    {
        base.Start();
        CreateArrowPool();
    }

    private void CreateArrowPool()
    {
        // The pool template is a disabled instance under arrowParent.
        var templateObject = Instantiate(arrow.gameObject, LevelSettings.instance.characterController.arrowParent);
        var template = templateObject.GetComponent<ArrowMultipleSecondary>();
        template.gameObject.SetActive(false);
        multipleArrows = new FenvotiaPool.Pool<ArrowMultipleSecondary>(template);
        multipleArrows.SetSize(multiplePoolSize);
    }

    public override void ThrowAction()
    {
        Utils.Log("ThrowActionBase");

        for (int i = 0; i < arrowNumber; ++i)
        {
            // Targets spread around the character. y rises by at most 1, and x shifts by rnd.x
            // times 2 to 3, so by at most 3.
            var rnd = Random.insideUnitCircle;

            var target = LevelSettings.instance.characterController.transform.position;
            target.y += Mathf.Abs(rnd.y);
            target.x += (rnd.x * Random.Range(rangeDispersion.x, rangeDispersion.y));

            if (gameObject.activeSelf)
                StartCoroutine(DelayThrowAction(target));
        }

        // Captured before base.ThrowAction.
        multipleOffset = LevelSettings.instance.characterController.GetOffsetThrowArrow();
        base.ThrowAction();
    }

    IEnumerator DelayThrowAction(Vector3 pos)
    {
        ArrowMultipleSecondary secondaryArrow;

        Utils.Log("ThrowActionSecondary");
        // Each secondary waits its own 0.2 to 0.5 s, so they launch staggered.
        yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
        Utils.Log("DelayThrowActionSecondary");
        secondaryArrow = multipleArrows.Take(true);
        
        secondaryArrow.arrowParent = this;
        secondaryArrow.transform.position = pos;
        secondaryArrow.gameObject.SetActive(true);
        secondaryArrow.ThrowAction();
    }

    /// <summary>
    /// The object is not disabled at once. Disabling it would stop the pending DelayThrowAction
    /// coroutines, so the mesh is hidden instead, and the arrow goes back to the pool only once
    /// it is disabled.
    /// </summary>
    protected override void DeactiveArrow()
    {
        StopCoroutine(arrowUpdateCoroutine);
        StopCoroutine(deactiveArrowCoroutine);

        ResetArrow();
        gameObject.transform.parent = LevelSettings.instance.characterController.arrowParent;

        StartCoroutine(WaitForDeactivate());
    }

    /// <summary>
    /// Waits 2 s, longer than any secondary delay, then restores the mesh so the next use from the
    /// pool is visible, and releases the arrow to the pool.
    /// </summary>
    IEnumerator WaitForDeactivate()
    {
        meshRenderer.enabled = false;
        yield return new WaitForSeconds(2);
        meshRenderer.enabled = true;
        LevelSettings.instance.characterController.arrowPools[poolIndex].Release(this);
        gameObject.SetActive(false);
    }
}
