/*
 * Moves this object back and forth along x between leftX and rightX, each leg an eased tween of
 * moveTime, and parents any colliding object tagged "human" to it while in contact so the rider
 * moves with it.
 */
using UnityEngine;
using DG.Tweening;

public class PlatformMoverX : MonoBehaviour {
    public float moveTime = 2.0F;
    public float leftX;
    public float rightX;
    public bool isGoingRight = true;

    private Transform thisTransform;

    private void Awake() {
        thisTransform = transform;
    }

    // Start is called before the first frame update
    void Start() {
        MovePlatform();
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (collision.collider.tag == "human") {
            collision.collider.transform.parent = thisTransform;
        }
    }

    void OnCollisionExit2D(Collision2D collision) {
        if (collision.collider.tag == "human") {
            collision.collider.transform.parent = null;
        }
    }

    private void MovePlatform() {
        var x = 0.0F;

        if (isGoingRight) {
            x = rightX;
        }
        else {
            x = leftX;
        }

        // The completion callback flips the direction and starts the next leg, so the ping-pong
        // repeats with no end condition.
        thisTransform.DOMoveX(x, moveTime).SetEase(Ease.InOutQuad).OnComplete(() => {
            isGoingRight = !isGoingRight;
            MovePlatform();
        });
    }
}
