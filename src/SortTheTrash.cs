/*
 * Runs a trash-sorting round loop: each round shows a random trash item above a random arrow,
 * blinks that arrow, then raises the trash to the pipe top. Clicking the wheel cycles through the
 * angles in rotateWheelAngles, and when the trash arrives the wheel index is compared with the
 * arrow index. A match drops the trash into the matching can and counts the round once the good
 * effect finishes. A mismatch plays the bad effect and restarts at once. After toAsk matches, the
 * end-game effect plays and Die is called.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

namespace Assets.Scripts
{
    public class SortTheTrash : CustomMainGameScript
    {
        public float moveTime = 1.0f;
        /// <summary>
        /// Only successful rounds count toward this total, so wrong answers never bring the game
        /// closer to its end.
        /// </summary>
        public int toAsk = 10;

        public AudioClip[] _clips;
        public AudioClip _goodFXClip;
        public AudioClip _endGameFXClip;
        public AudioClip _badFXClip;
        public AudioClip _clickFXClip;

        public ParticleSystemCleaner goodEffect;
        public ParticleSystemCleaner badEffect;
        public ParticleSystemCleaner endGameEffect;

        public ObjectSequence trash;

        public GameObject[] blinkingArrows;
        public GameObject rotateWheel;

        public Transform[] trashCans;

        /// <summary>
        /// Z angles the wheel cycles through; the wheel index is compared directly with the arrow
        /// index, so this array, blinkingArrows and trashCans share one index order.
        /// </summary>
        public float[] rotateWheelAngles;

        /// <summary>
        /// Set true by StartGame and false once the trash reaches the pipe top; a click also holds
        /// it false until its rotation tween completes.
        /// </summary>
        private bool canClick;

        private Randomizer rndTrash;
        private Randomizer rndArrow;
        private int asked;
        private int rotateWheelIndex;
        private IEnumerator blinkingArrowCoroutine;
        private int arrowIndex;

        private SoundManager _sManager;
        private List<SoundClip> _soundClips;
        private SoundClip _goodFXSoundclip;
        private SoundClip _endGameFXSoundclip;
        private SoundClip _badFXSoundclip;
        private SoundClip _clickFXSoundclip;

        void Start()
        {
            SoundManager.reset();
            _sManager = SoundManager.getInstance();
            _soundClips = _sManager.addSounds(_clips, "VOICE");
            _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
            _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
            _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
            _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");

            rotateWheel.AddComponent<MouseEventSystem>().MouseEvent += WheelClicked;


            rndTrash = new Randomizer(trash.children, true);
            rndArrow = new Randomizer(blinkingArrows, true);

            // Rounds begin with the wheel on index 1, so an arrow at index 1 already matches
            // before any click.
            rotateWheelIndex = 1;

            StartGame();
        }

        private void StartGame()
        {
            foreach (GameObject a in blinkingArrows)
            {
                if (a.activeSelf == true)
                {
                    a.SetActive(false);
                }
            }

            arrowIndex = rndArrow.getRandom();
            trash.setCurrentChildIndex(rndTrash.getRandom());
            Vector3 arrowPosition = blinkingArrows[arrowIndex].transform.position;
            trash.transform.position = new Vector3(arrowPosition.x, arrowPosition.y + 2, arrowPosition.z);


            if (trash.gameObject.activeSelf == false)
            {
                trash.gameObject.SetActive(true);
            }

            canClick = true;

            blinkingArrowCoroutine = BlinkingArrowCoroutine();
            StartCoroutine(blinkingArrowCoroutine);
        }

        private IEnumerator BlinkingArrowCoroutine()
        {
            // Six toggles at 0.3 s each take 1.8 s; because StartGame hid every arrow, the arrow
            // ends hidden again before the trash rises.
            for (int i = 0; i < 6; i++)
            {
                blinkingArrows[arrowIndex].SetActive(!blinkingArrows[arrowIndex].activeSelf);
                yield return new WaitForSeconds(0.3f);
            }

            trash.transform.DOMoveY(3.0f, moveTime).SetEase(Ease.Linear).OnComplete(TrashHitPipeTop);
        }

        private void TrashHitPipeTop()
        {
            canClick = false;
            // A mismatch discards the trash and starts a new round immediately, leaving asked
            // unchanged.
            if(rotateWheelIndex == arrowIndex)
            {
                
                trash.transform.DOMoveY(trash.transform.position.y - 0.5f, moveTime / 3).SetEase(Ease.Linear);
                // After shrinking over a third of moveTime, the trash jumps to the matching can,
                // regrows and falls to y -5.5 after a 0.5 s delay; TrashHitCan runs when that fall
                // ends.
                trash.transform.DOScale(Vector3.zero, moveTime / 3).SetEase(Ease.Linear).OnComplete(()=> {
                    Vector3 trashCanPosition = trashCans[arrowIndex].transform.position;
                    trash.transform.position = new Vector3(trashCanPosition.x, -1.97f,  trashCanPosition.z);
                    trash.transform.DOScale(Vector3.one, (moveTime / 2.0f) + 0.2f).SetEase(Ease.Linear);
                    trash.transform.DOMoveY(-5.5f, moveTime).SetDelay(0.5f).SetEase(Ease.Linear).OnComplete(TrashHitCan);
                });

                
            }
            else
            {
                trash.gameObject.SetActive(false);
                Debug.Log("Bad!");
                Instantiate(badEffect, trash.transform.position, Quaternion.identity);
                _badFXSoundclip.Play();
                StartGame();
            }
                
        }


        private void TrashHitCan()
        {
            Debug.Log("Good click!");
            _goodFXSoundclip.Play();
            Instantiate(goodEffect, trashCans[arrowIndex].transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
        }

        private void GoodEffectDone(ParticleSystemEvent target)
        {
            // The count and end check run only after the good particle effect reports completion,
            // so the next round waits for that effect.
            ++asked;
            if(asked >= toAsk)
            {
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                return;
            } else
            {
                StartGame();
            }
            
        }

        private void WheelClicked(GameObject target, MouseEventType type)
        {
            if(type == MouseEventType.UP_INSIDE && canClick)
            {
                canClick = false;
                // Steps to the next angle and wraps; with three angles the index goes 1, 2, 0, 1.
                ++rotateWheelIndex;
                if(rotateWheelIndex >= rotateWheelAngles.Length)
                {
                    rotateWheelIndex = 0;
                }

                Vector3 endRotation = new Vector3(0, 0, rotateWheelAngles[rotateWheelIndex]);

                _clickFXSoundclip.Play();
                // A zero duration snaps the wheel straight to the angle; clicks are re-enabled
                // only when the tween completes.
                rotateWheel.transform.DORotate(endRotation, 0, RotateMode.FastBeyond360).SetEase(Ease.InOutQuad).OnComplete(()=> { canClick = true; });
            }
        }

        private void EndGameEffectDone(ParticleSystemEvent target)
        {
            Debug.Log("END GAME GOOD!");
            Die();
        }
    }
}
