/*
 * Moves this object between upY and downY with eased tweens of moveTime, starting toward upY when
 * isGoingUp is set; each completion flips the direction and starts the next leg, with no end
 * condition.
 */
using UnityEngine;
using DG.Tweening;

public class PlatformMoverY : MonoBehaviour {
    public float moveTime = 2.0F;
    public float upY;
    public float downY;
    public bool isGoingUp = true;

    private Transform thisTransform;

    private void Awake() {
        thisTransform = transform;
    }

    // Start is called before the first frame update
    void Start() {
        MovePlatform();
    }

    private void MovePlatform() {
        var y = 0.0F;

        if (isGoingUp) {
            y = upY;
        }
        else {
            y = downY;
        }

        thisTransform.DOMoveY(y, moveTime).SetEase(Ease.InOutQuad).OnComplete(() => {
            isGoingUp = !isGoingUp;
            MovePlatform();
        });
    }
}
