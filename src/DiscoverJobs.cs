/*
 * Runs a job-matching game: a voice clip names a job, the player picks the human showing it, then
 * picks the matching circle, which flies onto that human. DoAsk raises the humans, and once the
 * tween ends CanClickHuman plays the clip and opens clicks. A correct human leads to ShowCircles,
 * and a correct circle's effect ends in BigGoodEffectDone, which either calls DoAsk again or plays
 * the end effect and calls Die. currentJobIndex and goodJobIndex carry state between these steps;
 * goodJobIndex holds first the correct human slot, then the correct circle slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class DiscoverJobs : CustomMainGameScript
{
    /// <summary>
    /// Voice clips are indexed by job index. The same currentJobIndex picks both the clip that is
    /// played and the child shown in the correct slot.
    /// </summary>
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _goodTwoFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner bigGoodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    /// <summary>
    /// One entry per slot. The same job index selects a child in jobHumans, in jobCircles and in
    /// the voice clips.
    /// </summary>
    public ObjectSequence[] jobHumans;
    public ObjectSequence[] jobCircles;
    /// <summary>
    /// Indexed first by slot, then by that slot's current child index, which gives the animator of
    /// the visible job variant.
    /// </summary>
    public MultiDimensionalAnimatorArray[] humanAnimators;

    public GameObject relistenButton;

    public float moveTime = 1.0f;

    /// <summary>
    /// Gates clicks during the human phase. CanClickHuman sets it after the entry tween, and the
    /// correct pick clears it.
    /// </summary>
    private bool canClickHuman;
    /// <summary>
    /// Gates clicks during the circle phase. CanClickCircle opens it after the circles scale in.
    /// </summary>
    private bool canClickCircle;
    /// <summary>
    /// Picks the asked job. BigGoodEffectDone ends the game once its rule reports no numbers left.
    /// </summary>
    private Randomizer rndJobHuman;
    /// <summary>
    /// Supplies the wrong-job indices for both humans and circles.
    /// </summary>
    private Randomizer rndBadJobHuman;
    /// <summary>
    /// Picks the correct slot, for humans in DoAsk and for circles in ShowCircles.
    /// </summary>
    private Randomizer rndPosition;
    private Randomizer rndJobCircle;

    private int currentJobIndex;
    /// <summary>
    /// The click handlers compare the clicked slot's Array.IndexOf result against this value.
    /// </summary>
    private int goodJobIndex;

    private Vector3[] jobHumanOriginalPositions;
    private Vector3[] jobCircleOriginalPositions;
    /// <summary>
    /// The correctly picked human, which by then sits at slot 0's x. Circles fly onto it, and it is
    /// lowered before the next round.
    /// </summary>
    GameObject goodJobHuman;

    private SoundManager _sManager;
    List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _goodTwoFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start()
    {
        // Clears the shared sound manager before this scene's clips are registered.
        SoundManager.reset();

        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _goodTwoFXSoundclip = _sManager.addSound(_goodTwoFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");


        relistenButton.AddComponent<MouseEventSystem>().MouseEvent += RelistenButtonClicked;

        jobHumanOriginalPositions = new Vector3[jobHumans.Length];
        for (int i = 0; i < jobHumans.Length; i++)
        {
            jobHumanOriginalPositions[i] = jobHumans[i].transform.position;

            // Each slot gets its own click component. The handler receives the ObjectSequence and
            // finds its slot with Array.IndexOf.
            jobHumans[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += JobHumanClicked;
        }

        jobCircleOriginalPositions = new Vector3[jobCircles.Length];
        for (int i = 0; i < jobCircles.Length; i++)
        {
            jobCircleOriginalPositions[i] = jobCircles[i].transform.position;

            jobCircles[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += JobCircleClicked;

            // Circles start invisible at zero scale; ShowCircles scales them up to one.
            jobCircles[i].transform.localScale = Vector3.zero;
        }

        rndJobHuman = new Randomizer(jobHumans[0].children);
        rndBadJobHuman = new Randomizer(jobHumans[0].children, true);
        rndJobCircle = new Randomizer(jobCircles[0].children, true);
        rndPosition = new Randomizer(jobHumans, true);

        DoAsk();
    }

    /// <summary>
    /// Hides the circles and returns them to their recorded spots. Picks the asked job and the
    /// correct slot, and fills every other slot with a distinct wrong job. Then it tweens the
    /// humans up from y = -9 and schedules CanClickHuman.
    /// </summary>
    private void DoAsk()
    {
        for (int i = 0; i < jobCircles.Length; i++)
        {
            // Undoes the previous round's circle state: the correct circle was moved onto the
            // human and shrunk, and the others were deactivated.
            if (jobCircles[i].transform.position != jobCircleOriginalPositions[i])
            {
                jobCircles[i].transform.position = jobCircleOriginalPositions[i];
            }
            if (jobCircles[i].transform.localScale != Vector3.zero)
            {
                jobCircles[i].transform.localScale = Vector3.zero;
            }
            if (jobCircles[i].gameObject.activeSelf)
            {
                jobCircles[i].gameObject.SetActive(false);
            }
            
        }

        currentJobIndex = rndJobHuman.getRandom();

        goodJobIndex = rndPosition.getRandom();
        // Indices already placed this round. Seeding the list with the asked job stops any wrong
        // slot from showing it.
        List<int> skipables = new List<int>();
        skipables.Add(currentJobIndex);

        for (int i = 0; i < jobHumans.Length; i++)
        {
            // Reactivates humans that were hidden by wrong clicks or by the last correct pick.
            if (!jobHumans[i].gameObject.activeSelf)
            {
                jobHumans[i].gameObject.SetActive(true);
            }
            
            // Every human starts below at y = -9 and rises to its recorded position over moveTime.
            jobHumans[i].transform.position = new Vector3(jobHumanOriginalPositions[i].x, -9, jobHumanOriginalPositions[i].z);
            if (i == goodJobIndex)
            {
                jobHumans[i].setCurrentChildIndex(currentJobIndex);
                Debug.Log("asked job: " + jobHumans[i].CurrentChild.name);
            }
            else
            {
                int index;
                // Draws until an index not yet in skipables appears. For example, with job 2
                // asked, a wrong slot that draws 2 draws again, so no two slots show the same job.
                do
                {
                    index = rndBadJobHuman.getRandom();
                } while (skipables.Contains(index));
                skipables.Add(index);
                jobHumans[i].setCurrentChildIndex(index);
            }
            jobHumans[i].transform.DOMove(jobHumanOriginalPositions[i], moveTime).SetEase(Ease.InOutQuad);
        }

        // The extra 0.01 s makes the clip and the clicks start just after the rise tween ends.
        Invoke("CanClickHuman", moveTime + 0.01f);
    }

    private void CanClickHuman()
    {
        _soundClips[currentJobIndex].Play();
        canClickHuman = true;
    }

    private void CanClickCircle()
    {
        canClickCircle = true;
    }

    private void JobHumanClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.MouseClick)
        {
            if (canClickHuman)
            {
                int targetIndex = Array.IndexOf(jobHumans, target);
                if (targetIndex == goodJobIndex)
                {
                    canClickHuman = false;
                    Debug.Log("Good click!");
                    Instantiate(bigGoodEffect, target.transform.position, Quaternion.identity);

                    _goodFXSoundclip.Play();
                    // Called before the other humans are hidden, so every still-active human plays
                    // "happy".
                    PlayEmotion("happy");
                    
                    for (int i = 0; i < jobHumans.Length; i++)
                    {
                        if (i != targetIndex)
                        {
                            if (jobHumans[i].gameObject.activeSelf)
                            {
                                jobHumans[i].gameObject.SetActive(false);
                            }
                        }
                    }


                    // A correct human already in slot 0 goes straight to the circles. One in any
                    // other slot first slides horizontally to slot 0's x, and ShowCircles waits
                    // for that tween to complete.
                    if (targetIndex == 0)
                    {
                        goodJobHuman = target.gameObject;
                        ShowCircles();
                    }
                    else
                    {
                        target.transform.DOMoveX(jobHumans[0].transform.position.x, moveTime).SetEase(Ease.InOutQuad).OnComplete(() =>
                        {
                            _goodTwoFXSoundclip.Play();
                            Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                            goodJobHuman = target.gameObject;
                            ShowCircles();
                        });
                    }
                }
                else
                {
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    Instantiate(badEffect, target.transform.position, Quaternion.identity);
                    // The wrong human is hidden before PlayEmotion runs, so only the remaining
                    // humans play "angry". Human clicks stay open for another try.
                    target.gameObject.SetActive(false);
                    PlayEmotion("angry");
                }
            }
        }
    }

    /// <summary>
    /// Plays the named state on each active slot's animator for its current child; inactive slots
    /// are skipped.
    /// </summary>
    private void PlayEmotion(string emotion)
    {
        for (int i = 0; i < jobHumans.Length; i++)
        {
            if (jobHumans[i].gameObject.activeSelf)
            {
                humanAnimators[i][jobHumans[i].CurrentChildIndex].Play(emotion);
            }
        }
    }



    /// <summary>
    /// Draws a new correct slot among the circles and gives it the asked job, with distinct wrong
    /// jobs elsewhere. It then scales every circle in and opens circle clicks after moveTime.
    /// </summary>
    void ShowCircles()
    {
        List<int> skipables = new List<int>();
        skipables.Add(currentJobIndex);

        // Reuses rndPosition, which was built over jobHumans, so circle slots are drawn from the
        // human slot range.
        goodJobIndex = rndPosition.getRandom();
        for (int i = 0; i < jobCircles.Length; i++)
        {
            if (i == goodJobIndex)
            {
                jobCircles[i].setCurrentChildIndex(currentJobIndex);
            }
            else
            {
                int index;
                do
                {
                    index = rndBadJobHuman.getRandom();
                } while (skipables.Contains(index));
                skipables.Add(index);
                jobCircles[i].setCurrentChildIndex(index);
            }
            jobCircles[i].gameObject.SetActive(true);
            
            jobCircles[i].transform.DOScale(Vector3.one, moveTime).SetEase(Ease.InOutQuad);
        }


        Invoke("CanClickCircle", moveTime + 0.01f);
    }


    private void JobCircleClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.MouseClick)
        {
            if (canClickCircle)
            {
                int targetIndex = Array.IndexOf(jobCircles, target);
                if (targetIndex == goodJobIndex)
                {
                    canClickCircle = false;
                    Debug.Log("Good click!");
                    Instantiate(bigGoodEffect, target.transform.position, Quaternion.identity);

                    _goodFXSoundclip.Play();
                    PlayEmotion("happy");

                    for (int i = 0; i < jobCircles.Length; i++)
                    {
                        if (i != targetIndex)
                        {
                            if (jobCircles[i].gameObject.activeSelf)
                            {
                                jobCircles[i].gameObject.SetActive(false);
                            }
                        }
                    }
                    // The circle shrinks while moving onto the human. The good effect spawned
                    // where the move ends then drives the next step through BigGoodEffectDone.
                    target.transform.DOScale(Vector3.zero, moveTime).SetEase(Ease.InOutQuad);
                    target.transform.DOMove(goodJobHuman.transform.position, moveTime).SetEase(Ease.InOutQuad).OnComplete(()=>
                    {
                        _goodTwoFXSoundclip.Play();
                        ParticleSystemCleaner effect = Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                        effect.ParticleSystemDone += BigGoodEffectDone;
                    });

                }
                else
                {
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    Instantiate(badEffect, target.transform.position, Quaternion.identity);
                    // The wrong circle is hidden. No emotion plays, and circle clicks stay open.
                    target.gameObject.SetActive(false);
                }
            }
        }
    }

    private void BigGoodEffectDone(ParticleSystemEvent target)
    {
        // Once rndJobHuman has no numbers left, the end effect plays and EndGameEffectDone calls
        // Die. Otherwise the chosen human sinks back to y = -9 before DoAsk starts the next round.
        if (!rndJobHuman.randomRule.hasNumbersLeft())
        {
            _endGameFXSoundclip.Play();
            ParticleSystemCleaner effect = Instantiate(endGameEffect, Vector3.zero, Quaternion.identity);
            effect.ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            goodJobHuman.transform.DOMoveY(-9, moveTime).SetEase(Ease.InOutQuad).OnComplete(()=>
            {
                DoAsk();
            });

        }

        
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }

    private void RelistenButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MouseClick)
        {
            // Replays the question only while a click phase is open and the clip is not already
            // playing, so repeated presses do not overlap it.
            if (canClickHuman || canClickCircle)
            {
                if (!_sManager.IsPlaying(_soundClips[currentJobIndex]))
                {
                    _soundClips[currentJobIndex].Play();
                }
            }
        }
    }
}


/// <summary>
/// Plays animName on this object's Animator after a random wait between animPlayTimeMin and
/// animPlayTimeMax seconds, then repeats with a fresh random wait.
/// </summary>
public class JobHumanAnimController : MonoBehaviour
{


    public float animPlayTimeMin = 1;
    public float animPlayTimeMax = 5;

    public string animName = "idle";

    Animator thisAnimator;
    IEnumerator animateIdleCoroutine;

    void Awake()
    {
        thisAnimator = GetComponent<Animator>();
    }


    void Start()
    {
        animateIdleCoroutine = AnimateIdleCoroutine(UnityEngine.Random.Range(animPlayTimeMin, animPlayTimeMax));
        StartCoroutine(animateIdleCoroutine);
    }

    private IEnumerator AnimateIdleCoroutine(float spawnTime)
    {
        yield return new WaitForSeconds(spawnTime);
        thisAnimator.Play(animName);
        // Each run starts the next coroutine before it ends, forming an endless chain; the field
        // keeps only the latest instance.
        animateIdleCoroutine = AnimateIdleCoroutine(UnityEngine.Random.Range(animPlayTimeMin, animPlayTimeMax));
        StartCoroutine(animateIdleCoroutine);
    }
}

/// <summary>
/// Each frame, copies humanTransform's position onto this object and keeps bgTransform from going
/// below y = 0.
/// </summary>
public class FollowHuman : MonoBehaviour
{
    public Transform humanTransform;
    public Transform bgTransform;
    Transform thisTransform;
    void Awake()
    {
        thisTransform = transform;
    }

    void Update()
    {
        thisTransform.position = humanTransform.position;
        // For example, a bgTransform at y = -3 is moved to y = 0, with its x and z kept.
        if (bgTransform.position.y < 0)
        {
            bgTransform.position = new Vector3(bgTransform.position.x, 0, bgTransform.position.z);
        }
    }
}
