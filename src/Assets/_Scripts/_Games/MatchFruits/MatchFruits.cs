/*
 * Runs a three-round matching game: a plate shows two to four half fruits, the player selects the
 * whole fruits that match them and then confirms with an OK button. Selection is stored in each
 * shown fruit sprite's alpha, 1 for unselected and 0.5 for selected, alongside a running count in
 * fruitsSelectedNumber. Start parks the plate above and the frame below the view, hooks up the
 * fruit and button handlers and calls DoAsk, which clears the selection, picks the round's half
 * fruits and whole fruits and slides both in. OkButtonClicked judges the selection through
 * CorrectFruitsSelected and HalfFruitsContainFruit. A correct answer plays an effect whose
 * completion runs GoodEffectDone, which starts the next round or, after the third, the end effect
 * that calls Die.
 */
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Sound;
using EduUtils.Events;

using UnityEngine;
using DG.Tweening;

public class MatchFruits : CustomMainGameScript
{
    public float moveTime = 1.0f;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _clickFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;
    public ObjectSequence[] fruits;
    public ObjectSequence[] halfFruits;
    public Transform cadru;
    public Transform farfurie;
    public GameObject okButton;

    /// <summary>
    /// Set true when the frame finishes sliding in and false on a correct answer; fruit and OK
    /// clicks are ignored while it is false.
    /// </summary>
    private bool canClick;

    private Randomizer rndFruit;
    private Randomizer rndHalfFruit;
    private int fruitsAsked;
    private int level;

    private float farfurieOriginalPosY;
    private float cadruOriginalPosY;

    /// <summary>
    /// Number of fruits currently dimmed as selected; FruitClicked raises and lowers it, and
    /// ResetFruitSelection sets it to zero.
    /// </summary>
    private int fruitsSelectedNumber;

    private SoundManager _sManager;

    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    private SoundClip _clickFXSoundclip;


    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");

        okButton.AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(OkButtonClicked);

        for (int i = 0; i < fruits.Length; i++)
        {
            fruits[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent +=
                new GenericMouseEvent<ObjectSequence>.MouseDelegate(FruitClicked);
        }

        //retrive original positions and move objects to start positions
        cadruOriginalPosY = cadru.position.y;
        // Parks the frame at y = -7 and the plate at y = 10 after their resting heights are
        // stored; GoodEffectDone sends them back to these values between rounds.
        cadru.position = new Vector3(cadru.transform.position.x, -7);

        farfurieOriginalPosY = farfurie.position.y;
        farfurie.position = new Vector3(farfurie.transform.position.x, 10);

        // Each slot is set by index from one of these pools, so the first slot's children serve as
        // the pool for every fruit slot and every half-fruit slot respectively.
        rndFruit = new Randomizer(fruits[0].children, true);
        rndHalfFruit = new Randomizer(halfFruits[0].children, true);

        DoAsk();
    }

    private void DoAsk()
    {
        // This runs before new children are chosen, so it restores alpha on the sprites shown in
        // the previous round; otherwise a sprite dimmed then would appear already selected when
        // drawn again.
        ResetFruitSelection();
        fruitsSelectedNumber = 0;

        // Round 0 asks for 2 fruits, round 1 for 3 and round 2 for 4, and only that many half
        // fruits are shown on the plate.
        switch (level)
        {
            case 0: fruitsAsked = 2; break;
            case 1: fruitsAsked = 3; break;
            case 2: fruitsAsked = 4; break;
            default: fruitsAsked = 2; break;
        }

        for (int i = 0; i < halfFruits.Length; i++)
        {
            if (i < fruitsAsked)
            {
                halfFruits[i].gameObject.SetActive(true);
                halfFruits[i].setCurrentChildIndex(rndHalfFruit.getRandom(false));
            }
            else
            {
                halfFruits[i].gameObject.SetActive(false);
            }
        }

        rndHalfFruit.randomRule.Reset();

        for (int i = 0; i < fruits.Length; i++)
        {
            // Every fruit slot gets its own draw, independent of the half fruits chosen above.
            fruits[i].setCurrentChildIndex(rndFruit.getRandom(false));
        }

        farfurie.DOMoveY(farfurieOriginalPosY, moveTime)
        .SetEase(Ease.Linear);

        cadru.DOMoveY(cadruOriginalPosY, moveTime)
        .SetEase(Ease.Linear)
        .OnComplete(() => { canClick = true; });
    }

    //change alpha on current child if click happened
    private void FruitClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick)
        {
            _clickFXSoundclip.Play();
            SpriteRenderer sr = target.CurrentChild.GetComponent<SpriteRenderer>();
            // Alpha is only ever set to exactly 1.0 or 0.5, so this exact comparison decides the
            // state; a sprite starting at any other alpha counts as already selected.
            if (sr.color.a == 1.0f)
            {
                ChangeAlpha(sr, 0.5f);
                fruitsSelectedNumber++;
            }
            else
            {
                ChangeAlpha(sr, 1.0f);
                fruitsSelectedNumber--;
            }
        }
    }

    private void ChangeAlpha(SpriteRenderer renderer, float alpha)
    {
        Color c = renderer.color;
        c.a = alpha;
        renderer.color = c;
    }

    //after the button is pressed we check if the correct fruits were selected
    private void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // With nothing selected the button does nothing, so an empty confirmation neither plays a
        // sound nor clears anything.
        if (fruitsSelectedNumber > 0)
        {
            if (type == MouseEventType.CLICK && canClick)
            {
                if (CorrectFruitsSelected())
                {
                    canClick = false;
                    Debug.Log("Good click!");
                    _goodFXSoundclip.Play();
                    // The good effect is spawned at the OK button's position, and its completion
                    // drives the move to the next round.
                    Instantiate(goodEffect, target.transform.position,
                    Quaternion.identity).ParticleSystemDone += GoodEffectDone;
                }
                else
                {
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    // A wrong answer clears every selection, so the player picks again from
                    // scratch in the same round.
                    ResetFruitSelection();
                }
            }
        }
    }

    /*reset the color from the selected fruits
      when the ok button is pressed and return bad click
    */
    private void ResetFruitSelection()
    {
        for (int i = 0; i < fruits.Length; i++)
        {
            SpriteRenderer sr = fruits[i].CurrentChild.GetComponent<SpriteRenderer>();
            if (sr.color.a != 1.0f)
            {
                ChangeAlpha(sr, 1.0f);
            }
        }
        fruitsSelectedNumber = 0;
    }

    /*Need to check if the selected fruits contain the same index
      also do a general check between selected fruits
    */
    private bool CorrectFruitsSelected()
    {
        // Passes only if each dimmed fruit's kind appears among the shown half fruits and the
        // number selected equals fruitsAsked. For example, at level 0 with half fruits 3 and 5,
        // selecting fruits showing 3 and 5 passes, while selecting one showing 4 or selecting a
        // third fruit fails.
        bool ok = true;
        for (int i = 0; i < fruits.Length; i++)
        {
            SpriteRenderer sr = fruits[i].CurrentChild.GetComponent<SpriteRenderer>();
            if (sr.color.a != 1.0f)
            {
                if (!HalfFruitsContainFruit(fruits[i].CurrentChildIndex))
                {
                    ok = false;
                    break;
                }
            }
        }

        if (ok && fruitsSelectedNumber == fruitsAsked)
        {
            return true;
        }
        return false;
    }

    private bool HalfFruitsContainFruit(uint fruitIndex)
    {
        bool ok = false;
        // Scans only the first fruitsAsked half fruits, because the hidden slots are not redrawn
        // and can still hold indices from earlier rounds.
        for (int i = 0; i < fruitsAsked; i++)
        {
            if (halfFruits[i].CurrentChildIndex == fruitIndex)
            {
                ok = true;
                break;
            }
        }
        return ok;
    }

    private void GoodEffectDone(ParticleSystemEvent target)
    {
        level++;
        // level reaches 3 after rounds 0–2, at which point the end effect plays instead of another
        // round.
        if (level >= 3)
        {
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero,
            Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            farfurie.DOMoveY(10, moveTime)
            .SetEase(Ease.Linear);

            cadru.DOMoveY(-7, moveTime)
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
