/*
 * Animates an indicator quad by swapping its mesh UVs between two fixed sets every speed seconds.
 * The swapping runs forever from a coroutine started in Start.
 */
using System.Collections;
using UnityEngine;

public class IndicatorAnimation : MonoBehaviour
{
    private Mesh indicatorMesh;
    private int indexUV;
    /// <summary>
    /// Two rows of four UVs, one per vertex. The mesh needs exactly four vertices for the uv
    /// assignment to be accepted.
    /// </summary>
    private Vector2[,] uvs = new Vector2[2, 4];
    public float speed = 0.025f;

    private void Awake()
    {
        useGUILayout = false;
    }

    public void Start()
    {
        indicatorMesh = GetComponent<MeshFilter>().mesh;

        uvs[0, 0] = new Vector2(0, 0);
        uvs[0, 1] = new Vector2(1, 1);
        uvs[0, 2] = new Vector2(0, 1);
        uvs[0, 3] = new Vector2(1, 0);

        uvs[1, 0] = new Vector2(0, 1);
        uvs[1, 1] = new Vector2(1, 0);
        uvs[1, 2] = new Vector2(1, 1);
        uvs[1, 3] = new Vector2(0, 0);

        indexUV = 0;
        Vector2[] newUV = new Vector2[4];

        for (int i = 0; i < 4; i++)
        {
            newUV[i] = uvs[indexUV, i];
        }
        indicatorMesh.uv = newUV;

        // The coroutine's first pass runs at once and switches to row 1 before its first wait.
        StartCoroutine(ChangeUV());
    }

    public void Reset()
    {
    }

    private IEnumerator ChangeUV()
    {
        while (true)
        {
            indexUV = (indexUV + 1) % 2;
            Vector2[] newUV = new Vector2[4];

            for (int i = 0; i < 4; i++)
            {
                newUV[i] = uvs[indexUV, i];
            }
            indicatorMesh.uv = newUV;

            // The default of 0.025 s gives up to 40 swaps a second, limited by the frame rate.
            yield return new WaitForSeconds(speed);
        }
    }

}
