/*
 * Steps an enemy along the waypoint chain in wayPointsInit, one segment at a time, by filling the
 * caller's PathEnemyInfo. StartPath sets the first segment. Each GetNewWayPoint call moves to the
 * next segment, or sets wpFinish to null when the last waypoint is reached.
 */
using UnityEngine;

public class PathLogic : MonoBehaviour {

    public Transform[] wayPointsInit;


	// Use this for initialization
	void Awake () {
        useGUILayout = false;
	}

    public void StartPath(ref StageInfo.PathEnemyInfo pathEnemyInfo, Transform[] wayInit)
    {
        // Passed by ref so the caller's variable itself receives the first segment, from
        // wayInit[0] to wayInit[1].
        pathEnemyInfo.wpInit = wayInit[0];
        pathEnemyInfo.wpFinish = wayInit[1];
        pathEnemyInfo.wpIndex = 1;
        pathEnemyInfo.miniPath[0] = pathEnemyInfo.wpInit;
        pathEnemyInfo.miniPath[1] = pathEnemyInfo.wpFinish;
    }

    public void GetNewWayPoint(ref StageInfo.PathEnemyInfo pathEnemyInfo)
    {
        pathEnemyInfo.wpInit = pathEnemyInfo.wpFinish;
        int index = -1;
        // The loop stops before the last element, so reaching the final waypoint finds no match
        // and ends the path; if the finish appears twice, the last match wins. Example: with four
        // waypoints and finish at index 1, the new finish is index 2.
        for (int i = 0; i < wayPointsInit.Length - 1; i++)
        {
            if (wayPointsInit[i].Equals(pathEnemyInfo.wpFinish.transform))
            {
                index = i + 1;
            }
        }

        if (index == -1)
        {
            pathEnemyInfo.wpFinish = null;
        }
        else
        {
            pathEnemyInfo.wpFinish = wayPointsInit[index];
            pathEnemyInfo.wpIndex += 1;
            pathEnemyInfo.miniPath[0] = wayPointsInit[pathEnemyInfo.wpIndex - 1];
            pathEnemyInfo.miniPath[1] = wayPointsInit[pathEnemyInfo.wpIndex];
            // Stores the new segment's length and resets step to 0 for the next segment.
            pathEnemyInfo.wpDistance = Vector3.Distance(pathEnemyInfo.miniPath[0].position, pathEnemyInfo.miniPath[1].position);
            pathEnemyInfo.step = 0f;
        }
    }

}
