/*
 * Runs a counting round in which a train slides in with a random number of figures in each wagon,
 * a voice clip asks for a count, and the player clicks the wagon holding that many. Start
 * registers sounds, randomizers and click handlers, then calls DoAsk. DoAsk fills the wagons and
 * tweens the train in, and the tween's completion calls AskNumber. A correct click spawns an
 * effect whose end, GoodEffectDone, either asks again or, after two hits, reveals the remaining
 * coloured wagon and moves to the next level. canClick gates input from the moment a number is
 * asked until a correct answer. After two levels the end effect plays and Die is called.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System;
using System.Collections.Generic;
using UnityEngine;

public class KidsInTrain : CustomMainGameScript
{

    public float trainMoveTime = 3f;
    public float wheelRotateSpeed = 0.3f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;

    public Transform train;
    /// <summary>
    /// vagons, coloredVagons and persons are indexed in parallel; the index of a clicked wagon in
    /// vagons selects its coloured overlay and its figure slots.
    /// </summary>
    public GameObject[] vagons;
    public GameObject[] coloredVagons;
    public Transform[] wheels;

    public MultiDimensionalSpriteArray[] persons;

    public GameObject relistenButton;


    private bool canClick;


    private Randomizer rndPersonFirstHalf;
    private Randomizer rndPersonSecondHalf;
    private Randomizer rndNumberOfPerson;

    private List<GameObject> alreadyClicked;

    private int level;
    private int askedNumber;

    private int nrOfGoodVagonsClicked;

    // 1. Sound Manager declarations
    private SoundManager _sManager;

    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    

    // Use this for initialization
    void Start()
    {
        // 2. Initializing the SoundManager
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        // 3. Register the sound clips
        _soundClips = _sManager.addSounds(_clips, SoundTagsNames.VOICE);
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, SoundTagsNames.SFX);
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, SoundTagsNames.SFX);
        _badFXSoundclip = _sManager.addSound(_badFXClip, SoundTagsNames.SFX);

        rndPersonFirstHalf = new Randomizer(0, 5, true);
        // Level 0 draws figure sprites from indices 0 to 5. Later levels draw from 6 up to the
        // last child of the first figure slot, so the second level shows a different set of
        // figures.
        rndPersonSecondHalf = new Randomizer(6, persons[0][0].children.Length-1, true);
        // Its results are used as zero-based counts: a value n shows n+1 figures in a wagon and
        // plays voice clip n.
        rndNumberOfPerson = new Randomizer(vagons, true);

        relistenButton.AddComponent<MouseEventSystem>().MouseEvent += RelistenButtonClicked;

        for (int i = 0; i < vagons.Length; i++)
        {
            vagons[i].AddComponent<MouseEventSystem>().MouseEvent += VagonClicked;
        }

        DoAsk();

    }

    private void DoAsk()
    {
        nrOfGoodVagonsClicked = 0;

        // Starts the train off to the right at x=20 so that the tween below drives it to x=0.
        train.position = new Vector3(20f, train.position.y);

        foreach (GameObject vagon in coloredVagons)
        {
            if (vagon.activeSelf)
            {
                vagon.SetActive(false);
            }
        }

        int numberOfPersons;
        int currentPerson;

        for (int i = 0; i < vagons.Length; i++)
        {
            // Example: numberOfPersons = 2 activates slots j = 0, 1 and 2, which is three figures,
            // and deactivates the rest. GetActivePersonsCount later returns 3.
            numberOfPersons = rndNumberOfPerson.getRandom(false);

            for (int j = 0; j < persons[i].elements.Length; j++)
            {
                if (j <= numberOfPersons)
                {
                    if (!persons[i][j].gameObject.activeSelf)
                    {
                        persons[i][j].gameObject.SetActive(true);
                    }
                    if (level == 0)
                    {
                        currentPerson = rndPersonFirstHalf.getRandom(false);

                    }
                    else
                    {
                        currentPerson = rndPersonSecondHalf.getRandom(false);
                    }
                    persons[i][j].setCurrentChildIndex(currentPerson);


                }
                else
                {
                    if (persons[i][j].gameObject.activeSelf)
                    {
                        persons[i][j].gameObject.SetActive(false);
                    }
                }
            }
        }

        foreach (Transform wheel in wheels)
        {
            // The wheels spin endlessly at one full turn every wheelRotateSpeed seconds. They are
            // killed when the train arrives.
            wheel.DORotate(Vector3.forward * 360, wheelRotateSpeed, RotateMode.FastBeyond360)
                .SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }

        train.DOMoveX(0, trainMoveTime).SetEase(Ease.Linear).OnComplete(delegate
        {
            foreach (Transform wheel in wheels)
            {
                wheel.DOKill();
            }
            // Resets the randomizer before asking, so the asked values are drawn from the same
            // pool that just filled the wagons.
            rndNumberOfPerson.randomRule.Reset();
            AskNumber();
        });

    }

    private void AskNumber()
    {
        // Cleared for each question, so wagons wrongly clicked for an earlier question can be
        // tried again.
        alreadyClicked = new List<GameObject>();

        askedNumber = rndNumberOfPerson.getRandom(false);
        Debug.Log("askedNumber: " + askedNumber);

        // _soundClips is indexed by the zero-based count, so it needs an entry for every value the
        // randomizer can return.
        _soundClips[askedNumber].Play();

        canClick = true;
    }

    private void VagonClicked(GameObject target, MouseEventType type)
    {
        // Wrong wagons are ignored after their first wrong click. canClick stays false from a
        // correct click until the next AskNumber.
        if (type == MouseEventType.ClickDown && canClick && !alreadyClicked.Contains(target))
        {
            int vagonIndex = Array.IndexOf(vagons, target);

            // Matches askedNumber + 1 because the asked value is zero-based. For example, an asked
            // value of 2 needs a wagon with three active figures.
            if (GetActivePersonsCount(vagonIndex) == askedNumber + 1)
            {
                canClick = false;

                _goodFXSoundclip.Play();

                coloredVagons[vagonIndex].SetActive(true);

                Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
            }
            else
            {
                Debug.Log("Bad click!");

                _badFXSoundclip.Play();

                alreadyClicked.Add(target);
            }
        }
    }

    private int GetActivePersonsCount(int vagonIndex)
    {
        int activeCounter = 0;
        // Counts only active figures, so the result reflects the toggling done in DoAsk.
        foreach (ObjectSequence person in persons[vagonIndex].elements)
        {
            if (person.gameObject.activeSelf)
            {
                activeCounter++;
            }
        }

        return activeCounter;
    }

    private void GoodEffectDone(ParticleSystemEvent target)
    {
        nrOfGoodVagonsClicked++;
        // After the second correct wagon, the first coloured wagon still hidden is revealed. If
        // none is hidden, missingIndex stays 0.
        if (nrOfGoodVagonsClicked >= 2)
        {
            int missingIndex = 0;
            //Find the vagon that is missing and show it
            for (int i = 0; i < coloredVagons.Length; i++)
            {
                if (!coloredVagons[i].activeSelf)
                {
                    missingIndex = i;
                    break;
                }
            }
            coloredVagons[missingIndex].SetActive(true);

            level++;
            // Levels 0 and 1 are played. Reaching 2 ends the game.
            if (level >= 2)
            {
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            }
            else
            {
                rndNumberOfPerson.randomRule.Reset();
                // The train leaves to x=-20, and DoAsk then snaps it back to x=20 for the next
                // pass.
                train.DOMoveX(-20f, trainMoveTime).SetEase(Ease.Linear).OnComplete(DoAsk);
            }

        }
        else
        {
            // The train stays in place and another count is asked.
            AskNumber();
        }
    }


    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();

    }

    private void RelistenButtonClicked(GameObject target, MouseEventType type)
    {

        // Replays the question only while one is open, and does not restart the clip if it is
        // already playing.
        if (type == MouseEventType.ClickDown && canClick)
        {
            if (!_sManager.IsPlaying(_soundClips[askedNumber]))
            {
                _soundClips[askedNumber].Play();
            }
        }
    }
}
