/*
 * Gives a clickable sprite hover and press feedback. Entering the mouse selects child 1 of its
 * ObjectSequence and leaving selects child 0. A press shrinks the sprite and raises OnClick with
 * isRight.
 */
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

public class ButtonController : MonoBehaviour {
    public bool isRight = false;

    ObjectSequence thisSequence;
    Transform thisTransform;
    Vector3 originalScale;

    public event UnityAction<bool> OnClick;

    void Awake() {
        thisSequence = GetComponent<ObjectSequence>();
        thisTransform = GetComponent<Transform>();
        originalScale = thisTransform.localScale;
    }

    void OnMouseEnter() {
        thisSequence.setCurrentChildIndex(1);
    }
    void OnMouseExit() {
        thisSequence.setCurrentChildIndex(0);
    }
    void OnMouseDown() {
        // Shrinks to 80% of the scale cached in Awake. OnMouseUp restores that cached value, so
        // repeated presses never compound.
        thisTransform.localScale = originalScale * 0.8f;
        OnClick?.Invoke(isRight);
    }

    void OnMouseUp() {
        thisTransform.localScale = originalScale;
    }
}
