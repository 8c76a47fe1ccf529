/*
 * Runs a chain-colouring round in which a row of candies is spawned, its first half is painted in
 * two alternating colours, and the player must click the circle whose colour continues the
 * alternation for the pulsing candy. Start wires circle mouse events, the sound clips and a fade
 * screen, then CreateChain builds the first round. Each correct click recolours the current candy,
 * flips the expected colour and moves on. After the last candy, Next either fades to a new round
 * (the VISIBLE fade event calls CreateChain and the INVISIBLE event re-enables clicks) or plays
 * the end effect and calls Die. canClick, nextCandy and candyTween are shared between the click
 * handler and the round setup.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CandyChainMatch : CustomMainGameScript
{
    [SerializeField] AudioClip badSFX = null;
    [SerializeField] AudioClip goodSFX = null;
    public AudioClip _endGameFXClip;
    [SerializeField] ParticleSystemCleaner starsFX = null;
    public ParticleSystemCleaner endGameEffect;
    [SerializeField] GameObject fireworks = null;
    [SerializeField] Color[] candyColors = null;
    [SerializeField] ObjectSequence candyPrefab = null;
    /// <summary>
    /// candiesList holds the candies spawned for the current round; the candies array only supplies
    /// their positions and, through its first entry, the set of candy types.
    /// </summary>
    readonly List<ObjectSequence> candiesList = new List<ObjectSequence>();
    [SerializeField] ObjectSequence[] candies = null;
    [SerializeField] ObjectSequence[] circles = null;
    /// <summary>
    /// colorRandom and candyTypeRandom live across rounds, unlike the per-call randomizers in
    /// CreateChain and SetupCircles; Next ends the game once candyTypeRandom reports no numbers
    /// left.
    /// </summary>
    Randomizer colorRandom;
    Randomizer candyTypeRandom;
    /// <summary>
    /// nextColorIndex is the colour the pulsing candy expects, and nextCandyIndex is that candy's
    /// position in candiesList.
    /// </summary>
    int nextColorIndex;
    int nextCandyIndex;
    int colorIndex1;
    int colorIndex2;
    ObjectSequence nextCandy;
    DG.Tweening.Tween candyTween;
    GameObject[] circleBorders;
    FadeScreen fsScreen;
    SoundManager soundManager;
    SoundClip goodSFXclip;
    SoundClip badSFXclip;
    SoundClip _endGameFXSoundclip;
    bool canClick = true;

    void Start()
    {
        circleBorders = new GameObject[circles.Length];
        for (int i = 0; i < circles.Length; i++)
        {
            ObjectSequence circle = circles[i];
            // Each circle needs a child named "border"; if Find returns null, reading gameObject
            // throws before the click handler is attached.
            circleBorders[i] = circle.transform.Find("border").gameObject;
            circle.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += HandleCircleClick;
        }

        InitializeRandomizers();
        SetupSoundManager();
        SetupFadeScreen();
        CreateChain();
    }

    void SetupSoundManager()
    {
        SoundManager.reset();
        soundManager = SoundManager.getInstance();

        goodSFXclip = soundManager.addSound(goodSFX, "SFX");
        badSFXclip = soundManager.addSound(badSFX, "SFX");
        _endGameFXSoundclip = soundManager.addSound(_endGameFXClip, "SFX");
    }

    void SetupFadeScreen()
    {
        fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "c4foreground9");
        fsScreen.FadeEvent += HandleFadeScreen;
    }

    void HandleFadeScreen(FadeScreen target, FadeState state)
    {
        switch (state)
        {
            // VISIBLE is reached while the screen is covered, so the old chain is swapped for a
            // new one out of sight; clicks stay blocked until the screen becomes INVISIBLE again.
            case FadeState.VISIBLE:
                {
                    fireworks.SetActive(false);
                    CreateChain();
                    break;
                }
            case FadeState.INVISIBLE:
                {
                    canClick = true;
                    break;
                }
        }
    }

    void InitializeRandomizers()
    {
        colorRandom = new Randomizer(candyColors);
        candyTypeRandom = new Randomizer(candies[0].children);
    }

    void SetupCircles()
    {
        // The distractor colour is drawn with both chain colours and their paired indices blocked,
        // so it cannot match either answer; circleSequenceRand then places the first colour, the
        // distractor and the second colour on circles in random order.
        Randomizer circlesRandom = new Randomizer(candyColors);
        SetExceptions(circlesRandom);
        Randomizer circleSequenceRand = new Randomizer(circles);
        circles[circleSequenceRand.getRandom()].setCurrentChildIndex(colorIndex1);
        circles[circleSequenceRand.getRandom()].setCurrentChildIndex(circlesRandom.getRandom());
        circles[circleSequenceRand.getRandom()].setCurrentChildIndex(colorIndex2);

        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
    }

    /// <summary>
    /// Blocks both chain colours plus, for each of them, the index paired with it (0 with 1, 3 with
    /// 5), so the distractor stays distinct from both answers.
    /// </summary>
    private void SetExceptions(Randomizer randomizer)
    {
        randomizer.randomRule.addBlock(colorIndex1);
        randomizer.randomRule.addBlock(colorIndex2);

        if (colorIndex1 == 0 || colorIndex2 == 0)
            randomizer.randomRule.addBlock(1);

        if (colorIndex1 == 1 || colorIndex2 == 1)
            randomizer.randomRule.addBlock(0);

        if (colorIndex1 == 3 || colorIndex2 == 3)
            randomizer.randomRule.addBlock(5);

        if (colorIndex1 == 5 || colorIndex2 == 5)
            randomizer.randomRule.addBlock(3);
    }

    void HandleCircleClick(ObjectSequence target, MouseEventType type)
    {
        // index is only used by ENTER and EXIT, where it picks the border to show or hide.
        int index = Array.IndexOf(circles, target);
        switch (type)
        {
            case MouseEventType.CLICK:
                if (canClick)
                {
                    // A wrong circle only plays the bad sound; the candy keeps pulsing and the
                    // expected colour does not change.
                    if (target.CurrentChildIndex == nextColorIndex)
                        OnGoodAnswer();
                    else
                    {
                        badSFXclip.Play();
                        Debug.Log("Bad!");
                    }
                }

                break;

            case MouseEventType.ENTER:
                circleBorders[index].SetActive(true);
                break;

            case MouseEventType.EXIT:
                circleBorders[index].SetActive(false);
                break;
        }
    }

    void OnGoodAnswer()
    {
        Instantiate(starsFX, nextCandy.transform.position, Quaternion.identity);
        goodSFXclip.Play();
        Debug.Log("Good!");

        // The scale tween loops without end, so it is killed before the candy is reset to scale
        // one; otherwise it would keep pulsing after being answered.
        candyTween.Kill();
        nextCandy.transform.localScale = Vector3.one;
        nextCandy.CurrentChild.GetComponent<SpriteRenderer>().color = candyColors[nextColorIndex];
        nextCandyIndex++;
        // Flips between the two chain colours: after answering with colorIndex2, the next candy
        // expects colorIndex1, and the reverse.
        nextColorIndex = nextColorIndex == colorIndex2 ? colorIndex1 : colorIndex2;

        if (nextCandyIndex >= candies.Length)
        {
            fireworks.SetActive(true);
            // canClick stays false through the wait and the fade until the INVISIBLE event sets it
            // back.
            canClick = false;
            Debug.Log("Match end!");
            StartCoroutine(Next());
        }
        else
            AskNext();
    }

    IEnumerator Next()
    {
        yield return new WaitForSeconds(2.5f);

        // FadeInOut leads to HandleFadeScreen, which builds the next round; once every candy type
        // has been used, the end effect plays instead and Die runs when its particles finish.
        if (candyTypeRandom.randomRule.hasNumbersLeft())
            fsScreen.FadeInOut(0.7f, 0.5f);
        else
        {
            Debug.Log("END GAME GOOD!");
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
        }
    }

    void EndGameEffectDone(ParticleSystemEvent target)
    {
        Die();
    }

    void CreateChain()
    {
        ClearChain();
        for (int i = 0; i < candies.Length; i++)
        {
            ObjectSequence candy = Instantiate(candyPrefab, candies[i].transform.position, Quaternion.identity);
            candiesList.Add(candy);
        }

        // colorIndex2 is drawn from a fresh randomizer that blocks colorIndex1 and its paired
        // index, so the two alternating colours differ.
        colorIndex1 = colorRandom.getRandom();
        Randomizer colorRandomizer = new Randomizer(candyColors);
        SetExceptionMain(colorRandomizer);
        colorIndex2 = colorRandomizer.getRandom();

        int candyTypeIndex = candyTypeRandom.getRandom();
        SetCandyColors(candyTypeIndex);

        SetupCircles();

        // The painted prefix ends where the player takes over. With six candies, SetCandyColors
        // paints indices 0 to 2 as colour1, colour2, colour1, so candy 3 starts the questions and
        // expects colorIndex2.
        nextColorIndex = colorIndex2;
        nextCandyIndex = 3;
        AskNext();
    }

    private void SetExceptionMain(Randomizer randomizer)
    {
        randomizer.randomRule.addBlock(colorIndex1);

        if (colorIndex1 == 0)
            randomizer.randomRule.addBlock(1);

        if (colorIndex1 == 1)
            randomizer.randomRule.addBlock(0);

        if (colorIndex1 == 3)
            randomizer.randomRule.addBlock(5);

        if (colorIndex1 == 5)
            randomizer.randomRule.addBlock(3);
    }

    void ClearChain()
    {
        if (candiesList != null && candiesList.Count > 0)
        {
            foreach (ObjectSequence candy in candiesList)
                Destroy(candy.gameObject);
        }

        candiesList.Clear();
    }

    void SetCandyColors(int candyTypeIndex)
    {
        for (int i = 0; i < candiesList.Count; i++)
        {
            candiesList[i].setCurrentChildIndex(candyTypeIndex);

            // Every candy gets the round's type, but only the first half is coloured; the rest
            // keep the prefab colour until they are answered.
            if (i < candies.Length / 2)
            {
                int colorIndex = i % 2 == 0 ? colorIndex1 : colorIndex2;
                candiesList[i].CurrentChild.GetComponent<SpriteRenderer>().color = candyColors[colorIndex];
            }
        }
    }

    void AskNext()
    {
        nextCandy = candiesList[nextCandyIndex];
        // Scales the current candy up to 1.05 over half a second and back; -1 loops with Yoyo
        // repeat this until OnGoodAnswer kills the tween.
        candyTween = nextCandy.transform.DOScale(1.05f, 0.5f).SetEase(Ease.OutSine).SetLoops(-1, LoopType.Yoyo);
    }
}
