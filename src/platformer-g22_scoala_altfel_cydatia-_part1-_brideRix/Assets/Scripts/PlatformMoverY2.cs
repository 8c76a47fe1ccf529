/*
 * Moves the object endlessly between upY and downY with linear DOTween moves of moveTime seconds,
 * starting toward upY when isGoingUp is true. Each completed move reverses direction and starts
 * the next.
 */
using UnityEngine;
using DG.Tweening;

public class PlatformMoverY2 : MonoBehaviour {

	public float upY;
	public float downY;
	public float moveTime = 2;
	public bool isGoingUp = true;

	Transform thisTransform;

	void Awake () {
		thisTransform = transform;
	}

	void Start () {
		MovePlatform();
	}

	void MovePlatform () {

		float moveToY;
		if (isGoingUp) {
			moveToY = upY;
		} else {
			moveToY = downY;
		}

		thisTransform.DOMoveY(moveToY, moveTime).SetEase(Ease.Linear)
			.OnComplete(() => {
				isGoingUp = !isGoingUp;
				MovePlatform();
			});
	}
}
