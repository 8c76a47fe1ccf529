/*
 * Moves the platform back and forth between leftX and rightX with linear DOTween moves of moveTime
 * seconds, starting toward rightX when isGoingRight is true. Each finished move flips direction
 * and starts the next one.
 */
using UnityEngine;
using DG.Tweening;

public class PlatformMoverX2 : MonoBehaviour {

	public float leftX;
	public float rightX;
	public float moveTime = 2;
	public bool isGoingRight = true;

	Transform thisTransform;

	void Awake () {
		thisTransform = transform;
	}

	void Start () {
		MovePlatform();
	}

	void OnCollisionEnter2D (Collision2D collision) {
		if (collision.collider.tag == "human") {
			// Parenting the human to the platform while they touch makes it ride along with the
			// tween.
			collision.collider.transform.parent = thisTransform;
		}
	}

	void OnCollisionExit2D (Collision2D collision) {
		if (collision.collider.tag == "human") {
			collision.collider.transform.parent = null;
		}
	}

	void MovePlatform () {

		float moveToX;
		if (isGoingRight) {
			moveToX = rightX;
		} else {
			moveToX = leftX;
		}

		thisTransform.DOMoveX(moveToX, moveTime).SetEase(Ease.Linear)
			.OnComplete(() => {
				isGoingRight = !isGoingRight;
				MovePlatform();
			});
	}
}
