/*
 * Runs a vegetable-slicing round: elements are spawned at random points and jump across the
 * screen, and the player clicks them. Start registers sounds and randomizers and then starts a
 * self-rescheduling spawn coroutine; each click stops the pending spawn and restarts it with a
 * short delay. A good click flies the element into the bowl and raises the salad fill. A bad click
 * destroys it with an effect. After toAsk good clicks, clicking stops, a burst of 20 good elements
 * is launched, and the end effect's completion calls Die.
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
    public class VegetableNinja : CustomMainGameScript
    {
        public float moveTime = 5.0f;
        public float spawnElementTimeMin = 3.0f;
        public float jumpPowerMin = 0.3f, jumpPowerMax = 5.0f;
        public int toAsk = 15;

        public AudioClip[] _clips;
        public AudioClip _goodFXClip;
        public AudioClip _endGameFXClip;
        public AudioClip _badFXClip;

        public ParticleSystemCleaner badEffect;
        public ParticleSystemCleaner endGameEffect;

        public ObjectSequence elementPrefab;

        public Transform[] elementSpawnPoints;
        public ParticleSystemCleaner[] elementEffects;

        public Transform saladFillTransform;
        public Transform bowlMiddlePosition;

        private float spawnElementTimeMax;
        private bool canClick;

        /// <summary>
        /// Good elements are drawn from a Randomizer over elementEffects, so the inner child index
        /// they pick also indexes the matching particle effect in ElementClicked.
        /// </summary>
        private Randomizer rndGoodElement, rndBadElement, rndGoodOrBad;
        private Randomizer rndSpawnPosition;
        private int asked;
        /// <summary>
        /// Holds the most recently started spawn coroutine, so ElementClicked can stop exactly the
        /// pending one.
        /// </summary>
        private IEnumerator spawnElementCoroutine;
        private float fillIncreaseAmount;

        private SoundManager _sManager;
        private List<SoundClip> _soundClips;
        private SoundClip _goodFXSoundclip;
        private SoundClip _endGameFXSoundclip;
        private SoundClip _badFXSoundclip;

        void Start()
        {
            SoundManager.reset();
            _sManager = SoundManager.getInstance();
            _soundClips = _sManager.addSounds(_clips, "VOICE");
            _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
            _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
            _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

            rndGoodOrBad = new Randomizer(0, 1, true);
            rndGoodElement = new Randomizer(elementEffects,true);
            rndBadElement = new Randomizer(0, 3, true);
            rndSpawnPosition = new Randomizer(elementSpawnPoints, true);

            // Upper bound for the random delay between spawns; with moveTime 5 it is 2.5.
            spawnElementTimeMax = moveTime / 2.0f;

            // The bowl gains 0.8 of y-scale in total over a round; with toAsk 15 each good click
            // adds about 0.053.
            fillIncreaseAmount = 0.8f / toAsk;

            StartGame();
        }

        private void StartGame()
        {
            spawnElementCoroutine = SpawnElementCoroutine(0.5f);
            StartCoroutine(spawnElementCoroutine);

            canClick = true;
        }

        /// <summary>
        /// Each run spawns at most one element and then starts a fresh run of itself. After
        /// canClick turns false the chain keeps rescheduling but spawns nothing.
        /// </summary>
        private IEnumerator SpawnElementCoroutine(float spawnTime)
        {
            yield return new WaitForSeconds(spawnTime);

            if(canClick)
            {
                var spawnedElement = Instantiate(elementPrefab, elementSpawnPoints[rndSpawnPosition.getRandom()].position, Quaternion.identity);
                spawnedElement.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += ElementClicked;

                // A result of 0 selects the good child of the prefab; anything else selects the
                // bad one.
                int goodOrBad = rndGoodOrBad.getRandom();
                spawnedElement.setCurrentChildIndex(goodOrBad);

                int goodOrBadElement;
                if (goodOrBad == 0)
                {
                    goodOrBadElement = rndGoodElement.getRandom();
                }
                else
                {
                    goodOrBadElement = rndBadElement.getRandom();
                }

                spawnedElement.CurrentChild.GetComponent<ObjectSequence>().setCurrentChildIndex(goodOrBadElement);
                LaunchElement(spawnedElement, moveTime);
            }

            // The delay is drawn with Random.Range between spawnElementTimeMin and
            // spawnElementTimeMax.
            spawnElementCoroutine = SpawnElementCoroutine(Random.Range(spawnElementTimeMin, spawnElementTimeMax));
            StartCoroutine(spawnElementCoroutine);
        }

        private void ElementClicked(ObjectSequence target, MouseEventType type)
        {
           if(type == MouseEventType.UP_INSIDE && canClick)
            {
                // Dropping the pending spawn and restarting it with 0.5 s below gives a quick new
                // element after every click.
                StopCoroutine(spawnElementCoroutine);
                // Kills the jump tween from LaunchElement, so its OnComplete cannot destroy the
                // object during the new tweens.
                target.transform.DOKill();
                // Unsubscribing means a second click on the same element is ignored.
                target.gameObject.GetComponent<SequenceMouseEvent>().MouseEvent -= ElementClicked;

                if (target.CurrentChildIndex == 0)
                {
                    Debug.Log("Good click!");
                    _goodFXSoundclip.Play();

                    int indCurr = (int)target.CurrentChild.GetComponent<ObjectSequence>().CurrentChildIndex;
                    Instantiate(elementEffects[indCurr], target.transform.position,
                        elementEffects[indCurr].transform.rotation );
                    

                    target.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.Linear);
                    target.transform.DOMove(bowlMiddlePosition.position, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
                        Destroy(target.gameObject);
                        // Several good clicks can have bowl tweens in flight, and any that finish
                        // after the round ended are discarded here.
                        if (asked >= toAsk)
                        {
                            return;
                        }

                        saladFillTransform.localScale = new Vector3(1.0f,
                            saladFillTransform.localScale.y + fillIncreaseAmount, 1.0f);
                        ++asked;

                        if (asked >= toAsk)
                        {
                            canClick = false;
                            _endGameFXSoundclip.Play();
                            // These celebration elements get no click handler and a 3-second
                            // flight, so they are purely visual.
                            for (int i = 0; i < 20; i++)
                            {
                                var spawnedElement = Instantiate(elementPrefab, elementSpawnPoints[rndSpawnPosition.getRandom()].position, Quaternion.identity);
                                spawnedElement.setCurrentChildIndex(0);
                                spawnedElement.CurrentChild.GetComponent<ObjectSequence>().setCurrentChildIndex(rndGoodElement.getRandom());
                                LaunchElement(spawnedElement, 3);
                            }

                            // Die is reached only through this effect's ParticleSystemDone event,
                            // via EndGameEffectDone.
                            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                        }
                    });

                }
                else
                {
                    Debug.Log("Bad click!");
                    Instantiate(badEffect, target.transform.position, Quaternion.identity);
                    _badFXSoundclip.Play();
                    Destroy(target.gameObject);
                }

                spawnElementCoroutine = SpawnElementCoroutine(0.5f);
                StartCoroutine(spawnElementCoroutine);
            }
            
        }

        /// <summary>
        /// Jumps the element once to the point mirrored across x = 0, keeping y and z, with a
        /// random jump power. For example, a spawn at (-4, 1, 0) lands at (4, 1, 0). The element is
        /// destroyed when the jump completes.
        /// </summary>
        private void LaunchElement(ObjectSequence spawnedElement, float duration)
        {
            Vector3 elementPosition = spawnedElement.transform.position;
            float oppositeX = -1.0f * elementPosition.x;

            Vector3 endMovement = new Vector3(oppositeX, elementPosition.y, elementPosition.z);
            
            spawnedElement.transform.DOJump(endMovement, Random.Range(jumpPowerMin, jumpPowerMax), 1,
                duration).SetEase(Ease.InOutQuad).OnComplete(()=> {
                    
                    spawnedElement.transform.DOKill();
                    Destroy(spawnedElement.gameObject);
                });
        }

        /// <summary>
        /// Ends the game once the end-game particle system reports it has finished.
        /// </summary>
        private void EndGameEffectDone(ParticleSystemEvent target)
        {
            Debug.Log("END GAME GOOD!");
            Die();
        }

    }
}
