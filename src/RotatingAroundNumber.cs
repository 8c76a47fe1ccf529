/*
 * Runs a counting game in which several elements orbit pivot points, each showing a drawn number
 * of identical sprites. The player must click the element whose count equals numberInCenter. DoAsk
 * lays out the counts and scales the elements in, and StartGame starts the orbits and opens
 * clicks. ElementClicked flies a correct element into numberTransform and raises the fill bar;
 * once the bar reaches 0.82, the end effect leads to Die. Each element's RotationCopntroller both
 * orbits it and stores the count that clicks are checked against.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class RotatingAroundNumber : CustomMainGameScript
{

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _popFXClip;

    /// <summary>
    /// The target count; a click is accepted only on an element whose stored count equals it.
    /// </summary>
    public int numberInCenter = 1;
    /// <summary>
    /// Each correct answer adds 1/toAsk to fill's y scale.
    /// </summary>
    public int toAsk = 6;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;
    public Transform numberTransform;


    public GameObject[] elements;
    public RotationCopntroller[] elementRotationControllers;
    public ObjectSequence[] elementColors;
    public MultiDimensionalSpriteArray[] elementObjects;

    public Transform fill;

    private bool canClick;

    private Randomizer rndColor;
    private Randomizer rndNumber;
    private Randomizer rndElement;

    private float fillAmount;
    private Vector3[] elementOriginalPositions;

    private SoundManager _sManager;
    List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _popFXSoundclip;

    void Start()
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

            elements[i].gameObject.AddComponent<MouseEventSystem>().MouseEvent += ElementClicked;
            elements[i].transform.localScale = Vector3.zero;
        }

        rndNumber = new Randomizer(1, 3, true);
        rndColor = new Randomizer(elementColors[0].children, true);
        rndElement = new Randomizer(elementObjects[0][0].children, true);

        // Example: toAsk 6 gives about 0.1667 per answer. Starting from a y scale of 0, the fifth
        // answer reaches about 0.833 and passes the 0.82 end check.
        fillAmount = 1.0f / toAsk;

        DoAsk();
    }

    /// <summary>
    /// For each element, this resets its position, picks a random color, hides all sub-objects and
    /// chooses a count. It then shows that many sprites and scales the element in; StartGame
    /// follows after the tween.
    /// </summary>
    private void DoAsk()
    {
        // Becomes true once an element draws numberInCenter. Later elements redraw until their
        // count differs, so at most one element per round holds the target count.
        bool hasSetObTarget = false;

        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].transform.position != elementOriginalPositions[i])
            {
                elements[i].transform.position = elementOriginalPositions[i];
            }
            
            elementColors[i].setCurrentChildIndex(rndColor.getRandom());

            // Hides every sub-object first so the last round's count does not linger.
            for (int j = 0; j < elementObjects[i].elements.Length; j++)
            {
                elementObjects[i][j].gameObject.SetActive(false);
            }

            int number;

            if (!hasSetObTarget)
            {
                number = rndNumber.getRandom();
                if (number == numberInCenter)
                {
                    hasSetObTarget = true;
                }
            }
            else
            {
                do
                {
                    number = rndNumber.getRandom();
                } while (number == numberInCenter);
            }

            // One sprite index per element, shared by all its copies so they look alike.
            int rnd = rndElement.getRandom();


            // A count of 1 uses sub-object 3 rather than 0. Larger counts fill sub-objects 0 to
            // number-1.
            if (number == 1)
            {
                elementObjects[i][3].gameObject.SetActive(true);
                elementObjects[i][3].setCurrentChildIndex(rnd);
            }
            else
            {
                for (int j = 0; j < number; j++)
                {
                    elementObjects[i][j].gameObject.SetActive(true);
                    elementObjects[i][j].setCurrentChildIndex(rnd);
                }
            }
            
            // ElementClicked checks this stored count, not the visible sprites.
            elementRotationControllers[i].SetNumberOfElements(number);
            elements[i].transform.DOScale(Vector3.one, 1).SetEase(Ease.InOutQuad);
        }


        // The 1.01 s delay lets the 1-second scale tween finish before rotation and clicks start.
        Invoke("StartGame", 1.01f);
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
        if (type == MouseEventType.MouseClick)
        {
            if (canClick)
            {

                int targetIndex = Array.IndexOf(elements, target);

                if (elementRotationControllers[targetIndex].GetNumberOfElements() == numberInCenter)
                {
                    canClick = false;
                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                    _goodFXSoundclip.Play();
                    // The correct element stops orbiting and, over 0.5 s, shrinks while moving
                    // linearly into numberTransform. The fill grows only when that move completes.
                    elementRotationControllers[targetIndex].StopRotating();
                    target.transform.DOScale(Vector3.zero,0.5f).SetEase(Ease.InOutQuad);
                    target.transform.DOMove(numberTransform.position, 0.5f).SetEase(Ease.Linear).OnComplete(()=>
                    {
                        fill.localScale = new Vector3(fill.localScale.x, fill.localScale.y + fillAmount, fill.localScale.z);
                        if (fill.localScale.y >= 0.82f)
                        {
                            for (int i = 0; i < elementRotationControllers.Length; i++)
                            {
                                elementRotationControllers[i].StopRotating();
                            }
                            _endGameFXSoundclip.Play();
                            ParticleSystemCleaner effect = Instantiate(endGameEffect, Vector3.zero, Quaternion.identity);
                            effect.ParticleSystemDone += EndGameEffectDone;
   
                        }
                        else
                        {
                            for (int i = 0; i < elements.Length; i++)
                            {
                                // Resetting speed makes the next round's orbits ramp up from rest.
                                // The other elements stop and shrink over 0.5 s, and DoAsk runs
                                // just after that shrink.
                                elementRotationControllers[i].SetSpeed(0);
                                if (i != targetIndex)
                                {
                                    elementRotationControllers[i].StopRotating();
                                    elements[i].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuad);
                                }
                                
                            }
                            Invoke("DoAsk", 0.501f);
                        }
                    });
                }
                else
                {
                    Debug.Log("Bad click!");
                    _popFXSoundclip.Play();
                    Instantiate(badEffect, target.transform.position, Quaternion.identity);
                    // The wrong element vanishes instantly at zero scale and clicks stay open;
                    // DoAsk scales it back up next round.
                    target.transform.localScale = Vector3.zero;

                }
            }
        }
    }



    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}

/// <summary>
/// Orbits this object around rotationPoint between StartRotating and StopRotating, and stores the
/// element count set by DoAsk. StopRotating keeps speed; only SetSpeed lowers it.
/// </summary>
public class RotationCopntroller : MonoBehaviour
{
    public Transform rotationPoint;
    public float degreesPerSecond = 20;

    private bool canRotate;
    private Transform thisTransform;
    private float speed;
    private int numberOfElements;

    void Awake()
    {
        thisTransform = transform;
    }


    public void StartRotating()
    {
        canRotate = true;
    }

    public void StopRotating()
    {
        canRotate = false;
    }

    public void SetSpeed(float speedToSet)
    {
        speed = speedToSet;
    }

    public void SetNumberOfElements(int nrOfElements)
    {
        numberOfElements = nrOfElements;
    }

    public int GetNumberOfElements()
    {
        return numberOfElements;
    }



    void Update()
    {
        if (canRotate)
        {
            // Speed ramps up by 25 degrees per second each second until it reaches
            // degreesPerSecond. From 0 to the default 20 this takes about 0.8 s, and because the
            // check comes before the add, the last frame can overshoot slightly.
            if (speed < degreesPerSecond)
            {
                speed += Time.deltaTime * 25;
            }
            thisTransform.RotateAround(rotationPoint.position, Vector3.back, speed * Time.deltaTime);
            // RotateAround also turns the object. Resetting its rotation keeps it upright, so only
            // its position orbits.
            thisTransform.rotation = Quaternion.identity;
        }
    }
}
