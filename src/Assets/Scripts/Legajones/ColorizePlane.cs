/*
 * Runs a colour-matching round in which a reference set of plane parts is painted with colours
 * drawn from three randomly picked crayons, and the player rebuilds the picture by pairing a
 * crayon with a plane part in either order. Start registers the sounds, records where the crayons
 * start, attaches a MouseEventSystem to every crayon and plane part, and calls DoAsk once to pick
 * the colours and drop the crayons in. CreyonClicked and PlanePartClicked share the selection
 * fields, the canClick gate and the alreadyClicked list. The first click becomes the selection,
 * and the second click checks the pair against leftPlanePartColorIndexes. Each correct pair goes
 * through CheckForEndGame, which ends play through an effect callback once every plane part is
 * coloured.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorizePlane : CustomMainGameScript {

    /// <summary>
    /// Duration in seconds of each crayon's drop tween in DoAsk.
    /// </summary>
    public float moveTime = 1f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _clickFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;

    /// <summary>
    /// creyons, creyonRenderers and creyonColors are read as parallel arrays, so an index found in
    /// one is used directly in the others.
    /// </summary>
    public GameObject[] creyons;
    public SpriteRenderer[] creyonRenderers;

    /// <summary>
    /// planeParts, planePartRenderers and leftPlanePartRenderers are also used index for index, so
    /// all three must keep the same order.
    /// </summary>
    public GameObject[] planeParts;
    public SpriteRenderer[] planePartRenderers;
    public SpriteRenderer[] leftPlanePartRenderers;

    public Color[] creyonColors;

    /// <summary>
    /// Tint applied to the plane part at index 5 while it is selected; deselecting that part sets
    /// it back to white.
    /// </summary>
    public Color specialColor;

    /// <summary>
    /// Gates both click handlers; it is cleared while a correct pair is processed and stays cleared
    /// once the game ends.
    /// </summary>
    private bool canClick;

    private Randomizer rndCreyon;

    private SpriteRenderer creyonSelected;
    private SpriteRenderer planePartSelected;

    /// <summary>
    /// Objects that gave a wrong pairing for the current selection; clicks on them are ignored
    /// until the list is replaced.
    /// </summary>
    private List<GameObject> alreadyClicked;

    private Vector3[] creyonOriginalPositions;
    /// <summary>
    /// Crayon indexes used this round; the array's fixed length sets how many draws DoAsk makes.
    /// </summary>
    private int[] usedCreyonsIndexes;

    /// <summary>
    /// For each plane part, the crayon index whose colour it must receive; read by both click
    /// handlers.
    /// </summary>
    private int[] leftPlanePartColorIndexes;

    /// <summary>
    /// Counts correct pairings and is never reset, since DoAsk runs only once.
    /// </summary>
    private int numberOfColoredPlaneParts;

    // 1. Sound Manager declarations
    private SoundManager _sManager;

    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    private SoundClip _clickFXSoundclip;

    // Use this for initialization
    void Start()
    {
        // 2. Initializing the SoundManager
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        // 3. Register the sound clips
        _soundClips = _sManager.addSounds(_clips, SoundTagsNames.VOICE);
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, SoundTagsNames.SFX);
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, SoundTagsNames.SFX);
        _badFXSoundclip = _sManager.addSound(_badFXClip, SoundTagsNames.SFX);
        _clickFXSoundclip = _sManager.addSound(_clickFXClip, SoundTagsNames.SFX);



        rndCreyon = new Randomizer(creyons, true);

        creyonOriginalPositions = new Vector3[creyons.Length];
        for (int i = 0; i < creyons.Length; i++)
        {
            creyonOriginalPositions[i] = creyons[i].transform.position;
            // The starting position is saved before DoAsk lifts the crayon, so the tween has a y
            // value to return to.
            creyons[i].AddComponent<MouseEventSystem>().MouseEvent += CreyonClicked;
        }

        for (int i = 0; i < planeParts.Length; i++)
        {
            planeParts[i].AddComponent<MouseEventSystem>().MouseEvent += PlanePartClicked;
        }

        usedCreyonsIndexes = new int[3];
        leftPlanePartColorIndexes = new int[leftPlanePartRenderers.Length];

        DoAsk();

    }

    private void DoAsk()
    {
        alreadyClicked = new List<GameObject>();
        for (int i = 0; i < usedCreyonsIndexes.Length; i++)
        {
            // These values serve as crayon indexes and are later compared with
            // Array.IndexOf(creyons, ...) results.
            usedCreyonsIndexes[i] = rndCreyon.getRandom(false);
        }

        // tempRnd's results are positions in usedCreyonsIndexes. For example, drawing 2 when the
        // array is {4,0,7} gives the part crayon 7 and creyonColors[7].
        Randomizer tempRnd = new Randomizer(usedCreyonsIndexes, true);

        int tempRndIndex;

        for (int i = 0; i < leftPlanePartRenderers.Length; i++)
        {
            tempRndIndex = tempRnd.getRandom(false);
            leftPlanePartColorIndexes[i] = usedCreyonsIndexes[tempRndIndex];
            leftPlanePartRenderers[i].color = creyonColors[usedCreyonsIndexes[tempRndIndex]];

        }

        for (int i = 0; i < creyons.Length; i++)
        {
            // Each crayon is placed at y = 7 and tweened linearly back to its saved y, so it falls
            // into place over moveTime.
            creyons[i].transform.position = new Vector3(creyons[i].transform.position.x, 7f, creyons[i].transform.position.z);
            creyons[i].transform.DOMoveY(creyonOriginalPositions[i].y, moveTime).SetEase(Ease.Linear);
        }

        canClick = true;
    }
    private void CreyonClicked(GameObject target, MouseEventType type)
    {
        // Only a press counts, and only while input is enabled and this crayon has not been
        // rejected for the current selection.
        if (type == MouseEventType.ClickDown && canClick && !alreadyClicked.Contains(target))
        {
            int creyonIndex = Array.IndexOf(creyons, target);
            SpriteRenderer tempRenderer = target.GetComponent<SpriteRenderer>();
            // With no plane part selected, a click only selects, deselects or switches the crayon,
            // with half alpha marking the selection.
            if (planePartSelected == null)
            {
                if (creyonSelected == null)
                {
                    _clickFXSoundclip.Play();
                    creyonSelected = tempRenderer;
                    ChangeAlpha(creyonSelected, 0.5f);

                }
                else if (creyonSelected == tempRenderer)
                {
                    // Changing the selection clears earlier rejections.
                    alreadyClicked = new List<GameObject>();
                    _clickFXSoundclip.Play();
                    ChangeAlpha(creyonSelected, 1);
                    creyonSelected = null;
                }
                else
                {
                    alreadyClicked = new List<GameObject>();
                    _clickFXSoundclip.Play();
                    ChangeAlpha(creyonSelected, 1);
                    creyonSelected = target.GetComponent<SpriteRenderer>();
                    ChangeAlpha(creyonSelected, 0.5f);

                }

            }
            else
            {
                int selectedPlaneIndex = Array.IndexOf(planePartRenderers, planePartSelected);
                // This looks up the renderer it has just indexed, so it resolves to
                // selectedPlaneIndex unless that renderer also appears earlier in the array.
                int correctLeftIndex = Array.IndexOf(leftPlanePartRenderers, leftPlanePartRenderers[selectedPlaneIndex]);
                if (creyonIndex == leftPlanePartColorIndexes[correctLeftIndex])
                {
                    // Input stays off until CheckForEndGame decides whether play continues.
                    canClick = false;

                    _goodFXSoundclip.Play();

                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                    ChangeAlpha(planePartSelected, 1);
                    planePartSelected.color = creyonColors[creyonIndex];
                    planePartSelected = null;
                    // Unsubscribing stops the coloured part from being picked again, while crayons
                    // stay clickable for reuse.
                    planeParts[selectedPlaneIndex].GetComponent<MouseEventSystem>().MouseEvent -= PlanePartClicked;
                    CheckForEndGame();
                }

                else
                {
                    // The plane part stays selected and the rejected crayon is ignored until
                    // alreadyClicked is replaced.
                    BadClick(target);
                }
            }
        }
    }

    private void PlanePartClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.ClickDown && canClick && !alreadyClicked.Contains(target))
        {
            int planePartIndex = Array.IndexOf(planeParts, target);
            SpriteRenderer tempRenderer = target.GetComponent<SpriteRenderer>();

            if (creyonSelected == null)
            {
                if (planePartSelected == null)
                {
                    _clickFXSoundclip.Play();
                    // Part 5 gets specialColor when selected and white when deselected, and
                    // ChangeAlpha then halves the alpha of that colour.
                    if (planePartIndex == 5)
                    {
                        tempRenderer.color = specialColor;

                    }
                    planePartSelected = tempRenderer;
                    ChangeAlpha(planePartSelected, 0.5f);

                }
                else if (planePartSelected == tempRenderer)
                {
                    alreadyClicked = new List<GameObject>();
                    _clickFXSoundclip.Play();
                    ChangeAlpha(planePartSelected, 1);
                    if (planePartIndex == 5)
                    {
                        tempRenderer.color = Color.white;
                    }

                    planePartSelected = null;
                }
                else
                {
                    alreadyClicked = new List<GameObject>();
                    // The previous selection's index is needed to undo the index-5 tint before
                    // switching.
                    int otherSelectedIndex = Array.IndexOf(planePartRenderers, planePartSelected);
                    _clickFXSoundclip.Play();
                    ChangeAlpha(planePartSelected, 1);
                    Debug.Log("otherSelectedIndex: " + otherSelectedIndex);
                    if (otherSelectedIndex == 5)
                    {
                        planePartSelected.color = Color.white;
                    }
                    planePartSelected = target.GetComponent<SpriteRenderer>();
                    if (planePartIndex == 5)
                    {
                        tempRenderer.color = specialColor;

                    }
                    ChangeAlpha(planePartSelected, 0.5f);

                }

            }
            else
            {
                // As in CreyonClicked, this self-lookup resolves to planePartIndex unless the
                // renderer also appears earlier.
                int selectedPlaneIndex = Array.IndexOf(leftPlanePartRenderers, leftPlanePartRenderers[planePartIndex]);
                int selectedCreyonIndex = Array.IndexOf(creyonRenderers, creyonSelected);
                if (leftPlanePartColorIndexes[selectedPlaneIndex] == selectedCreyonIndex)
                {
                    canClick = false;

                    _goodFXSoundclip.Play();

                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);

                    ChangeAlpha(creyonSelected, 1);
                    creyonSelected = null;
                    // The target part was never selected, so its alpha is already full and
                    // assigning the crayon colour is enough.
                    tempRenderer.color = creyonColors[selectedCreyonIndex];
                    planeParts[planePartIndex].GetComponent<MouseEventSystem>().MouseEvent -= PlanePartClicked;
                    CheckForEndGame();
                }

                else
                {
                    BadClick(target);
                }
            }
        }
    }

    private void CheckForEndGame()
    {
        numberOfColoredPlaneParts++;
        // For example, with 6 plane parts the sixth correct pair ends the game, and canClick then
        // stays false.
        if (numberOfColoredPlaneParts >= planeParts.Length)
        {
            _endGameFXSoundclip.Play();

            // The effect is spawned at the world origin, and its completion event triggers
            // EndGameEffectDone.
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            // Both selections were just released, so earlier rejections no longer apply.
            alreadyClicked = new List<GameObject>();
            canClick = true;
        }
    }

    private void ChangeAlpha(SpriteRenderer renderer, float alpha)
    {
        // Color is a struct returned by value, so it is copied, changed and assigned back; setting
        // renderer.color.a directly would not compile.
        Color tempColor = renderer.color;
        tempColor.a = alpha;
        renderer.color = tempColor;
    }

    private void BadClick(GameObject target)
    {
        Debug.Log("Bad click!");

        _badFXSoundclip.Play();

        // target may be a crayon or a plane part, whichever was clicked second.
        alreadyClicked.Add(target);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        // Reached only after the end-game particle system reports completion.
        Die();

    }


}
