/*
 * Plays an electric hit effect by stepping a mesh through seven four-entry UV frames, one every
 * speed seconds, then hiding the renderer. Init must run before ChangeUV to fill the frame table
 * and fetch the mesh.
 */
using UnityEngine;
using System.Collections;

public class HitAnimationElectric : HitAnimation {

	void Awake () 
	{
		useGUILayout = false;
		meshRend = GetComponent<MeshRenderer> ();
	}
	
	public override void Init()
	{
		// Mesh.uv must match the vertex count, so four entries per frame require a four-vertex
		// mesh.
		uvs = new Vector2 [7,4];
		// Reading MeshFilter.mesh gives this object its own mesh instance, so UV changes leave the
		// shared asset alone.
		hitMesh = GetComponent<MeshFilter>().mesh;

		uvs[0, 0] = new Vector2(0.0f, 0.5f);
		uvs[0, 1] = new Vector2(0.5f, 1f);
		uvs[0, 2] = new Vector2(0.5f, 0.5f);
		uvs[0, 3] = new Vector2(0.0f, 1f);

		uvs[1, 0] = new Vector2(0.0f, 0f);
		uvs[1, 1] = new Vector2(0.0f, 0f);
		uvs[1, 2] = new Vector2(0.0f, 0f);
		uvs[1, 3] = new Vector2(0.0f, 0f);

		uvs[2, 0] = new Vector2(0.5f, 0.5f);
		uvs[2, 1] = new Vector2(1f, 1f);
		uvs[2, 2] = new Vector2(1.0f, 0.5f);
		uvs[2, 3] = new Vector2(0.5f, 1.0f);

		uvs[3, 0] = new Vector2(0.0f, 0f);
		uvs[3, 1] = new Vector2(0.0f, 0f);
		uvs[3, 2] = new Vector2(0.0f, 0f);
		uvs[3, 3] = new Vector2(0.0f, 0f);

		uvs[4, 0] = new Vector2(0.0f, 0.0f);
		uvs[4, 1] = new Vector2(0.5f, 0.5f);
		uvs[4, 2] = new Vector2(0.5f, 0f);
		uvs[4, 3] = new Vector2(0f, 0.5f);

		uvs[5, 0] = new Vector2(0.0f, 0f);
		uvs[5, 1] = new Vector2(0f, 0f);
		uvs[5, 2] = new Vector2(0f, 0f);
		uvs[5, 3] = new Vector2(0f, 0f);

		uvs[6, 0] = new Vector2(0.5f, 0f);
		uvs[6, 1] = new Vector2(1f, 0.5f);
		uvs[6, 2] = new Vector2(1.0f, 0.0f);
		uvs[6, 3] = new Vector2(0.5f, 0.5f);

		indexUV = 0;
	}
	
	protected override IEnumerator ChangeUV()
	{
		Vector2[] newUV = new Vector2[4];
		
		for (int i = 0; i < 4; i++)
			newUV[i] = uvs[indexUV, i];
		
		hitMesh.uv = newUV;
		
		// Each call shows one frame and restarts itself after the wait until all seven are shown,
		// then hides the mesh; indexUV is reset only by Init, so replaying needs Init first.
		indexUV++;
		yield return new WaitForSeconds(speed);
		
		if (indexUV < 7) {
			StartCoroutine(ChangeUV());
		} else {
			meshRend.enabled = false;
		}
	}

}
