/*
 * Runs a five-round game in which monkeys slide up from below with a banana bunch above each,
 * extra bunches appear above empty spots, and the player taps bunches to lower them and then taps
 * the scissors. Start records every resting position, parks all objects off screen, hooks the
 * mouse handlers, starts a self-repeating idle-animation coroutine and calls DoAsk. BananaClicked
 * toggles one bunch up or down, and ScrissorClicked either rejects the choice or cuts, leading
 * through BananasFallDone to StartNextRound and DoAsk, or after the last round to Die. The shared
 * canClick flag blocks input while tweens run. Arrays at the same index describe the same slot.
 */
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-bunch toggle: true while the bunch is lowered, flipped by BananaClicked and cleared by
/// StartNextRound.
/// </summary>
public class BananaController : MonoBehaviour
{
    public bool isClicked;
}

public class MonkeyCatchBanana : CustomMainGameScript
{
    public float moveTime = 1f;
    public float bananaMoveTime = 0.5f;
    public float bananaFallTime = 0.5f;
    public float scrissorMoveTime = 1f;

    public float bananaDownPosX = 2.329f;
    public float scrissorEndPosX;
    public float bananaFallToMonkeyPosY;
    public float bananasOutOfScreenPosY;
    public float monkeysOutOfScreenPosY;
    public float scrissorOutOfScreenPosX;

    public float monkeyAnimatorTimeMin = 2f;
    public float monkeyAnimatorTimeMax = 5f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _clickFXClip;
    public AudioClip _monkeyFXClip;
    public AudioClip _scrissorFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    public GameObject[] bananaSets;
    public GameObject[] bananasFalling;
    public BananaController[] bananaControllers;
    public GameObject[] monkeys;
    public GameObject[] monkeyHandsWithBananas;
    public Animator[] monkeyAnimators;
    public GameObject scrissor;
    public Animator scrissorAnimator;

    /// <summary>
    /// BananasFallDone ends the game once round exceeds this; since round starts at 1, five rounds
    /// are played.
    /// </summary>
    int roundsToAsk = 5;
    /// <summary>
    /// Opened by the scissors' slide-in in DoAsk and by each finished toggle or shake; closed while
    /// any of those tweens runs.
    /// </summary>
    bool canClick;
    int round;

    Randomizer rndMonkey;
    Randomizer rndBanana;

    float[] bananaSetOriginalPositionsY;
    float[] monkeyOriginalPositionsY;
    float scrissorOriginalPositionX;
    Vector3[] bananaFallOriginalLocalPos;
    /// <summary>
    /// OnlyGoodBananasAreDown requires exactly this many lowered bunches.
    /// </summary>
    int numberOfMonkey;
    /// <summary>
    /// Holds the newest idle coroutine; each pass replaces it with its successor.
    /// </summary>
    IEnumerator playAnimationsCoroutine;
    /// <summary>
    /// Cleared once the cut finishes so the idle loop stops replaying animations; DoAsk sets it
    /// again.
    /// </summary>
    bool canPlayIdleAnimations = true;

    SoundManager _sManager;
    List<SoundClip> _soundClips;
    SoundClip _goodFXSoundclip;
    SoundClip _endGameFXSoundclip;
    SoundClip _badFXSoundclip;
    SoundClip _clickFXSoundclip;
    SoundClip _monkeyFXSoundclip;
    SoundClip _scrissorFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");
        _monkeyFXSoundclip = _sManager.addSound(_monkeyFXClip, "SFX");
        _scrissorFXSoundclip = _sManager.addSound(_scrissorFXClip, "SFX");

        // Indices drawn from rndMonkey are also used on bananaSets and monkeyHandsWithBananas, so
        // these arrays need matching lengths.
        rndMonkey = new Randomizer(monkeys, true);
        rndBanana = new Randomizer(bananaSets, true);
        bananaSetOriginalPositionsY = new float[bananaSets.Length];
        for (int i = 0; i < bananaSets.Length; i++)
        {
            // The resting Y is saved before parking off screen; DoAsk slides back to it and
            // BananaClicked raises a bunch to it.
            bananaSetOriginalPositionsY[i] = bananaSets[i].transform.position.y;
            bananaSets[i].transform.position = new Vector3(bananaSets[i].transform.position.x, bananasOutOfScreenPosY, bananaSets[i].transform.position.z);
        }
        bananaFallOriginalLocalPos = new Vector3[bananasFalling.Length];
        for (int i = 0; i < bananasFalling.Length; i++)
        {
            // The cut moves falling bunches down, so DoAsk restores this saved local position each
            // round.
            bananaFallOriginalLocalPos[i] = bananasFalling[i].transform.localPosition;
            // BananaClicked finds the slot with Array.IndexOf, so each entry must be a distinct
            // object.
            bananasFalling[i].AddComponent<EduUtils.Events.MouseEventSystem>().MouseEvent += BananaClicked;
        }
        monkeyOriginalPositionsY = new float[monkeys.Length];
        for (int i = 0; i < monkeys.Length; i++)
        {
            monkeyOriginalPositionsY[i] = monkeys[i].transform.position.y;
            monkeys[i].transform.position = new Vector3(monkeys[i].transform.position.x, monkeysOutOfScreenPosY, monkeys[i].transform.position.z);
        }
        scrissorOriginalPositionX = scrissor.transform.position.x;
        scrissor.transform.position = new Vector3(scrissorOutOfScreenPosX, scrissor.transform.position.y, scrissor.transform.position.z);
        scrissor.AddComponent<EduUtils.Events.MouseEventSystem>().MouseEvent += ScrissorClicked;
        round = 1;
        // The first idle pass waits 2 seconds; later passes reschedule themselves.
        playAnimationsCoroutine = PlayAnimationsCoroutine(2f);
        StartCoroutine(playAnimationsCoroutine);

        DoAsk();
    }

    IEnumerator PlayAnimationsCoroutine(float spawnTime)
    {
        yield return new WaitForSeconds(spawnTime);
        // While input is closed, the pass plays nothing and goes straight to rescheduling.
        if(canClick)
            for (int i = 0; i < monkeyAnimators.Length; i++)
            {
                // Only active monkeys play an idle and are followed by a random 0.4 to 3 second
                // pause.
                if (monkeys[i].activeSelf && canPlayIdleAnimations)
                {
                    monkeyAnimators[i].Play("monkey_idle");
                    yield return new WaitForSeconds(Random.Range(0.4f, 3f));
                }
            }
        // This coroutine ends after starting its successor, so only one chain runs; the gap is
        // random between monkeyAnimatorTimeMin and monkeyAnimatorTimeMax, 2 to 5 seconds by
        // default.
        playAnimationsCoroutine = PlayAnimationsCoroutine(Random.Range(monkeyAnimatorTimeMin, monkeyAnimatorTimeMax));
        StartCoroutine(playAnimationsCoroutine);
    }

    void DoAsk()
    {
        canPlayIdleAnimations = true;

        // Everything is hidden first; only this round's picks are reactivated below.
        foreach (GameObject monkey in monkeys)
        {
            monkey.SetActive(false);
        }
        foreach (GameObject banana in bananaSets)
        {
            banana.SetActive(false);
        }

        // Falling bunches hidden by BananasFallDone are shown again at their start position.
        for (int i = 0; i < bananasFalling.Length; i++)
        {
            if (!bananasFalling[i].activeSelf)
            {
                bananasFalling[i].SetActive(true);
            }
            if (bananasFalling[i].transform.localPosition != bananaFallOriginalLocalPos[i])
            {
                bananasFalling[i].transform.localPosition = bananaFallOriginalLocalPos[i];
            }
        }

        // Monkeys per round: one in rounds 1 and 2, then two, three and four in rounds 3 to 5.
        numberOfMonkey = 1;
        if (round == 3)
        {
            numberOfMonkey = 2;
        }
        else if (round == 4)
        {
            numberOfMonkey = 3;
        }
        else if (round == 5)
        {
            numberOfMonkey = 4;
        }

        // Total bunches per round, counting the monkeys' own: exactly 1 in round 1, 2 to 3 in
        // round 2, 2 to 4 in round 3, 3 to 4 in round 4, and 4 in round 5.
        int minBananasNum = 1;
        int maxBananasNum = 1;
        if (round == 2)
        {
            minBananasNum = 2;
            maxBananasNum = 3;
        }
        else if (round == 3)
        {
            minBananasNum = 2;
            maxBananasNum = 4;
        }
        else if (round == 4)
        {
            minBananasNum = 3;
            maxBananasNum = 4;
        }
        else if (round == 5)
        {
            minBananasNum = 4;
            maxBananasNum = 4;
        }
        // Each chosen monkey gets the bunch at its own index and starts with empty hands.
        for (int i = 0; i < numberOfMonkey; i++)
        {
            int index = rndMonkey.getRandom();
            monkeyHandsWithBananas[index].SetActive(false);
            monkeys[index].SetActive(true);
            monkeys[index].transform.DOMoveY(monkeyOriginalPositionsY[index], moveTime).SetEase(Ease.OutQuad);

            bananaSets[index].SetActive(true);
            bananaSets[index].transform.DOMoveY(bananaSetOriginalPositionsY[index], moveTime).SetEase(Ease.OutQuad);
        }
        rndMonkey.randomRule.Reset();

        // Random.Range with ints excludes the upper bound, hence +1; the loop then adds randomNum
        // minus numberOfMonkey extra bunches, e.g. round 3 with 2 monkeys and randomNum 4 adds 2,
        // while randomNum equal to numberOfMonkey adds none.
        int randomNum = Random.Range(minBananasNum, maxBananasNum+1);
        for (int i = numberOfMonkey; i < randomNum; i++)
        {
            int index;
            // Redraws until an inactive bunch comes up, so extras never land on a monkey's bunch
            // or repeat; bananaSets needs at least randomNum entries for this to finish.
            do
            {
                index = rndBanana.getRandom();
            } while (bananaSets[index].activeSelf);

            bananaSets[index].SetActive(true);
            bananaSets[index].transform.DOMoveY(bananaSetOriginalPositionsY[index], moveTime).SetEase(Ease.OutQuad);
        }
        rndBanana.randomRule.Reset();

        // Input opens only after the scissors finish sliding in.
        scrissor.transform.DOMoveX(scrissorOriginalPositionX, moveTime).SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                canClick = true;
            });
    }

    void BananaClicked(GameObject target, EduUtils.Events.MouseEventType type)
    {
        if (type == EduUtils.Events.MouseEventType.CLICKED)
        {
            if (canClick)
            {
                // Input stays closed until this tween ends, so a bunch cannot be toggled again
                // mid-move.
                canClick = false;
                // The index in bananasFalling selects the matching whole set and controller.
                int index = System.Array.IndexOf(bananasFalling, target);
                _clickFXSoundclip.Play();
                float posY;
                // A first click lowers the set to bananaDownPosX; a second click returns it to its
                // resting Y.
                if (bananaControllers[index].isClicked)
                {
                    bananaControllers[index].isClicked = false;
                    posY = bananaSetOriginalPositionsY[index];
                }
                else
                {
                    bananaControllers[index].isClicked = true;
                    posY = bananaDownPosX;
                }
                bananaSets[index].transform.DOMoveY(posY, bananaMoveTime).SetEase(Ease.InOutQuad)
                    .OnComplete(() =>
                    {
                        canClick = true;
                    });
            }
        }
    }

    void ScrissorClicked(GameObject target, EduUtils.Events.MouseEventType type)
    {
        if (type == EduUtils.Events.MouseEventType.CLICKED)
        {
            if (canClick)
            {
                if (OnlyGoodBananasAreDown())
                {
                    canClick = false;
                    _goodFXSoundclip.Play();
                    // The scissor sound loops until StopAll in the completion below.
                    _scrissorFXSoundclip.Play().loop = true;
                    scrissorAnimator.Play("cut");
                    scrissor.transform.DOMoveX(scrissorEndPosX, scrissorMoveTime).SetEase(Ease.InOutQuad)
                        .OnComplete(() =>
                        {
                            scrissorAnimator.Play("idle");
                            _sManager.StopAll();
                            canPlayIdleAnimations = false;
                            // Only slots with an active monkey drop their bunch; extra bunches
                            // stay hanging.
                            for (int i = 0; i < monkeys.Length; i++)
                            {
                                if (monkeys[i].activeSelf)
                                {
                                    bananasFalling[i].transform.DOLocalMoveY(bananaFallToMonkeyPosY, bananaFallTime).SetEase(Ease.InOutQuad);
                                }
                            }
                            // Runs just after the fall tweens end, so every drop has finished
                            // first.
                            Invoke("BananasFallDone", bananaFallTime + 0.01f);
                        });
                    return;
                }
                // Wrong choice: active monkeys play angry, the scissors shake, and input reopens
                // after the 0.3 second shake with the lowered bunches unchanged.
                canClick = false;
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                for (int i = 0; i < monkeys.Length; i++)
                {
                    if (monkeys[i].activeSelf)
                    {
                        monkeyAnimators[i].Play("monkey_angry");
                    }
                }
                target.transform.DOShakeRotation(0.3f, 90f).OnComplete(() =>
                {
                    canClick = true;
                });
            }
        }
    }

    void BananasFallDone()
    {
        // Each monkey's falling bunch is swapped for the hand holding a banana, with a sound and a
        // particle effect.
        for (int i = 0; i < monkeys.Length; i++)
        {
            if (monkeys[i].activeSelf)
            {
                bananasFalling[i].SetActive(false);
                _monkeyFXSoundclip.Play();
                Instantiate(goodEffect, monkeys[i].transform.position, Quaternion.identity);
                monkeyHandsWithBananas[i].SetActive(true);
                monkeyAnimators[i].Play("monkey_catch");
            }
        }
        // After round 5 this gives 6, which exceeds roundsToAsk, so the end effect plays and Die
        // follows when it finishes.
        round++;
        if (round > roundsToAsk)
        {
            _endGameFXSoundclip.Play();
            ParticleSystemCleaner effect = Instantiate(endGameEffect, Vector3.zero, Quaternion.identity);
            effect.ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            // Waits 2 seconds before clearing the round.
            Invoke("StartNextRound", 2f);
        }
    }

    void StartNextRound()
    {
        // Sets slide off screen but stay active until DoAsk hides them; resetting isClicked makes
        // every bunch start raised.
        for (int i = 0; i < bananaSets.Length; i++)
        {
            if (bananaSets[i].activeSelf)
            {
                bananaControllers[i].isClicked = false;
                bananaSets[i].transform.DOMoveY(bananasOutOfScreenPosY, moveTime).SetEase(Ease.OutQuad);
            }
        }
        for (int i = 0; i < monkeys.Length; i++)
        {
            if (monkeys[i].activeSelf) 
            {
                monkeys[i].transform.DOMoveY(monkeysOutOfScreenPosY, moveTime).SetEase(Ease.OutQuad);
            }
        }
        // The scissors jump off screen without a tween; DoAsk slides them back in.
        scrissor.transform.position = new Vector3(scrissorOutOfScreenPosX, scrissor.transform.position.y, scrissor.transform.position.z);
        // DoAsk runs just after the slide-out tweens end.
        Invoke("DoAsk", moveTime + 0.01f);
    }

    /// <summary>
    /// Among active sets, a monkey with a lowered bunch counts, while a monkey with a raised bunch
    /// or a lowered bunch without a monkey fails at once; the count must also equal numberOfMonkey,
    /// e.g. two monkeys lowered and the extra raised gives true, but lowering the extra too gives
    /// false.
    /// </summary>
    bool OnlyGoodBananasAreDown()
    {
        bool onlyGood = true;
        int count = 0;
        for (int i = 0; i < bananaSets.Length; i++)
        {
            if (bananaSets[i].activeSelf)
            {
                if(monkeys[i].activeSelf && bananaControllers[i].isClicked == true)
                {
                    count++;
                }
                else if((monkeys[i].activeSelf && bananaControllers[i].isClicked == false) || (!monkeys[i].activeSelf && bananaControllers[i].isClicked == true))
                {
                    onlyGood = false;
                    break;
                }
            }
        }
        if(count != numberOfMonkey)
        {
            onlyGood = false;
        }
        return onlyGood;
    }

    void EndGameEffectDone(EduUtils.Events.ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
