/*
 * Runs a counting game: rotating elements appear, each showing a random number of child objects,
 * and the player must click the one whose count equals numberInCenter. Start registers the sounds,
 * records where each element starts and hooks up its clicks, then calls DoAsk to build a round.
 * After the scale-in, StartGame sets the elements rotating and allows clicks. A correct click
 * flies the element into numberTransform and grows the fill bar, which either starts the next
 * round or ends the game. The canClick flag, shared between these methods, blocks clicks between
 * rounds.
 */
using DG.Tweening;

using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;

using System;
using UnityEngine;

public class RotatingAroundNumberTwo : CustomMainGameScript
{
    public int numberInCenter = 1;
    public int toAsk = 6;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _popFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    public Transform numberTransform;

    public GameObject[] elements;
    public RotationCopntroller[] elementRotationControllers;
    public MultiDimensionalGameObjectArray[] elementObjects;

    public Transform fill;

    private bool canClick;
    private Randomizer rndNumber;
    private Randomizer rndElement;

    /// <summary>
    /// Height added to the fill bar for each correct pick.
    /// </summary>
    private float fillAmount;

    /// <summary>
    /// Positions recorded at startup, used to put back an element that a correct pick moved to
    /// numberTransform.
    /// </summary>
    private Vector3[] elementOriginalPositions;

    private SoundManager _sManager;
    
    private System.Collections.Generic.List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _popFXSoundclip;

    private void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _popFXSoundclip = _sManager.addSound(_popFXClip, "SFX");

        elementOriginalPositions = new Vector3[elements.Length];
        for (int i = 0; i < elements.Length; i++)
        {
            elementOriginalPositions[i] = elements[i].transform.position;
            // Each element gets its own mouse listener, and all of them report to ElementClicked.
            elements[i].gameObject.AddComponent<MouseEventSystem>().MouseEvent += ElementClicked;
            // Elements start invisible so that DoAsk can scale them in.
            elements[i].transform.localScale = Vector3.zero;
        }

        rndNumber = new Randomizer(0, 3, true);
        // With toAsk at 6, each correct pick adds about 0.167 to the fill's y scale.
        fillAmount = 1f / toAsk;
        DoAsk();
    }

    private void DoAsk()
    {
        int number;
        // Once one element has been given numberInCenter, every later element is rerolled until it
        // differs, so at most one element per round can match.
        bool hasSetObTarget = false;
        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].transform.position != elementOriginalPositions[i])
            {
                elements[i].transform.position = elementOriginalPositions[i];
            }

            // All child objects are hidden first, so only the count chosen for this round is
            // shown.
            for (int j = 0; j < elementObjects[i].elements.Length; j++)
            {
                elementObjects[i][j].gameObject.SetActive(false);
            }

            if (!hasSetObTarget)
            {
                number = rndNumber.getRandom(false);
                if (number == numberInCenter)
                {
                    hasSetObTarget = true;
                }
            }
            else
            {
                do
                {
                    number = rndNumber.getRandom(false);
                }
                while (number == numberInCenter);
            }

            // The first `number` children are shown, so `number` must not be larger than the
            // element's child array.
            for (int j = 0; j < number; j++)
            {
                elementObjects[i][j].gameObject.SetActive(true);
            }
            elementRotationControllers[i].SetNumberOfElements(number);
            elements[i].transform.DOScale(Vector3.one * 0.7f, 1f).SetEase(Ease.InOutQuad);
        }

        // The extra 0.01 s lets the 1 s scale-in tween finish before rotation starts and clicks
        // are allowed.
        Invoke(nameof(StartGame), 1.01f);
    }

    private void StartGame()
    {
        for (int i = 0; i < elementRotationControllers.Length; i++)
        {
            elementRotationControllers[i].StartRotating();
        }
        canClick = true;
    }

    private void ElementClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            // The clicked object is mapped back to its index so it can be checked against its
            // rotation controller.
            int targetIndex = Array.IndexOf(elements, target);
            if (elementRotationControllers[targetIndex].GetNumberOfElements() == numberInCenter)
            {
                // Clicks stay blocked until StartGame runs for the next round.
                canClick = false;
                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                _goodFXSoundclip.Play();
                elementRotationControllers[targetIndex].StopRotating();
                target.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuad);
                target.transform.DOMove(numberTransform.position, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
                    // The fill grows only once the flight to the centre has finished.
                    fill.localScale = new Vector3(fill.localScale.x, fill.localScale.y + fillAmount, fill.localScale.z);
                    // If the fill starts at a y scale of 0 and toAsk is 6, the fifth correct pick
                    // reaches about 0.83 and ends the game.
                    if (fill.localScale.y >= 0.75f)
                    {
                        for (int i = 0; i < elementRotationControllers.Length; i++)
                        {
                            elementRotationControllers[i].StopRotating();
                        }
                        _endGameFXSoundclip.Play();
                        // The game ends only when the end effect reports that it is done.
                        Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                    }
                    else
                    {
                        for (int i = 0; i < elements.Length; i++)
                        {
                            elementRotationControllers[i].SetSpeed(0f);
                            if (i != targetIndex)
                            {
                                elementRotationControllers[i].StopRotating();
                                elements[i].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuad);
                            }
                        }
                        // The 0.501 s delay waits for the 0.5 s scale-out before DoAsk resets
                        // positions and scales the elements in again.
                        Invoke(nameof(DoAsk), 0.501f);
                    }
                });
            }
            else
            {
                Debug.Log("Bad click!");
                _popFXSoundclip.Play();
                Instantiate(badEffect, target.transform.position, Quaternion.identity);
                // A wrong element disappears at once and only comes back when the next round
                // scales it in.
                target.transform.localScale = Vector3.zero;
            }
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
