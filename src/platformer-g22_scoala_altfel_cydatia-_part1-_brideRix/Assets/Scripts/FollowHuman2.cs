/*
 * Each frame, snaps this object to the human's position and raises the background's y to zero
 * whenever it falls below zero.
 */
using UnityEngine;

public class FollowHuman2 : MonoBehaviour {

	public Transform humanTransform;
	public Transform bgTransform;
	Transform thisTransform;

	void Awake () {
		thisTransform = transform;
	}

	void Update () {
		thisTransform.position = humanTransform.position;
		if (bgTransform.position.y < 0) {
			bgTransform.position = new Vector3(bgTransform.position.x, 0, bgTransform.position.z);
		}
	}
}
