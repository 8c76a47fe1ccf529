/*
 * Runs a two-round spot-the-difference game. Start registers the three sound clips, caches the
 * start positions of the circles and the image set, parks them off-position, then calls DoAsk.
 * DoAsk alters one copy of one image pair per circle and tweens everything back in. A hovered
 * image only counts while canClick is true. A match locks input, restores the pair and lights a
 * circle; the particle callback GoodEffectDone then counts it and either reopens input, starts the
 * second round or plays the end effect. With three circles, the end effect plays after six finds.
 */
using UnityEngine;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Events;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using System.Collections.Generic;
using EduUtils.Sound;

public class FindTheDifferences2 : CustomMainGameScript
{

    [SerializeField]
    public AudioClip _goodFXClip;
    private SoundClip _goodFXSoundclip;
    [SerializeField]
    public AudioClip _endGameFXClip;
    private SoundClip _endGameFXSoundclip;
    [SerializeField]
    public AudioClip _badFXClip;
    private SoundClip _badFXSoundclip;
    [SerializeField]
    public ParticleSystemCleaner goodEffect;
    [SerializeField]
    public ParticleSystemCleaner badEffect;
    [SerializeField]
    public ParticleSystemCleaner endGameEffect;
    [SerializeField]
    public GameObject[] circles;
    [SerializeField]
    public GameObject[] circleHighlights;

    [SerializeField]
    public ObjectSequence set;
    [SerializeField]
    public MultiDimensionalGameObjectArray[] leftSideImages;
    [SerializeField]
    public MultiDimensionalGameObjectArray[] rightSideImages;

    [SerializeField]
    public ObjectSequence[] cadre;

    /// <summary>
    /// Holds both the left and right copy of every chosen pair, so a hit on either side counts.
    /// </summary>
    private List<GameObject> differentImages = new List<GameObject>();

    public float moveTime = 1f;

    private bool canClick;

    private Randomizer rndSetImage;
    private Randomizer rndCadru;

    private int setIndex;
    /// <summary>
    /// Starts at -1 so the first round may pick any set.
    /// </summary>
    private int lastSetIndex = -1;

    private Vector3 setOriginalPosition;
    private Vector3[] circlesOriginalPositions;

    /// <summary>
    /// Wrong images already tried; they are ignored until this list is replaced after a find or in
    /// DoAsk.
    /// </summary>
    private List<GameObject> alreadyClicked;

    private int differencesFound;

    /// <summary>
    /// Number of finished rounds; the game ends when it reaches 2.
    /// </summary>
    private int level;
    private SoundManager _sManager;

    void Start()
    {
        SoundManager.reset();

        _sManager = SoundManager.getInstance();

        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        // Frame variants are drawn from the first frame's children, and the index is applied to
        // every frame sequence in DoAsk, so each of those sequences needs at least as many
        // children.
        rndCadru = new Randomizer(cadre[0].children, true);

        circlesOriginalPositions = new Vector3[circles.Length];
        for(int i = 0; i < circles.Length; i++)
        {
            circlesOriginalPositions[i] = circles[i].transform.position;
            // Parks each circle at y = 7 after caching its position, so DoAsk can tween it back
            // down.
            circles[i].transform.position = new Vector3(circles[i].transform.position.x, 7, circles[i].transform.position.z);
        }

        setOriginalPosition = set.transform.position;
        // Parks the set at y = -10 until DoAsk tweens it back up.
        set.transform.position = new Vector3(set.transform.position.x, -10, set.transform.position.z);

        DoAsk();
    }

    private void DoAsk()
    {        
        int rndCadruIndex = rndCadru.getRandom();
        foreach(ObjectSequence seq in cadre)
        {
            seq.setCurrentChildIndex(rndCadruIndex);
        }

        alreadyClicked = new List<GameObject>();

        // Rerolls until the set differs from the last round's, so a second round needs at least
        // two children in set.
        do
        {
            setIndex = Random.Range(0, set.children.Length);
        }
        while(setIndex == lastSetIndex);
        lastSetIndex = setIndex;

        set.setCurrentChildIndex(setIndex);
        rndSetImage = new Randomizer(leftSideImages[setIndex].elements, false);

        for(int j = 0; j < leftSideImages[setIndex].elements.Length; j++)
        {
            // Handlers are attached to every image of the chosen set, and the pair of each find is
            // unsubscribed later.
            leftSideImages[setIndex][j].GetOrAddComponent<MouseEventSystem>().MouseEvent += LeftImageClicked;
            rightSideImages[setIndex][j].GetOrAddComponent<MouseEventSystem>().MouseEvent += RightImageClicked;
        }

        int currDifIndex;

        // Picks one pair per circle, so the circle count equals the number of differences per
        // round.
        for(int i = 0; i < circles.Length; i++)
        {
            currDifIndex = rndSetImage.getRandom();
            differentImages.Add(leftSideImages[setIndex][currDifIndex]);
            differentImages.Add(rightSideImages[setIndex][currDifIndex]);

            // Chooses the side to alter at random, roughly half the time each.
            if(Random.Range(0f, 1f) > 0.5f)
            {
                // Images whose name contains "color" switch their sequence to child 1 and stay
                // visible; any other image is hidden instead.
                if(leftSideImages[setIndex][currDifIndex].name.Contains("color"))
                {
                    leftSideImages[setIndex][currDifIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(1);
                }
                else
                {
                    leftSideImages[setIndex][currDifIndex].SetActive(false);
                }
            }
            else
            {
                if(rightSideImages[setIndex][currDifIndex].name.Contains("color"))
                {
                    rightSideImages[setIndex][currDifIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(1);
                }
                else
                {

                    rightSideImages[setIndex][currDifIndex].SetActive(false);
                }
            }
        }

        for(int i = 0; i < circles.Length; i++)
        {
            // Turns off highlights lit in the previous round.
            if(circleHighlights[i].activeSelf) circleHighlights[i].SetActive(false);
            circles[i].transform.DOMoveY(circlesOriginalPositions[i].y, moveTime).SetEase(Ease.InOutQuad);
        }

        // Input opens only when the set has finished moving in, so hovers during the tween are
        // ignored.
        set.transform.DOMoveY(setOriginalPosition.y, moveTime).SetEase(Ease.InOutQuad).OnComplete(delegate
        {
            canClick = true;
        });
    }

    private void LeftImageClicked(GameObject target, MouseEventType type)
    {
        // Acts only on MOUSE_IN events, so hovering an image is enough to try it.
        if(type == MouseEventType.MOUSE_IN && canClick && !alreadyClicked.Contains(target))
        {
            // The same index in rightSideImages is this image's partner.
            int targetIndex = System.Array.IndexOf(leftSideImages[setIndex].elements, target);

            if(differentImages.Contains(target))
            {
                // Blocks further tries until GoodEffectDone runs after the particle effect.
                canClick = false;
                // Removes both handlers of the pair so it cannot be counted twice.
                target.GetComponent<MouseEventSystem>().MouseEvent -= LeftImageClicked;                
                rightSideImages[setIndex][targetIndex].GetComponent<MouseEventSystem>().MouseEvent -= RightImageClicked;
                Debug.Log("Good click!");

                if(target.name.Contains("color"))
                {
                    target.GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                    rightSideImages[setIndex][targetIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                }
                else
                {
                    rightSideImages[setIndex][targetIndex].SetActive(true);
                }
                // differencesFound rises only in GoodEffectDone, so the first find lights
                // highlight 0, the second lights 1, and so on.
                circleHighlights[differencesFound].SetActive(true);

                _goodFXSoundclip.Play();

                // Grows the image to scale 2 over 0.5 s, then shrinks it back to 1 over another
                // 0.5 s.
                target.transform.DOScale(2f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(delegate
                {
                    target.transform.DOScale(1f, 0.5f).SetEase(Ease.InOutQuad);
                });
                rightSideImages[setIndex][targetIndex].transform.DOScale(2f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(delegate
                {
                    rightSideImages[setIndex][targetIndex].transform.DOScale(1f, 0.5f).SetEase(Ease.InOutQuad);
                });

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                // Only this second effect reports completion, so GoodEffectDone runs once per
                // found pair.
                Instantiate(goodEffect, rightSideImages[setIndex][targetIndex].transform.position, 
                    Quaternion.identity).ParticleSystemDone += GoodEffectDone;
            }
            else
            {
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                Instantiate(badEffect, target.transform.position, Quaternion.identity);
                // Shakes for 0.3 s with strength 1, vibrato 10 and randomness 90, without snapping
                // and fading out.
                target.transform.DOShakePosition(0.3f, 1f, 10, 90, false, true);
                // Makes later hovers on this wrong image do nothing until the list is replaced.
                alreadyClicked.Add(target);

            }
        }
    }

    

    /// <summary>
    /// Mirrors LeftImageClicked with the sides swapped; targetIndex locates the partner in
    /// leftSideImages.
    /// </summary>
    private void RightImageClicked(GameObject target, MouseEventType type)
    {
        if(type == MouseEventType.MOUSE_IN && canClick && !alreadyClicked.Contains(target))
        {
            int targetIndex = System.Array.IndexOf(rightSideImages[setIndex].elements, target);

            if(differentImages.Contains(target))
            {
                canClick = false;
                target.GetComponent<MouseEventSystem>().MouseEvent -= RightImageClicked;                
                leftSideImages[setIndex][targetIndex].GetComponent<MouseEventSystem>().MouseEvent -= LeftImageClicked;
                Debug.Log("Good click!");

                if(target.name.Contains("color"))
                {
                    target.GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                    leftSideImages[setIndex][targetIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                }
                else
                {
                    leftSideImages[setIndex][targetIndex].SetActive(true);
                }
                circleHighlights[differencesFound].SetActive(true);

                _goodFXSoundclip.Play();

                target.transform.DOScale(2f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(delegate
                {
                    target.transform.DOScale(1f, 0.5f).SetEase(Ease.InOutQuad);
                });
                leftSideImages[setIndex][targetIndex].transform.DOScale(2f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(delegate
                {
                    leftSideImages[setIndex][targetIndex].transform.DOScale(1f, 0.5f).SetEase(Ease.InOutQuad);
                });

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                Instantiate(goodEffect, leftSideImages[setIndex][targetIndex].transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;

            }
            else
            {
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                Instantiate(badEffect, target.transform.position, Quaternion.identity);
                target.transform.DOShakePosition(0.3f, 1f, 10, 90, false, true);
                alreadyClicked.Add(target);

            }
        }
    }

    /// <summary>
    /// Counts one find per completed effect and decides whether to reopen input, start the next
    /// round or end the game.
    /// </summary>
    private void GoodEffectDone(ParticleSystemEvent target)
    {
        differencesFound++;

        // With three circles, the third find ends the round.
        if(differencesFound >= circles.Length)
        {
            level++;
            if(level >= 2)
            {
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            }
            else
            {
                // Resets the count before DoAsk so the new round's highlights index from 0 again.
                differencesFound = 0;
                DoAsk();
            }
        }
        else
        {
            // Gives previously wrong images another chance and reopens input for the next find.
            alreadyClicked = new List<GameObject>();
            canClick = true;
        }
    }

    /// <summary>
    /// Runs once the end-game particle effect reports completion, logging the win and calling Die
    /// from the base class.
    /// </summary>
    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
