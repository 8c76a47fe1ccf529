/*
 * Runs a matching game in rounds: each round shows one animal type on every animal and hole,
 * places them at shuffled stored positions, and the player pairs each animal with its hole by
 * clicking one and then the other, in either order. Start records the scene's original positions
 * and scales, hooks mouse handlers onto every animal and hole, and calls DoAsk to begin the first
 * round. HoleClicked and AnimalClicked share the selection fields and the alreadyClicked list. At
 * most one of animalSelected and holeSelected is set at a time, because each handler only selects
 * its own kind while the other is null. A correct pair tweens the animal into the hole, then
 * AnimalMoveDone either reopens input, starts the next round or, after roundsToAsk rounds, plays
 * the end effect and calls Die.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Common;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Events;
using DG.Tweening;
using UnityEngine.UI;

public class AnimalHomes : CustomMainGameScript
{
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _clickFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner  endGameEffect;
    /// <summary>
    /// Each entry switches between one child per animal type. The arrays below are indexed first by
    /// animal or hole index and then by that child index, so they must line up with animals and
    /// holes.
    /// </summary>
    public ObjectSequence[] animals;
    public MultiDimensionalGameObjectArray[] animalHighlights;
    public MultiDimensionalGameObjectArray[] animalSmileys;
    public MultiDimensionalAnimatorArray[] animalAnimators;
    public ObjectSequence[] holes;
    public MultiDimensionalGameObjectArray[] holeHighlights;
    /// <summary>
    /// Per hole and animal type, a marker whose world position is where a matched animal ends up
    /// inside the hole.
    /// </summary>
    public MultiDimensionalGameObjectArray[] holeGoInPosition;


    public Transform[] animalPositions;
    public Transform[] holePositions;

    /// <summary>
    /// Seconds for animals and holes to slide onto or off the screen; it also sets the delay before
    /// the next round starts.
    /// </summary>
    public float moveTime = 1f;
    /// <summary>
    /// Seconds for a matched animal to shrink, wobble and move into its hole.
    /// </summary>
    public float animalMoveTime = 2f;
    /// <summary>
    /// Range in seconds for the random pause between idle-animation passes.
    /// </summary>
    public float animalAnimatorTimeMin = 2f;
    public float animalAnimatorTimeMax = 5f;
    public int roundsToAsk = 3;
    /// <summary>
    /// Y that animals rise to from -12 at the start of each round; holeStartYPos is the Y that
    /// holes drop to from 6.
    /// </summary>
    public float animalStartYPos;
    public float holeStartYPos;

    /// <summary>
    /// Completed rounds; reaching roundsToAsk ends the game.
    /// </summary>
    private int roundsAsked;
    /// <summary>
    /// Animals matched this round; the round is done when this reaches animals.Length.
    /// </summary>
    private int animalsMatched;
    /// <summary>
    /// Cleared while a matched animal is moving so that no second match can start; the idle
    /// coroutine also checks it.
    /// </summary>
    private bool canClick;
    private Randomizer rndAnimal;
    private Randomizer rndAnimalPosition;
    private Randomizer rndHolePosition;
    private int animalTypeIndex;
    private ObjectSequence animalSelected;
    private ObjectSequence holeSelected;
    /// <summary>
    /// Targets that were part of a wrong pair. Clicks on them are ignored until the list is
    /// replaced, which happens on deselecting, on switching selection, after a match and at each
    /// round start.
    /// </summary>
    private List<ObjectSequence> alreadyClicked;
    private Vector3[] animalOriginalScale;
    private Vector3[] animalOriginalPositions;
    private Vector3[] holeOriginalPositions;
    /// <summary>
    /// The most recently scheduled idle coroutine, kept so AnimalMoveDone can stop it at the end of
    /// a round.
    /// </summary>
    private IEnumerator playAnimationsCoroutine;
    private SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    private SoundClip _clickFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");

        // The round's type is drawn from the first animal's children, and the same index is
        // applied to every animal and hole, so they must list their types in the same order.
        rndAnimal = new Randomizer(animals[0].children, true);
        rndAnimalPosition = new Randomizer(0, 2, true);
        rndHolePosition = new Randomizer(0, 2, true);
        // Stored once. RandomizePositions reuses these as the pool of spots and picks them by
        // index.
        holeOriginalPositions = new Vector3[holes.Length];
        for (int x = 0; x < holes.Length; x++)
        {
            holeOriginalPositions[x] = holes[x].transform.position;
            // The handler receives the ObjectSequence itself, so HoleClicked finds the hole's
            // index with Array.IndexOf.
            SequenceMouseEvent sme = holes[x].gameObject.AddComponent<SequenceMouseEvent>();
            sme.MouseEvent += HoleClicked;
        }
        animalOriginalScale = new Vector3[animals.Length];
        animalOriginalPositions = new Vector3[animals.Length];
        for (int x = 0; x < animals.Length; x++)
        {
            animalOriginalPositions[x] = animals[x].transform.position;
            // Kept so that a matched animal, shrunk to 0.3 during its move, gets its size back
            // next round.
            animalOriginalScale[x] = animals[x].transform.localScale;
            SequenceMouseEvent sme = animals[x].gameObject.AddComponent<SequenceMouseEvent>();
            sme.MouseEvent += AnimalClicked;
        }

        DoAsk();
    }

    private void DoAsk()
    {
        // Every round starts with no wrong picks and no matches.
        alreadyClicked = new List<ObjectSequence>();
        animalsMatched = 0;
        for (int x = 0; x < animals.Length; x++)
        {
            // Matched animals were parented to their holes in the last round. Detaching them lets
            // them be placed in world space and clicked again, since AnimalClicked ignores
            // parented animals.
            animals[x].transform.parent = null;
            animals[x].transform.position = new Vector3(animals[x].transform.position.x, -12f, animals[x].transform.position.z);
        }
        RandomizePositions();
        animalTypeIndex = rndAnimal.getRandom(false);
        // RandomizePositions copies full stored positions, including Y, so each animal is dropped
        // back to Y -12 here before it rises to animalStartYPos.
        for (int x = 0; x < animals.Length; x++)
        {
            animals[x].transform.position = new Vector3(animals[x].transform.position.x, -12f, animals[x].transform.position.z);
            if (animals[x].transform.localScale != animalOriginalScale[x])
            {
                animals[x].transform.localScale = animalOriginalScale[x];
            }
            // Every animal shows the same type this round, and the holes below get the same index.
            animals[x].setCurrentChildIndex(animalTypeIndex);
            animals[x].transform.DOMoveY(animalStartYPos, moveTime).SetEase(Ease.Linear);
        }
        for (int x = 0; x < holes.Length; x++)
        {
            // Holes start above the screen at Y 6 and fall to holeStartYPos, while animals rise
            // from below.
            holes[x].transform.position = new Vector3(holes[x].transform.position.x, 6f, holes[x].transform.position.z);
            holes[x].setCurrentChildIndex(animalTypeIndex);
            holes[x].transform.DOMoveY(holeStartYPos, moveTime).SetEase(Ease.Linear);
        }

        // The first idle pass comes 2 seconds after the round starts; later passes schedule
        // themselves.
        playAnimationsCoroutine = PlayAnimationsCoroutine(2f);
        StartCoroutine(playAnimationsCoroutine);

        canClick = true;
    }

    /// <summary>
    /// Plays the idle animation on animals in turn. Only animals at or below Y -4 that are not
    /// highlighted play it. After each animal at or below -4, highlighted or not, it waits a random
    /// 0.4 to 3 seconds. When canClick is false the pass is skipped, but the next one is still
    /// scheduled.
    /// </summary>
    private IEnumerator PlayAnimationsCoroutine(float spawnTime)
    {
        yield return new WaitForSeconds(spawnTime);
        if (canClick)
        {
            for (int x = 0; x < animals.Length; x++)
            {
                // True when Y is at or below -4. An animal above -4 is skipped with no pause.
                if (!(animals[x].transform.position.y > -4f))
                {
                    if (!animalHighlights[x][animals[x].CurrentChildIndex].activeSelf)
                    {
                        animalAnimators[x][animals[x].CurrentChildIndex].Play("idle");
                    }
                    yield return new WaitForSeconds(Random.Range(0.4f, 3f));
                }
            }
        }
        // Starts a fresh copy instead of looping and stores it in playAnimationsCoroutine, so
        // StopCoroutine in AnimalMoveDone halts the current link of the chain.
        playAnimationsCoroutine = PlayAnimationsCoroutine(Random.Range(animalAnimatorTimeMin, animalAnimatorTimeMax));
        StartCoroutine(playAnimationsCoroutine);
    }

    //Animals and holes positions are different!
    private void RandomizePositions()
    {
        // Draws one stored-position index per animal and per hole. These index
        // animalOriginalPositions and holeOriginalPositions, so every draw must be below
        // animals.Length or holes.Length respectively.
        int[] animPositions = new int[animals.Length];
        int[] holePositions = new int[holes.Length];
        do
        {
            for (int x = 0; x < animals.Length; x++)
            {
                animPositions[x] = rndAnimalPosition.getRandom(false);
            }
            for (int x = 0; x < holes.Length; x++)
            {
                holePositions[x] = rndHolePosition.getRandom(false);
            }
        }
        while (AnimalAndHolePositionAreTheSame(animPositions, holePositions));
        for (int x = 0; x < animals.Length; x++)
        {
            animals[x].transform.position = animalOriginalPositions[animPositions[x]];
        }
        for (int x = 0; x < holes.Length; x++)
        {
            holes[x].transform.position = holeOriginalPositions[holePositions[x]];
        }
    }

    /// <summary>
    /// Returns true only if every animal slot holds the same index as the hole slot at that
    /// position. It walks the animal array's length, so the hole array must be at least as long.
    /// </summary>
    private bool AnimalAndHolePositionAreTheSame(int[] animalPositionIndexes, int[] holePositionIndexes)
    {
        bool same = true;
        for (int x = 0; x < animalPositionIndexes.Length; x++)
        {
            if (animalPositionIndexes[x] != holePositionIndexes[x])
            {
                same = false;
                break;
            }
        }
        return same;
    }

    private void HoleClicked(ObjectSequence target, MouseEventType type)
    {
        // Acts on mouse-down only. Wrong picks stay inert until alreadyClicked is replaced.
        if (type == MouseEventType.MouseDown && canClick && !alreadyClicked.Contains(target))
        {
            int i = System.Array.IndexOf(holes, target);
            // With no animal chosen, a hole click only selects, deselects or moves the hole
            // selection.
            if (animalSelected == null)
            {
                if (holeSelected == null)
                {
                    _clickFXSoundclip.Play();
                    holeHighlights[i][target.CurrentChildIndex].SetActive(true);
                    holeSelected = target;
                }
                else
                {
                    //Selected the same as before
                    if(holeSelected == target)
                    {
                        // Clearing the wrong-pick list on deselect lets earlier mismatched targets
                        // be tried again.
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        holeHighlights[i][target.CurrentChildIndex].SetActive(false);
                        holeSelected = null;
                    }
                    else
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        //Selected another hole
                        int lastI = System.Array.IndexOf(holes, holeSelected);
                        _clickFXSoundclip.Play();
                        holeHighlights[lastI][holeSelected.CurrentChildIndex].SetActive(false);
                        holeSelected = target;
                        holeHighlights[i][target.CurrentChildIndex].SetActive(true);
                    }
                }
            }
            else
            {
                //Animal selected
                string hole = target.name.ToLower().Split('_')[1];
                // The match key is the lowercased text between the first and second underscore of
                // each name, so both names need an underscore. For example, Animal_Fox and
                // Hole_fox_2 both give fox.
                string animal = animalSelected.name.ToLower().Split('_')[1];
                if (animal == hole)
                {
                    // Blocks input until AnimalMoveDone runs after the move tween.
                    canClick = false;
                    _goodFXSoundclip.Play();
                    // The effect spawns 2 units above the animal.
                    Vector3 offset = new Vector3(animalSelected.transform.position.x, animalSelected.transform.position.y + 2f, animalSelected.transform.position.z);
                    Instantiate(goodEffect, offset, Quaternion.identity);
                    holeHighlights[i][target.CurrentChildIndex].SetActive(false);
                    holeSelected = null;

                    int j = System.Array.IndexOf(animals, animalSelected);
                    animalHighlights[j][animalSelected.CurrentChildIndex].SetActive(false);
                    animalSmileys[j][animalSelected.CurrentChildIndex].SetActive(true);
                    animalAnimators[j][animalSelected.CurrentChildIndex].Play("default");
                    animalSelected.transform.DOScale(0.3f, animalMoveTime).SetEase(Ease.OutBack);
                    animalSelected.transform.DOPunchRotation(Vector3.one * 5f, animalMoveTime, 5, 10);
                    // Parenting to the hole makes the animal ride along when the holes slide off
                    // at the round's end. It also marks the animal as matched for AnimalClicked.
                    animalSelected.transform.parent = target.transform;
                    // The go-in marker's world position is converted into the hole's local space
                    // because the tween moves localPosition now that the hole is the parent.
                    animalSelected.transform.DOLocalMove(target.transform.InverseTransformPoint(holeGoInPosition[i][target.CurrentChildIndex].transform.position), animalMoveTime).SetEase(Ease.InBack).OnComplete(AnimalMoveDone);
                    animalSelected = null;
                }
                else
                {
                    // The selected animal stays selected; only this hole goes on the ignore list.
                    BadClick(target);
                }
            }
        }
    }

    private void AnimalClicked(ObjectSequence target, MouseEventType type)
    {
        // The parent check rejects animals already placed in a hole this round.
        if (type == MouseEventType.MouseDown && canClick && !alreadyClicked.Contains(target) && target.transform.parent == null)
        {
            int i = System.Array.IndexOf(animals, target);
            if (holeSelected == null)
            {
                if (animalSelected == null)
                {
                    _clickFXSoundclip.Play();
                    animalAnimators[i][target.CurrentChildIndex].Play("default");
                    animalHighlights[i][target.CurrentChildIndex].SetActive(true);
                    animalSelected = target;
                }
                else
                {
                    //Selected the same as before
                    if (animalSelected == target)
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        animalHighlights[i][target.CurrentChildIndex].SetActive(false);
                        animalSelected = null;
                    }
                    else
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        //Selected another animal
                        int lastI = System.Array.IndexOf(animals, animalSelected);
                        _clickFXSoundclip.Play();
                        animalHighlights[lastI][animalSelected.CurrentChildIndex].SetActive(false);
                        animalSelected = target;
                        animalAnimators[i][target.CurrentChildIndex].Play("default");
                        animalHighlights[i][target.CurrentChildIndex].SetActive(true);
                    }
                }
            }
            else
            {
                //Hole selected
                string animal = target.name.ToLower().Split('_')[1];
                // Uses the same underscore-based key as HoleClicked, with the roles swapped.
                string hole = holeSelected.name.ToLower().Split('_')[1];
                if (animal == hole)
                {
                    canClick = false;
                    _goodFXSoundclip.Play();
                    Vector3 offset = new Vector3(target.transform.position.x, target.transform.position.y + 2f, target.transform.position.z);
                    Instantiate(goodEffect, offset, Quaternion.identity);
                    animalHighlights[i][target.CurrentChildIndex].SetActive(false);
                    animalSelected = null;

                    int j = System.Array.IndexOf(holes, holeSelected);
                    holeHighlights[j][holeSelected.CurrentChildIndex].SetActive(false);
                    animalSmileys[i][target.CurrentChildIndex].SetActive(true);
                    animalAnimators[i][target.CurrentChildIndex].Play("default");
                    target.transform.DOScale(0.3f, animalMoveTime).SetEase(Ease.OutBack);
                    target.transform.DOPunchRotation(Vector3.one * 5f, animalMoveTime, 5, 10);
                    target.transform.parent = holeSelected.transform;
                    target.transform.DOLocalMove(holeSelected.transform.InverseTransformPoint(holeGoInPosition[j][holeSelected.CurrentChildIndex].transform.position), animalMoveTime).SetEase(Ease.InBack).OnComplete(AnimalMoveDone);
                    holeSelected = null;
                }
                else
                {
                    // The hole stays selected; only this animal is ignored until the list is
                    // replaced.
                    BadClick(target);
                }
            }
        }
    }

    private void AnimalMoveDone()
    {
        // Runs once per match. Since canClick is false during each move, moves never overlap. For
        // example, with 3 animals and roundsToAsk 3, the game ends on the ninth call.
        animalsMatched++;
        if (animalsMatched >= animals.Length)
        {
            // Stops this round's idle loop; DoAsk starts a new one.
            StopCoroutine(playAnimationsCoroutine);
            roundsAsked++;
            if (roundsAsked >= roundsToAsk)
            {
                //END GAME!
                _endGameFXSoundclip.Play();
                // Die is called only when the end effect reports that it has finished.
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            }
            else
            {
                for (int x = 0; x < holes.Length; x++)
                {
                    // Holes rise off the screen, carrying their parented animals with them.
                    holes[x].transform.DOMoveY(6f, moveTime).SetEase(Ease.Linear);
                }
                // Invoke runs DoAsk by name after the hole tween has had time to finish.
                Invoke("DoAsk", moveTime + .1f);
            }
        }
        else
        {
            // Clears wrong picks and reopens input for the remaining animals.
            alreadyClicked = new List<ObjectSequence>();
            canClick = true;
        }
    }

    private void BadClick(ObjectSequence target)
    {
        Debug.Log("Bad click!");
        _badFXSoundclip.Play();
        // The wrong target is ignored by both click handlers until alreadyClicked is replaced.
        alreadyClicked.Add(target);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}

/// <summary>
/// A concrete, serializable Animator version of the generic MultiDimensionalArray, so
/// animalAnimators can be filled in as a public field. It is indexed as [animal][type].
/// </summary>
[System.Serializable]
public class MultiDimensionalAnimatorArray : MultiDimensionalArray<Animator>
{
    public MultiDimensionalAnimatorArray(int size) : base(size) { }
}
