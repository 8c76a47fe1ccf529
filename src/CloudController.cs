/*
 * Repeatedly slides a cloud left to x = -15, showing a randomly picked child of its ObjectSequence
 * on each pass. Start waits a random delay before the first pass. Each pass's OnComplete snaps the
 * cloud back to the position stored in Awake, picks another child and starts the next pass, so the
 * loop never ends on its own.
 */
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;

namespace Assets.Scripts
{
    public class CloudController : MonoBehaviour
    {
        public float startMovingTimeMin;
        public float startMovingTimeMax = 3.0f;
        public float movingSpeedMin = 1.0f, movingSpeedMax = 5.0f;

        private Transform thisTransform;
        private Vector3 originalPosition;
        private ObjectSequence thisSequence;
        private Randomizer rndCloud;

        private void Awake()
        {
            thisTransform = transform;
            originalPosition = transform.position;
            thisSequence = gameObject.GetComponent<ObjectSequence>();
            rndCloud = new Randomizer(thisSequence.children, true);
            thisSequence.setCurrentChildIndex(rndCloud.getRandom());
        }

        void Start()
        {
            StartWaiting();   
        }

        private void StartWaiting()
        {
            float startMoveTime = Random.Range(startMovingTimeMin, startMovingTimeMax);
            Invoke("StartMoving", startMoveTime);
        }

        private void StartMoving()
        {
            // The random value is passed as the tween duration in seconds, so a larger value gives
            // a slower pass.
            float speed = Random.Range(movingSpeedMin, movingSpeedMax);

            thisTransform.DOMoveX(-15.0f, speed).SetEase(Ease.Linear).OnComplete(() =>
            {
                thisTransform.position = originalPosition;
                thisSequence.setCurrentChildIndex(rndCloud.getRandom());
                StartMoving();
            });
        }
    }
}
