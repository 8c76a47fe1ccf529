/*
 * Runs one round of a spot-the-differences game. Start registers the voice and effect sounds,
 * parks the circles above and the picture set below their resting places, then DoAsk picks one
 * picture set, plants one difference per circle and slides everything back in before enabling
 * clicks. A click on a planted difference undoes it on both sides and blocks input until its
 * particle effect reports to GoodEffectDone, which counts the find and either reopens input or,
 * once every circle is lit, plays the end effect whose completion calls Die.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Interface.DataTransfer;
using EduUtils.Events;
using System;
using EduUtils.Sound;
using DG.Tweening;

public class FindTheDifferences : CustomMainGameScript {
    public float moveTime = 1.0F;
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;
    public GameObject[] circles;
    public GameObject[] circleHighlights;
    public ObjectSequence set;
    /// <summary>
    /// Indexed by set, then by image; image i on the left pairs with image i on the right, and the
    /// click handlers rely on this to find the counterpart.
    /// </summary>
    public MultiDimensionalGameObjectArray[] leftSideImages;
    public MultiDimensionalGameObjectArray[] rightSideImages;

    /// <summary>
    /// False while tweens or effects play; it becomes true when the set finishes sliding in and
    /// after each find that is not the last.
    /// </summary>
    private bool canClick;
    private Randomizer rndSetImage;
    private int setIndex;
    private Vector3 setOriginalPosition;
    private Vector3[] circlesOriginalPositions;
    /// <summary>
    /// Wrong images clicked since the last find; clicks on them are ignored until GoodEffectDone
    /// replaces the list.
    /// </summary>
    private List<GameObject> alreadyClicked;
    /// <summary>
    /// Counts finds whose effect has finished; it also picks the next highlight to light, so it
    /// only advances in GoodEffectDone.
    /// </summary>
    private int differencesFound;
    /// <summary>
    /// Holds both images of each planted pair, so a click on either side counts as a find.
    /// </summary>
    private List<GameObject> differentImages = new List<GameObject>();
    private SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start() {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        // Resting positions are stored so DoAsk can tween back to them after the circles are
        // lifted to y 7.
        circlesOriginalPositions = new Vector3[circles.Length];

        for (int i = 0; i < circles.Length; i++) {
            circlesOriginalPositions[i] = circles[i].transform.position;
            circles[i].transform.position = new Vector3(circles[i].transform.position.x, 7.0F, circles[i].transform.position.z);
        }

        setOriginalPosition = set.transform.position;
        set.transform.position = new Vector3(set.transform.position.x, -10, set.transform.position.z);

        DoAsk();
    }

    private void DoAsk() {
        alreadyClicked = new List<GameObject>();

        // The integer overload excludes the upper bound, giving 0 to children.Length - 1.
        setIndex = UnityEngine.Random.Range(0, set.children.Length);
        set.setCurrentChildIndex(setIndex);

        // Random indexes are drawn over the left images and used for both sides, which works
        // because the arrays are paired by position.
        rndSetImage = new Randomizer(leftSideImages[setIndex].elements);

        for (int i = 0; i < leftSideImages[setIndex].elements.Length; i++) {
            leftSideImages[setIndex][i].AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(LeftImageClicked);
            rightSideImages[setIndex][i].AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(RightImageClicked);
        }

        for (int i = 0; i < circles.Length; i++) {
            var index = rndSetImage.getRandom();
            differentImages.Add(leftSideImages[setIndex][index]);
            differentImages.Add(rightSideImages[setIndex][index]);

            // A roughly even chance picks which side is altered: images named with "color" switch
            // their ObjectSequence to child 1 (a find switches back to 0), others are hidden.
            if (UnityEngine.Random.Range(0.0F, 1.0F) > 0.5F) {
                if (leftSideImages[setIndex][index].name.Contains("color")) {
                    leftSideImages[setIndex][index].GetComponent<ObjectSequence>().setCurrentChildIndex(1);
                }
                else {
                    leftSideImages[setIndex][index].SetActive(false);
                }
            }
            else {
                if (rightSideImages[setIndex][index].name.Contains("color")) {
                    rightSideImages[setIndex][index].GetComponent<ObjectSequence>().setCurrentChildIndex(1);
                }
                else {
                    rightSideImages[setIndex][index].SetActive(false);
                }
            }
        }

        for (int i = 0; i < circles.Length; i++) {
            // Clears highlights so no circle starts lit.
            if (circleHighlights[i].activeSelf) circleHighlights[i].SetActive(false);

            circles[i].transform.DOMoveY(circlesOriginalPositions[i].y, moveTime).SetEase(Ease.InOutQuad);
        }

        // Input opens only when the set's slide-in completes, so clicks during the animation are
        // ignored.
        set.transform.DOMoveY(setOriginalPosition.y, moveTime).SetEase(Ease.InOutQuad).OnComplete(() => {
            canClick = true;
        });
    }

    private void LeftImageClicked(GameObject target, MouseEventType type) {
        if (type == MouseEventType.DOWN && canClick && !alreadyClicked.Contains(target)) {
            var targetIndex = Array.IndexOf<GameObject>(leftSideImages[setIndex].elements, target);

            if (differentImages.Contains(target)) {
                // Blocks every click until GoodEffectDone, which keeps differencesFound in step
                // with the highlight lit below.
                canClick = false;

                // Removing a newly built delegate works because delegates compare by target and
                // method; this stops the pair being found a second time.
                target.GetComponent<MouseEventSystem>().MouseEvent -= new GenericMouseEvent<GameObject>.MouseDelegate(LeftImageClicked);
                rightSideImages[setIndex][targetIndex].GetComponent<MouseEventSystem>().MouseEvent -= new GenericMouseEvent<GameObject>.MouseDelegate(RightImageClicked);

                Debug.Log("Good click!");

                // For "color" pairs both sequences return to child 0; otherwise the right image,
                // the one hidden in DoAsk, is shown again.
                if (target.name.Contains("color")) {
                    target.GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                    rightSideImages[setIndex][targetIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                }
                else {
                    rightSideImages[setIndex][targetIndex].SetActive(true);
                }

                // differencesFound has not yet counted this find, so the first find lights
                // highlight 0, the second highlight 1.
                circleHighlights[differencesFound].SetActive(true);
                _goodFXSoundclip.Play();

                // Pulses to double size over 0.5 s, then back to normal over 0.5 s.
                target.transform.DOScale(2.0F, 0.5F).SetEase(Ease.InOutQuad).OnComplete(() => {
                    target.transform.DOScale(1.0F, 0.5F).SetEase(Ease.InOutQuad);
                });

                rightSideImages[setIndex][targetIndex].transform.DOScale(2.0F, 0.5F).SetEase(Ease.InOutQuad).OnComplete(() => {
                    rightSideImages[setIndex][targetIndex].transform.DOScale(1.0F, 0.5F).SetEase(Ease.InOutQuad);
                });

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                // Only the second effect is subscribed, so GoodEffectDone runs once per find.
                Instantiate(goodEffect, rightSideImages[setIndex][targetIndex].transform.position, Quaternion.identity).ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(GoodEffectDone);
            }
            else {
                Debug.Log("Bad click!");

                _badFXSoundclip.Play();

                Instantiate(badEffect, target.transform.position, Quaternion.identity);

                target.transform.DOShakePosition(0.3F, 1, 10, 90, false, true);

                // Remembering the wrong image stops repeated clicks on it from replaying the bad
                // feedback.
                alreadyClicked.Add(target);
            }
        }
    }

    /// <summary>
    /// Mirrors LeftImageClicked with the sides swapped; for non-"color" pairs the left image is the
    /// one shown again.
    /// </summary>
    private void RightImageClicked(GameObject target, MouseEventType type) {
        if (type == MouseEventType.DOWN && canClick && !alreadyClicked.Contains(target)) {
            var targetIndex = Array.IndexOf<GameObject>(rightSideImages[setIndex].elements, target);

            if (differentImages.Contains(target)) {
                canClick = false;

                target.GetComponent<MouseEventSystem>().MouseEvent -= new GenericMouseEvent<GameObject>.MouseDelegate(RightImageClicked);
                leftSideImages[setIndex][targetIndex].GetComponent<MouseEventSystem>().MouseEvent -= new GenericMouseEvent<GameObject>.MouseDelegate(LeftImageClicked);

                Debug.Log("Good click!");

                if (target.name.Contains("color")) {
                    target.GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                    leftSideImages[setIndex][targetIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(0);
                }
                else {
                    leftSideImages[setIndex][targetIndex].SetActive(true);
                }

                circleHighlights[differencesFound].SetActive(true);
                _goodFXSoundclip.Play();

                target.transform.DOScale(2.0F, 0.5F).SetEase(Ease.InOutQuad).OnComplete(() => {
                    target.transform.DOScale(1.0F, 0.5F).SetEase(Ease.InOutQuad);
                });

                leftSideImages[setIndex][targetIndex].transform.DOScale(2.0F, 0.5F).SetEase(Ease.InOutQuad).OnComplete(() => {
                    leftSideImages[setIndex][targetIndex].transform.DOScale(1.0F, 0.5F).SetEase(Ease.InOutQuad);
                });

                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                Instantiate(goodEffect, leftSideImages[setIndex][targetIndex].transform.position, Quaternion.identity).ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(GoodEffectDone);
            }
            else {
                Debug.Log("Bad click!");

                _badFXSoundclip.Play();

                Instantiate(badEffect, target.transform.position, Quaternion.identity);

                target.transform.DOShakePosition(0.3F, 1, 10, 90, false, true);

                alreadyClicked.Add(target);
            }
        }
    }

    private void GoodEffectDone(ParticleSystemEvent target) {
        differencesFound += 1;

        // With 3 circles, finds one and two reopen input; the third makes the count 3, which meets
        // circles.Length and ends the round.
        if (differencesFound >= circles.Length) {
            _endGameFXSoundclip.Play();

            // The end effect spawns at the world origin, and its completion, not the sound,
            // triggers EndGameEffectDone.
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(EndGameEffectDone);
        }
        else {
            // Clearing the list lets images wrongly clicked before this find give bad feedback
            // again.
            alreadyClicked = new List<GameObject>();
            canClick = true;
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target) {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
