/*
 * Runs a five-round counting game: each round shows a number and a row of animals that all show
 * the same randomly chosen kind, and the player clicks that many animals. Start stores each
 * object's on-screen height, parks the animals below and the number above the view, attaches a
 * click handler to every animal and calls DoAsk. DoAsk sets the round's target, tweens everything
 * in and enables clicks when the number arrives. AnimalClicked counts distinct animals until the
 * target is met, then spawns a particle effect whose completion runs GoodEffectDone, which tweens
 * everything out and calls DoAsk again, or, after the fifth round, EndGameEffectDone, which calls
 * Die.
 */
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Sound;
using EduUtils.Events;

using UnityEngine;
using DG.Tweening;

public class CountAnimals : CustomMainGameScript
{
    public float moveTime = 1.0f;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _clickFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;
    public ObjectSequence number;
    public ObjectSequence[] animals;

    /// <summary>
    /// Gates AnimalClicked: it becomes true when a round's tween-in completes and false once the
    /// target count is reached, so clicks during transitions are ignored.
    /// </summary>
    private bool canClick;

    private Randomizer rndAnimal;
    /// <summary>
    /// Holds the previous round's animal index so DoAsk can reject it and consecutive rounds show
    /// different animals; -1 marks that no round has run yet.
    /// </summary>
    private int lastAnimalIndex = -1;
    private int animalsClicked;
    private int animalsAsked;
    private int level;

    private float numberOriginalPosY;
    private float[] animalOriginalPositinsY;

    private SoundManager _sManager;

    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _clickFXSoundclip;


    // Use this for initialization
    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");

        //retrive original positions and add mouse event
        animalOriginalPositinsY = new float[animals.Length];
        for (int i = 0; i < animals.Length; i++)
        {
            animalOriginalPositinsY[i] = animals[i].transform.position.y;
            // Parks each animal at y = -10 after its resting height is stored; DoAsk tweens it
            // back to that height and GoodEffectDone returns it to -10.
            animals[i].transform.position = new Vector3(animals[i].transform.position.x, -10);
            //add mouse event
            animals[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent +=
                new GenericMouseEvent<ObjectSequence>.MouseDelegate(AnimalClicked);
        }

        numberOriginalPosY = number.transform.position.y;
        number.transform.position = new Vector3(number.transform.position.x, 7);

        // Every animal slot is later set to the same child index, so the first slot's children
        // serve as the pool of animal kinds for all slots.
        rndAnimal = new Randomizer(animals[0].children, true);

        //Start first ask
        DoAsk();
    }

    //move in all the objects and set the new children index for animals root
    private void DoAsk()
    {
        animalsClicked = 0;

        // Maps the round to a target count: round 0 asks for 1, rounds 1–2 for 2, rounds 3–4 for
        // 3. For example, level 3 gives 3, and the number then shows its child 2.
        switch (level)
        {
            case 0: animalsAsked = 1; break;
            case 1:
            case 2: animalsAsked = 2; break;
            case 3:
            case 4: animalsAsked = 3; break;
            default: animalsAsked = 1; break;
        }

        number.setCurrentChildIndex(animalsAsked - 1);

        int animalIndex;
        //make sure we don't have the same animal as last time
        do
        {
            animalIndex = rndAnimal.getRandom(false);
        }
        while (animalIndex == lastAnimalIndex);

        lastAnimalIndex = animalIndex;

        for (int i = 0; i < animals.Length; i++)
        {
            animals[i].setCurrentChildIndex(animalIndex);
            ObjectSequence toReset = animals[i].CurrentChild.GetComponent<ObjectSequence>();
            // Each animal's inner sequence uses child 1 to mark it as already counted, so setting
            // it back to 0 makes the animal countable again in the new round.
            if (toReset.CurrentChildIndex == 1)
            {
                toReset.setCurrentChildIndex(0);
            }
            animals[i].transform.DOMoveY(animalOriginalPositinsY[i], moveTime)
            .SetEase(Ease.Linear);
        }

        // Clicks open only when the number's tween completes; the animal tweens start in the same
        // call with the same moveTime, so they have arrived by then too.
        number.transform.DOMoveY(numberOriginalPosY, moveTime)
        .SetEase(Ease.Linear)
        .OnComplete(() => { canClick = true; });
    }

    //check if the current child index is different from 0
    private void AnimalClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick)
        {
            ObjectSequence animalRoot = target.CurrentChild.GetComponent<ObjectSequence>();
            // Only an uncounted animal (inner index 0) counts, and switching it to 1 stops a
            // second click on the same animal from counting twice.
            if (animalRoot.CurrentChildIndex == 0)
            {
                _clickFXSoundclip.Play();
                animalRoot.setCurrentChildIndex(1);
                animalsClicked++;

                if (animalsClicked >= animalsAsked)
                {
                    canClick = false;

                    // level counts completed rounds, so reaching 5 means rounds 0–4 are done and
                    // the end-game effect plays instead of a good effect.
                    level++;
                    if (level >= 5)
                    {
                        _endGameFXSoundclip.Play();
                        Instantiate(endGameEffect, Vector3.zero,
                        Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                    }
                    else
                    {
                        _goodFXSoundclip.Play();
                        //good effect
                        Instantiate(goodEffect, target.transform.position,
                        Quaternion.identity).ParticleSystemDone += GoodEffectDone;
                    }
                }
            }
        }
    }


    private void GoodEffectDone(ParticleSystemEvent target)
    {
        for (int i = 0; i < animals.Length; i++)
        {
            // Sends the animals and the number back to their parked heights; the next round starts
            // only when the number's tween completes.
            animals[i].transform.DOMoveY(-10, moveTime)
            .SetEase(Ease.Linear);
        }

        number.transform.DOMoveY(7, moveTime)
        .SetEase(Ease.Linear)
        .OnComplete(DoAsk);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
