/*
 * Runs a round-based matching game: animal shadows are shown, one of them blinks, and the player
 * must click the right-side card that shows that animal. Start registers the sounds, parks the
 * cards off screen, shrinks the shadows to zero scale and draws the animals that take part. DoAsk
 * then fills the cards and slides them in, and StartRound starts the blink and enables clicks. A
 * correct click flies the card onto the shadow and reveals the animal. When its particle effect
 * ends, GoodEffectDone either slides the cards out and calls DoAsk again, or plays the end effect
 * and calls Die.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EduUtils.Sound;
using EduUtils.GameUtil;
using EduUtils.Events;
using EduUtils.Visual;
using DG.Tweening;

#pragma warning disable 0649

public class FindTheAnimals2 : CustomMainGameScript
{
    /// <summary>
    /// Number of rounds played before the end effect, and also how many animals Start draws into
    /// selectedAnimalIndexes.
    /// </summary>
    public int animalsToAsk = 6;
    public float moveTime = 1.0f;
    public AudioClip _goodFXClip, _endGameFXClip, _badFXClip;
    public ParticleSystemCleaner goodFirstEffect, goodEffect, badEffect, endGameEffect;
    public GameObject[] animals;
    public GameObject[] animalShadows;
    public ObjectSequence[] rightSideAnimals;
    /// <summary>
    /// World x where the right-side cards are parked between rounds; y and z keep their original
    /// values.
    /// </summary>
    public float rightSideAnimalsOutsidePosX;
    public float animalShadowBlinkTime = 0.2f;
    public Color fadeColor;

    private bool canClick;
    private Randomizer rndAnimal;
    private Randomizer rndSelectedAnimal, rndBadSelectedAnimal;
    /// <summary>
    /// Slot in rightSideAnimals that shows the correct animal this round.
    /// </summary>
    private int goodRightAnimalIndex;
    private int animalsAsked;
    /// <summary>
    /// Position in selectedAnimalIndexes, not an animal index;
    /// selectedAnimalIndexes[currentAnimalIndex] gives the index used for animals, animalShadows
    /// and the card children.
    /// </summary>
    private int currentAnimalIndex;

    private Vector3[] rightSideAnimalOriginalPositions;
    private Vector3[] animalsOriginalScale;
    private List<int> selectedAnimalIndexes;
    /// <summary>
    /// Holds the pending blink step so StopCoroutine can end the chain; each step replaces it with
    /// the next one.
    /// </summary>
    private IEnumerator blinkAnimalShadowCoroutine;
    /// <summary>
    /// Wrong cards clicked in the current round; DoAsk resets it.
    /// </summary>
    private List<ObjectSequence> alreadyClicked;

    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip, _endGameFXSoundclip, _badFXSoundclip;

    void Start()
    {
        // SOUND INIT
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        // GOOD FX
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");

        // ENDGAME FX
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");

        // BAD FX
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // INIT ANIMALS
        rndAnimal = new Randomizer(rightSideAnimals[0].children, true);

        // Each card's start position is saved for sliding in, then the card is moved to
        // rightSideAnimalsOutsidePosX so the first tween in DoAsk brings it on screen.
        rightSideAnimalOriginalPositions = new Vector3[rightSideAnimals.Length];
        for (int i = 0; i < rightSideAnimals.Length; i++)
        {
            // Clicks on any card are routed to RightSideAnimalClicked with that card's
            // ObjectSequence.
            rightSideAnimals[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += RightSideAnimalClicked;

            rightSideAnimalOriginalPositions[i] = rightSideAnimals[i].transform.position;
            rightSideAnimals[i].transform.position = new Vector3(rightSideAnimalsOutsidePosX, rightSideAnimals[i].transform.position.y, rightSideAnimals[i].transform.position.z);
        }

        // Shadows start at zero scale; DoAsk tweens them to the saved scale, which makes them grow
        // in on the first round and leaves them as they are afterwards.
        animalsOriginalScale = new Vector3[animalShadows.Length];

        for (int i = 0; i < animalShadows.Length; i++)
        {
            animalsOriginalScale[i] = animalShadows[i].transform.localScale;
            animalShadows[i].transform.localScale = Vector3.zero;
        }

        selectedAnimalIndexes = new List<int>();
        // Indexes drawn from the card children are used directly on animalShadows and animals, so
        // those arrays must line up with the children of rightSideAnimals[0].
        for (int i = 0; i < animalsToAsk; i++)
        {
            int index = rndAnimal.getRandom();
            animalShadows[index].SetActive(true);
            selectedAnimalIndexes.Add(index);
        }

        // Both randomizers pick positions in selectedAnimalIndexes, one for the asked animal and
        // one for the decoys.
        rndSelectedAnimal = new Randomizer(0, selectedAnimalIndexes.Count - 1, true);
        rndBadSelectedAnimal = new Randomizer(0, selectedAnimalIndexes.Count - 1, true);

        DoAsk();
    }

    private void DoAsk()
    {
        // Counted as the round starts, so GoodEffectDone compares the number of rounds already
        // begun with animalsToAsk.
        animalsAsked++;

        alreadyClicked = new List<ObjectSequence>();
        currentAnimalIndex = rndSelectedAnimal.getRandom();
        // Random.Range with ints excludes the upper bound, giving a slot from 0 to Length - 1.
        goodRightAnimalIndex = UnityEngine.Random.Range(0, rightSideAnimals.Length);

        // Starts with the asked position so no decoy can repeat it, and each decoy added blocks
        // its own repeat. Example: with selectedAnimalIndexes [4, 1, 7] and currentAnimalIndex 2,
        // the good slot gets child 7 and the two other slots get children 4 and 1.
        List<int> indexes = new List<int>();
        indexes.Add(currentAnimalIndex);

        int rndBadRightAnimalIndex;
        for (int i = 0; i < rightSideAnimals.Length; i++)
        {
            if (!rightSideAnimals[i].gameObject.activeSelf)
                rightSideAnimals[i].gameObject.SetActive(true);

            if (i == goodRightAnimalIndex)
                rightSideAnimals[i].setCurrentChildIndex(selectedAnimalIndexes[currentAnimalIndex]);
            else
            {
                // Redraws until an unused position comes up, which needs at least as many selected
                // animals as card slots.
                do
                {
                    rndBadRightAnimalIndex = rndBadSelectedAnimal.getRandom();
                }
                while (indexes.Contains(rndBadRightAnimalIndex));

                indexes.Add(rndBadRightAnimalIndex);

                rightSideAnimals[i].setCurrentChildIndex(selectedAnimalIndexes[rndBadRightAnimalIndex]);
            }

            // Runs every round and slides each card back from the parked x to its saved position.
            rightSideAnimals[i].transform.DOMove(rightSideAnimalOriginalPositions[i], moveTime).SetEase(Ease.InOutQuad);
        }

        for (int i = 0; i < animalShadows.Length; i++)
        {
            animalShadows[i].transform.DOScale(animalsOriginalScale[i], moveTime).SetEase(Ease.Linear);
        }

        // Clicks stay disabled until StartRound runs, once the slide-in time has passed.
        Invoke("StartRound", moveTime);
    }

    private void StartRound()
    {
        // The first toggle comes after 0.1 s, and each later one after animalShadowBlinkTime.
        blinkAnimalShadowCoroutine = BlinkAnimalShadowCoroutine(0.1f);
        StartCoroutine(blinkAnimalShadowCoroutine);

        Debug.Log("Animal asked: " + animals[selectedAnimalIndexes[currentAnimalIndex]].name);
        canClick = true;
    }

    private IEnumerator BlinkAnimalShadowCoroutine(float spawnTime)
    {
        yield return new WaitForSeconds(spawnTime);

        SpriteRenderer specificAnimalSpriteRenderer = animalShadows[selectedAnimalIndexes[currentAnimalIndex]].GetComponent<SpriteRenderer>();

        Color color = specificAnimalSpriteRenderer.color;

        // Toggles between white and fadeColor; any other starting colour becomes white.
        if (color == Color.white)
            color = fadeColor;
        else
            color = Color.white;

        specificAnimalSpriteRenderer.color = color;

        // Each step starts the next one and stores it, so the field refers to the step that is
        // waiting.
        blinkAnimalShadowCoroutine = BlinkAnimalShadowCoroutine(animalShadowBlinkTime);
        StartCoroutine(blinkAnimalShadowCoroutine);
    }

    private void RightSideAnimalClicked(ObjectSequence target, MouseEventType type)
    {
        switch (type)
        {
            case MouseEventType.CLICK:

                // canClick blocks clicks during tweens and after a correct answer, and
                // alreadyClicked ignores wrong cards that were already hit.
                if (canClick && !alreadyClicked.Contains(target))
                {
                    // Compares the GameObject name of the card's current child with the asked
                    // animal's name, ignoring case.
                    if (target.CurrentChild.name.ToLower() == animals[selectedAnimalIndexes[currentAnimalIndex]].name.ToLower())
                    {
                        canClick = false;
                        // Stops the blink and sets the shadow back to white so it is not left
                        // faded.
                        StopCoroutine(blinkAnimalShadowCoroutine);
                        animalShadows[selectedAnimalIndexes[currentAnimalIndex]].GetComponent<SpriteRenderer>().color = Color.white;
                        Debug.Log("Good click!");

                        _goodFXSoundclip.Play();

                        Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                        // The scale is captured before the flight and reapplied after the card is
                        // hidden, so the child has the same scale when the card is reused.
                        Vector3 originalTargetScale = target.CurrentChild.transform.localScale;
                        target.transform.DOMove(animalShadows[selectedAnimalIndexes[currentAnimalIndex]].transform.position, moveTime).SetEase(Ease.InOutQuad).OnComplete(() =>
                        {
                            target.gameObject.SetActive(false);
                            target.CurrentChild.transform.localScale = originalTargetScale;

                            animals[selectedAnimalIndexes[currentAnimalIndex]].SetActive(true);
                            // The round only continues when this effect reports it is done.
                            Instantiate(goodFirstEffect, animalShadows[selectedAnimalIndexes[currentAnimalIndex]].transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
                        });
                    }
                    else
                    {
                        Debug.Log("Bad click!");

                        _badFXSoundclip.Play();

                        alreadyClicked.Add(target);

                        Instantiate(badEffect, target.transform.position, Quaternion.identity);
                        // The wrong card is hidden; DoAsk reactivates it in the next round.
                        target.gameObject.SetActive(false);
                    }
                }
                break;

            default:
                break;
        }
    }

    private void GoodEffectDone(ParticleSystemEvent target)
    {
        // animalsAsked counts the rounds started, so with animalsToAsk 6 the game ends after the
        // sixth correct answer.
        if (animalsAsked >= animalsToAsk)
        {
            _endGameFXSoundclip.Play();

            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            return;
        }

        Vector3 targetPos;
        for (int i = 0; i < rightSideAnimals.Length; i++)
        {
            // Parks each card at the outside x while keeping its original y and z.
            targetPos = new Vector3(rightSideAnimalsOutsidePosX, rightSideAnimalOriginalPositions[i].y, rightSideAnimalOriginalPositions[i].z);
            rightSideAnimals[i].transform.DOMove(targetPos, moveTime).SetEase(Ease.InOutQuad);
        }

        // Waits 0.01 s longer than the slide-out so that DoAsk starts after the tweens finish.
        Invoke("DoAsk", moveTime + 1.0f / 100.0f);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");

        Die();
    }
}
