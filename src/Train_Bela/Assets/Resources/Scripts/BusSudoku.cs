/*
 * Runs a bus-matching puzzle in rounds. Nine grid cells form three rows of three. Each row shows
 * one randomly drawn bus picture with one cell's sprite hidden, and each row picture is also put
 * on a randomly chosen side bus. The player selects a side bus and a grid cell in either order,
 * and a matching picture on the hidden cell reveals and counts it. Start registers sounds and
 * hover handlers and calls DoAsk; CheckForEndGame then starts the next round or, after levelsToAsk
 * rounds, plays the finishing effect and calls Die when it completes.
 */
using UnityEngine;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Events;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using EduUtils.Sound;
using System.Collections.Generic;

public class BusSudoku : CustomMainGameScript
{
    [SerializeField]
    public AudioClip[] _clips;
    private List<SoundClip> _soundClips;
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
    public AudioClip _clickFXClip;
    private SoundClip _clickFXSoundclip;
    [SerializeField]
    public ParticleSystemCleaner goodEffect;
    [SerializeField]
    public ParticleSystemCleaner endGameEffect;

    [SerializeField]
    public ObjectSequence[] rightBusses;
    [SerializeField]
    public ObjectSequence[] sudokuBusses;
    [SerializeField]
    public ObjectSequence[] busSquares;

    public float moveTime = 1f;

    /// <summary>
    /// Cleared while a correct pair is scored and set again by DoAsk or CheckForEndGame; after the
    /// last round it stays false, so input stops.
    /// </summary>
    private bool canClick;

    private Randomizer rndBus;
    private Randomizer rndRightBus;

    /// <summary>
    /// Picture index drawn for each row: slot 0 for cells 0–2, slot 1 for cells 3–5, slot 2 for
    /// cells 6–8.
    /// </summary>
    private int[] usedBusIndexes = new int[3];

    /// <summary>
    /// Renderer of the selected grid cell's current child, or null; its parent transform is taken
    /// as the cell's ObjectSequence. The handlers keep at most one of the two selections set at a
    /// time.
    /// </summary>
    private SpriteRenderer sudokuBusSelected;
    /// <summary>
    /// Renderer of the selected side bus's current child, dimmed to half alpha while selected.
    /// </summary>
    private SpriteRenderer rightBusSelected;

    /// <summary>
    /// Targets that got a bad click under the current selection; both handlers ignore them until
    /// the list is replaced on a selection change or a scored match.
    /// </summary>
    private List<ObjectSequence> alreadyClicked;

    private Vector3[] rightBusOriginalPositions;

    /// <summary>
    /// Matches scored in the current round, compared against rightBusses.Length.
    /// </summary>
    private int bussesFound;

    private int level;

    public int levelsToAsk = 2;
    private SoundManager _sManager;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _soundClips = _sManager.addSounds(_clips, "VOICE");

        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, "SFX");

        // Picture indexes come from the first side bus's children but are applied to every side
        // bus and grid cell, so all of them must hold their pictures in the same child order.
        rndBus = new Randomizer(rightBusses[0].children, true);
        rndRightBus = new Randomizer(rightBusses, false);

        rightBusOriginalPositions = new Vector3[rightBusses.Length];
        for (int i = 0; i < rightBusses.Length; i++)
        {
            rightBusOriginalPositions[i] = rightBusses[i].transform.position;
            // Each side bus gets a SequenceMouseEvent whose MouseEvent feeds RightBusClicked; both
            // handlers act only on MOUSE_IN events.
            rightBusses[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += RightBusClicked;
        }

        for (int i = 0; i < sudokuBusses.Length; i++)
        {
            sudokuBusses[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += SudokuBusClicked;
        }

        DoAsk();
    }

    /// <summary>
    /// Lays out one round, row by row: draw a picture, draw one cell of the row to hide, draw a
    /// side bus to carry that picture. It then slides the side buses in and reopens input.
    /// </summary>
    private void DoAsk()
    {
        alreadyClicked = new List<ObjectSequence>();
        bussesFound = 0;

        usedBusIndexes[0] = rndBus.getRandom();
        // The int overload of Random.Range excludes its upper bound, so this picks cell 0, 1 or 2;
        // the later calls pick from 3–5 and 6–8.
        int hiddenBusIndex = Random.Range(0, 3);
        int busIndex = rndRightBus.getRandom();

        rightBusses[busIndex].setCurrentChildIndex(usedBusIndexes[0]);
        for (int i = 0; i <= 2; i++)
        {
            sudokuBusses[i].setCurrentChildIndex(usedBusIndexes[0]);
            if (i == hiddenBusIndex)
            {
                // Only the renderer is disabled, so the cell keeps its mouse handler and can still
                // be selected; the disabled flag is what marks it as the answer.
                sudokuBusses[i].CurrentChild.GetComponent<SpriteRenderer>().enabled = false;
            }
        }

        usedBusIndexes[1] = rndBus.getRandom();
        hiddenBusIndex = Random.Range(3, 6);
        busIndex = rndRightBus.getRandom();
        rightBusses[busIndex].setCurrentChildIndex(usedBusIndexes[1]);
        for (int i = 3; i <= 5; i++)
        {
            sudokuBusses[i].setCurrentChildIndex(usedBusIndexes[1]);
            if (i == hiddenBusIndex)
            {
                sudokuBusses[i].CurrentChild.GetComponent<SpriteRenderer>().enabled = false;
            }
        }

        usedBusIndexes[2] = rndBus.getRandom();
        hiddenBusIndex = Random.Range(6, 9);
        busIndex = rndRightBus.getRandom();
        rightBusses[busIndex].setCurrentChildIndex(usedBusIndexes[2]);
        for (int i = 6; i <= 8; i++)
        {
            sudokuBusses[i].setCurrentChildIndex(usedBusIndexes[2]);
            if (i == hiddenBusIndex)
            {
                sudokuBusses[i].CurrentChild.GetComponent<SpriteRenderer>().enabled = false;
            }
        }

        foreach(ObjectSequence seq in rightBusses)
        {
            // From(11.5f) starts each side bus at x 11.5 and moves it linearly to its target x
            // over moveTime.
            seq.transform.DOMoveX(7.075979f, moveTime).From(11.5f).SetEase(Ease.Linear);
        }

        // Resets the rule of rndRightBus after this round's three draws, before the next DoAsk
        // draws again.
        rndRightBus.randomRule.Reset();

        canClick = true;
    }

    /// <summary>
    /// With no grid cell selected, a hover selects, deselects or swaps the side-bus selection. With
    /// a cell selected, it tests the pair. Example: the side bus shows picture 4 and the selected
    /// cell is the hidden one in the picture-4 row, so the cell is revealed and scored.
    /// </summary>
    private void RightBusClicked(ObjectSequence target, MouseEventType type)
    {
        if(type == MouseEventType.MOUSE_IN && canClick && !alreadyClicked.Contains(target))
        {
            int indexBusID = System.Array.IndexOf(rightBusses, target);
            SpriteRenderer rend = target.CurrentChild.GetComponent<SpriteRenderer>();
            if(sudokuBusSelected == null)
            {
                if(rightBusSelected == null)
                {
                    _clickFXSoundclip.Play();
                    rightBusSelected = rend;
                    ChangeAlpha(rightBusSelected, 0.5f);
                }
                else
                {
                    if(rightBusSelected == rend)
                    {
                        // Clearing the bad-click list on every selection change lets previously
                        // rejected targets be tried again with the new selection.
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        ChangeAlpha(rightBusSelected, 1f);
                        rightBusSelected = null;
                    }
                    else
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        ChangeAlpha(rightBusSelected, 1f);
                        rightBusSelected = target.CurrentChild.GetComponent<SpriteRenderer>();
                        ChangeAlpha(rightBusSelected, 0.5f);
                    }
                }
            }
            else
            {
                ObjectSequence sudokuBusParent = sudokuBusSelected.transform.parent.gameObject.GetComponent<ObjectSequence>();
                if(target.CurrentChildIndex == sudokuBusParent.CurrentChildIndex)
                {
                    // A matching picture on a visible cell is still a bad click: only the hidden
                    // cell of the row counts.
                    if(!sudokuBusSelected.enabled)
                    {
                        canClick = false;
                        _goodFXSoundclip.Play();
                        Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                        sudokuBusSelected.enabled = true;
                        int busSquareIndex = System.Array.IndexOf(sudokuBusses, sudokuBusSelected.transform.parent.gameObject.GetComponent<ObjectSequence>());
                        // Child 0 of a bus square is its unselected look; child 1 marks the
                        // selected cell.
                        busSquares[busSquareIndex].setCurrentChildIndex(0);
                        sudokuBusSelected = null;
                        CheckForEndGame();
                    }
                    else
                    {
                        BadClick(target);
                    }
                }
                else
                {
                    BadClick(target);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors RightBusClicked with the roles swapped: grid cells are highlighted through
    /// busSquares rather than alpha, and a scored pair restores the side bus to full alpha.
    /// </summary>
    private void SudokuBusClicked(ObjectSequence target, MouseEventType type)
    {
        if(type == MouseEventType.MOUSE_IN && canClick && !alreadyClicked.Contains(target))
        {
            int busSquareIndex = System.Array.IndexOf(sudokuBusses, target);
            SpriteRenderer rend = target.CurrentChild.GetComponent<SpriteRenderer>();
            if(rightBusSelected == null)
            {
                if(sudokuBusSelected == null)
                {

                    _clickFXSoundclip.Play();
                    sudokuBusSelected = rend;
                    busSquares[busSquareIndex].setCurrentChildIndex(1);
                }
                else
                {
                    if(sudokuBusSelected == rend)
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        busSquares[busSquareIndex].setCurrentChildIndex(0);
                        sudokuBusSelected = null;
                    }
                    else
                    {
                        alreadyClicked = new List<ObjectSequence>();
                        _clickFXSoundclip.Play();
                        // The old highlight is found from the stored renderer's parent, because
                        // only the renderer of the earlier selection is kept.
                        int lastSquareIndex = System.Array.IndexOf(sudokuBusses, sudokuBusSelected.transform.parent.gameObject.GetComponent<ObjectSequence>());
                        busSquares[lastSquareIndex].setCurrentChildIndex(0);
                        sudokuBusSelected = target.CurrentChild.GetComponent<SpriteRenderer>();
                        busSquares[busSquareIndex].setCurrentChildIndex(1);
                    }
                }
            }
            else
            {

                ObjectSequence rightBusParent = rightBusSelected.transform.parent.gameObject.GetComponent<ObjectSequence>();
                SpriteRenderer sudokuBusRenderer = target.CurrentChild.GetComponent<SpriteRenderer>();
                if(target.CurrentChildIndex == rightBusParent.CurrentChildIndex)
                {
                    if (!sudokuBusRenderer.enabled)
                    {
                        canClick = false;
                        _goodFXSoundclip.Play();
                        Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                        ChangeAlpha(rightBusSelected, 1f);
                        sudokuBusRenderer.enabled = true;
                        rightBusSelected = null;
                        CheckForEndGame();
                    }
                    else
                    {
                        BadClick(target);
                    }
                }
                else
                {
                    BadClick(target);
                }
            }
        }
    }

    /// <summary>
    /// Counts a scored pair. Example with three side buses and levelsToAsk 2: the third match of
    /// round one calls DoAsk, and the third match of round two ends the game.
    /// </summary>
    private void CheckForEndGame()
    {
        bussesFound++;
        if(bussesFound >= rightBusses.Length)
        {
            level++;
            if(level >= levelsToAsk)
            {
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                // Returning here skips the reset below, so canClick stays false while the
                // finishing effect plays.
                return;
            }
            else
            {
                DoAsk();
            }
        }
        // Reached after a match within a round or after DoAsk has set up a new round; it reopens
        // input and forgets earlier bad clicks.
        alreadyClicked = new List<ObjectSequence>();
        canClick = true;
    }

    /// <summary>
    /// Color is a struct, so the value is copied, changed and assigned back; changing
    /// renderer.color.a directly would not compile.
    /// </summary>
    private void ChangeAlpha(SpriteRenderer renderer, float alpha)
    {
        Color col = renderer.color;
        col.a = alpha;
        renderer.color = col;
    }

    /// <summary>
    /// Keeps the current selection and blocks further hovers on this target until the selection
    /// changes.
    /// </summary>
    private void BadClick(ObjectSequence target)
    {
        Debug.Log("Bad click!");
        _badFXSoundclip.Play();
        alreadyClicked.Add(target);
    }

    /// <summary>
    /// Called once the finishing particle system reports it is done, so Die runs only after the
    /// effect has played.
    /// </summary>
    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
