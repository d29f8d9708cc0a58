/*
 * Plays a four-frame hit flash on a quad by rewriting its mesh UVs, where each frame is one
 * quarter of a texture split into halves along both axes. Init must run before Play, because Init
 * builds the UV table and takes the mesh. Play shows the renderer and starts a coroutine that
 * steps through the frames every speed seconds, then hides the renderer after the fourth frame.
 */
using UnityEngine;
using System.Collections;

public class HitAnimation : MonoBehaviour {
	protected Mesh hitMesh;
	protected Vector2[,] uvs;
	protected int indexUV;
	protected MeshRenderer meshRend;
	public float speed=0.1f;

	void Awake(){
		useGUILayout = false;
		meshRend = GetComponent<MeshRenderer> ();
	}
	public virtual void Init(){
		// First index is the frame and second index is the vertex. The mesh needs exactly four
		// vertices for the assigned UV array to match.
		uvs = new Vector2[4,4];
		hitMesh = GetComponent<MeshFilter>().mesh;
		//------DOWN----------
		//DownLeft
		uvs[0,0].x = 0f; 		uvs[0,0].y = 0.5f;
		//DownRight
		uvs[0,1].x = 0.5f; 	uvs[0,1].y = 1f;
		//UpRight
		uvs[0,2].x = 0.5f; 		uvs[0,2].y = 0.5f;
		//UpLeft
		uvs[0,3].x = 0f; 	uvs[0,3].y = 1f;
		
		//------RIGHT----------
		//DownLeft
		uvs[1,0].x = 0.5f; 		uvs[1,0].y = 0.5f;
		//DownRight
		uvs[1,1].x = 1f; 	uvs[1,1].y = 1f;
		//UpRight
		uvs[1,2].x = 1f; 	uvs[1,2].y = 0.5f;
		//UpLeft
		uvs[1,3].x = 0.5f; 	uvs[1,3].y = 1f;
		
		//------UP----------
		//DownLeft
		uvs[2,0].x = 0f; 		uvs[2,0].y = 0f;
		//DownRight
		uvs[2,1].x = 0.5f; 	uvs[2,1].y = 0.5f;
		//UpRight
		uvs[2,2].x = 0.5f; 		uvs[2,2].y = 0f;
		//UpLeft
		uvs[2,3].x = 0f; 	uvs[2,3].y = 0.5f;
			
		//------LEFT-----------
		//DownLeft
		uvs[3,0].x = 0.5f; 		uvs[3,0].y = 0f;
		//DownRight
		uvs[3,1].x = 1f; 	uvs[3,1].y = 0.5f;
		//UpRight
		uvs[3,2].x = 1f; 	uvs[3,2].y = 0f;
		//UpLeft
		uvs[3,3].x = 0.5f; 	uvs[3,3].y = 0.5f;
		
		indexUV = 0;
	}
	public virtual void Play(){
		meshRend.enabled = true;
		indexUV = 0;
		StartCoroutine (ChangeUV ());
	}
	
	/// <summary>
	/// Each step shows one frame and then starts a new coroutine for the next one. When indexUV
	/// reaches 4 it stops and hides the mesh.
	/// </summary>
	protected virtual IEnumerator ChangeUV(){
		Vector2[] newUV = new Vector2[4];
		for(int i=0;i<4;i++){
			newUV[i] = uvs[indexUV,i];
		}
		hitMesh.uv = newUV;
		indexUV ++;
		yield return new WaitForSeconds (speed);
		if(indexUV<4){
			StartCoroutine(ChangeUV ());
		}else{
			meshRend.enabled=false;
		}
	}
}
