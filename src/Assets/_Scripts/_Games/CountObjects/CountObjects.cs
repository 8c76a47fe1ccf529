/*
 * Runs a five-round counting game: a frame shows one to three copies of a randomly chosen object,
 * and the player clicks the matching number button. Start stores the resting x of every number
 * button and of the frame, parks the numbers at x = 12 and the frame at x = -17, attaches click
 * handlers and calls DoAsk. DoAsk sets the round's count, shows that many objects and slides
 * everything in, enabling clicks when the frame arrives. A correct click plays an effect whose
 * completion runs GoodEffectDone. That method advances the level and either slides everything out
 * and calls DoAsk or, after the fifth round, plays the end effect whose completion calls Die.
 */
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Sound;
using EduUtils.Events;

using UnityEngine;
using DG.Tweening;

public class CountObjects : CustomMainGameScript
{
    public float moveTime = 1.0f;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;
    /// <summary>
    /// Ordered by value: the button at index i stands for the number i + 1, which NumberClicked
    /// relies on.
    /// </summary>
    public GameObject[] numbers;
    public ObjectSequence[] objects;
    public Transform cadru;

    private bool canClick;

    private Randomizer rndObjects;
    private int objectsAsked;
    private int level;

    private float[] numbersOriginalPosX;
    private float cadruOriginalPositionsX;

    private SoundManager _sManager;

    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;


    // Use this for initialization
    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        //retrive original positions and add mouse event
        numbersOriginalPosX = new float[numbers.Length];
        for (int i = 0; i < numbers.Length; i++)
        {
            numbersOriginalPosX[i] = numbers[i].transform.position.x;
            numbers[i].transform.position = new Vector3(12f, numbers[i].transform.position.y);
            //add mouse event
            numbers[i].AddComponent<MouseEventSystem>().MouseEvent +=
                new GenericMouseEvent<GameObject>.MouseDelegate(NumberClicked);
        }

        cadruOriginalPositionsX = cadru.position.x;
        cadru.position = new Vector3(-17, cadru.transform.position.y);

        // The first slot's children serve as the pool of object kinds, and each shown slot is then
        // set to the same drawn index.
        rndObjects = new Randomizer(objects[0].children, true);

        //Start first ask
        DoAsk();
    }


    private void DoAsk()
    {
        int objectIndex;

        // Round 0 asks for 1, rounds 1–2 for 2, rounds 3–4 for 3. For example, level 2 gives 2, so
        // objects[0] and objects[1] are shown and the rest are hidden.
        switch (level)
        {
            case 0: objectsAsked = 1; break;
            case 1:
            case 2: objectsAsked = 2; break;
            case 3:
            case 4: objectsAsked = 3; break;
            default: objectsAsked = 1; break;
        }

        objectIndex = rndObjects.getRandom(false);

        for (int i = 0; i < objects.Length; i++)
        {
            if (i < objectsAsked)
            {
                objects[i].gameObject.SetActive(true);
                objects[i].setCurrentChildIndex(objectIndex);
            }
            else
            {
                objects[i].gameObject.SetActive(false);
            }

        }

        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i].transform.DOMoveX(numbersOriginalPosX[i], moveTime)
            .SetEase(Ease.Linear);
        }

        cadru.transform.DOMoveX(cadruOriginalPositionsX, moveTime)
        .SetEase(Ease.Linear)
        .OnComplete(() => { canClick = true; });
    }

    private void NumberClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick)
        {
            // Clicks are blocked at once, so no further click is judged while the effect or a
            // wrong button's slide-out runs. IndexOf gives the button's position: with
            // objectsAsked = 2 only numbers[1] is correct, and a target not in the array yields -1
            // + 1 = 0, which never matches.
            canClick = false;
            //good click
            if (System.Array.IndexOf(numbers, target) + 1 == objectsAsked)
            {
                Debug.Log("Good click!");
                _goodFXSoundclip.Play();
                Instantiate(goodEffect, target.transform.position,
                    Quaternion.identity).ParticleSystemDone += GoodEffectDone;
            }
            else
            {
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                // A wrong number slides back to x = 12 and stays off-screen until the next DoAsk,
                // leaving fewer choices; clicks resume once its slide completes.
                target.transform.DOMoveX(12f, moveTime / 2f)
                .SetEase(Ease.Linear)
                .OnComplete(() => { canClick = true; });
            }
        }
    }

    private void GoodEffectDone(ParticleSystemEvent target)
    {
        // The level advances when the good effect finishes rather than on the click itself;
        // reaching 5 ends the game after rounds 0–4.
        level++;
        if (level >= 5)
        {
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero,
            Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                numbers[i].transform.DOMoveX(12f, moveTime)
                .SetEase(Ease.Linear);
            }

            // DoAsk runs only when the frame's slide-out completes, so the next round starts from
            // the parked positions.
            cadru.transform.DOMoveX(-17, moveTime)
            .SetEase(Ease.Linear)
            .OnComplete(DoAsk);
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }

}
