/*
 * Runs a matching round in which a white half vehicle and several coloured halves slide onto the
 * screen, and the player clicks the coloured half that completes the vehicle. Start registers the
 * sounds, records the halves' home positions, parks the halves off screen and calls DoAsk. DoAsk
 * sets up each round from `level`. A correct click sends ColoredHalfVehicleClicked through a chain
 * of tweens that ends in a particle effect, and that effect's completion calls FadingDone.
 * FadingDone either resets the halves and starts the next round or plays the end effect and calls
 * Die. The `canClick` flag is shared across these steps so clicks only count while nothing is
 * animating.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using EduUtils.Events;
using EduUtils.Extensions;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class AssambleVehicles2 : CustomMainGameScript
{
    // SFX //
    
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    
    // Vars //

    public float moveTime = 0.7f;

    // Objects //
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner endGameEffect;
    public ObjectSequence fullVehicle;
    public ObjectSequence whiteHalfVehicle;
    public ObjectSequence[] coloredHalfVehicles;
    public GameObject[] orangeBgs;
    public ObjectSequence bg;

    // For DOTWEEN //
    
    private bool canClick = false;

    // for vehicle randomization //
    
    private Randomizer rndSkyVehicle;
    private Randomizer rndWaterVehicle;
    private Randomizer rndRoadVehicle;

    // Other //

    private int level;
    private float whiteHalfVehicleOriginalPosX;
    /// <summary>
    /// Filled in Start before the halves are parked at x = 12, so DoAsk and FadingDone can slide or
    /// reset each half back to its scene-placed x and y.
    /// </summary>
    private Vector3[] coloredHalfVehicleOriginalPositions;
    private int vehicleIndex;
    /// <summary>
    /// Index into coloredHalfVehicles of the half that matches vehicleIndex; it is compared with
    /// the clicked half's array index.
    /// </summary>
    private int goodIndex;
    private SpriteRenderer fullVehicleRenderer;

    // SoundManager

    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;

    // Start is called before the first frame update
    void Start()
    {
        // Clears the sound manager before the three clips are registered, so each entry in the SFX
        // group comes from this scene.
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        
        
        coloredHalfVehicleOriginalPositions = new Vector3[coloredHalfVehicles.Length];
        for (int i = 0; i < coloredHalfVehicles.Length; i++)
        {
            coloredHalfVehicleOriginalPositions[i] = coloredHalfVehicles[i].transform.position;
            // Parks each half off screen to the right at x = 12; DoAsk later tweens it back to the
            // x recorded just above.
            coloredHalfVehicles[i].transform.position = new Vector3(12f,
                coloredHalfVehicles[i].transform.position.y);
            // Each half gets its own mouse-event component, and all of them report to one handler,
            // which tells them apart by their position in the array.
            coloredHalfVehicles[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += ColoredHalfVehicleClicked;
        }

        whiteHalfVehicleOriginalPosX = whiteHalfVehicle.transform.position.x;
        whiteHalfVehicle.transform.position = new Vector3(-12f,
            whiteHalfVehicle.transform.position.y);

        // Each terrain draws from its own range of vehicle indices, and those indices select
        // children of fullVehicle, whiteHalfVehicle and every coloured half alike.
        rndSkyVehicle = new Randomizer(0, 2);
        rndWaterVehicle = new Randomizer(3, 6);
        rndRoadVehicle = new Randomizer(7, 9);

        DoAsk();
    }
    
    private void DoAsk()
    {
        fullVehicle.gameObject.SetActive(false);
        
        foreach (var orangeBg in orangeBgs)
        {
            orangeBg.SetActive(true);
        }
        
        Randomizer r;
        // `level` picks both the background child and the randomizer, so in each round the
        // background and the vehicles come from the same terrain.
        switch (level)
        {
            case 0: // sky
                bg.setCurrentChildIndex(0);
                r = rndSkyVehicle;
                break;
            case 1: // water
                bg.setCurrentChildIndex(1);
                r = rndWaterVehicle;
                break;
            case 2: // road
                bg.setCurrentChildIndex(2);
                r = rndRoadVehicle;
                break;
            default: // til have other levels in the future
                bg.setCurrentChildIndex(0);
                r = rndSkyVehicle;
                break;
        }

        vehicleIndex = r.getRandom();
        fullVehicle.setCurrentChildIndex(vehicleIndex);

        fullVehicleRenderer = fullVehicle.CurrentChild.GetComponent<SpriteRenderer>();
        // Fades the full vehicle to transparent almost at once, so it is already invisible when
        // the correct-click chain fades it in.
        fullVehicleRenderer.DOFade(0f, 0.001f);
        
        whiteHalfVehicle.setCurrentChildIndex(vehicleIndex);
        
        // Random.Range with int arguments excludes the maximum, so goodIndex is 0, 1 or 2.
        goodIndex = Random.Range(0, 3);
        // Seeded with the correct vehicle, so no wrong half can show the answer, and each wrong
        // pick is added here so no two wrong halves repeat.
        var indexes = new List<int> { vehicleIndex };
        for (int i = 0; i < coloredHalfVehicles.Length; i++)
        {
            if (i == goodIndex)
            {
                coloredHalfVehicles[i].setCurrentChildIndex(vehicleIndex);
            }
            else
            {
                int wrongVehicleIndex;
                // Keeps drawing from the terrain's randomizer until it finds an index not already
                // in use; the loop can only finish if that range holds enough distinct values for
                // all the wrong halves.
                do
                {
                    wrongVehicleIndex = r.getRandom();
                } while (indexes.Contains(wrongVehicleIndex));

                indexes.Add(wrongVehicleIndex);
                coloredHalfVehicles[i].setCurrentChildIndex(wrongVehicleIndex);
            }
        }
        

        for (int i = 0; i < coloredHalfVehicles.Length; i++)
        {
            coloredHalfVehicles[i].transform.DOMoveX(coloredHalfVehicleOriginalPositions[i].x, moveTime).SetEase(Ease.Linear);
        }

        // Every half uses the same moveTime, so the white half's OnComplete fires as the others
        // arrive, and only then are clicks accepted.
        whiteHalfVehicle.transform.DOMoveX(whiteHalfVehicleOriginalPosX, moveTime)
            .SetEase(Ease.Linear)
            .OnComplete(() => { canClick = true; });
    }

    private void ColoredHalfVehicleClicked(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.OnClick)
        {
            if (canClick)
            {
                // Cleared before any tween starts, so further clicks are ignored while the good or
                // bad animation plays.
                canClick = false;
                // The event only passes the clicked ObjectSequence, so its array position is what
                // gets compared with goodIndex.
                var index = System.Array.IndexOf(coloredHalfVehicles, target);
                if (index == goodIndex)
                {
                    // GOOD!!!
                    Debug.Log("Good click!");
                    foreach (var orangeBg in orangeBgs)
                    {
                        orangeBg.SetActive(false);
                    }
                    
                    // Wrong halves slide back out to x = 12 while the white half and the chosen
                    // half meet at the origin, all in moveTime/3 (about 0.233 s when moveTime is
                    // 0.7).
                    for (int i = 0; i < coloredHalfVehicles.Length; i++)
                    {
                        if (i != index)
                            coloredHalfVehicles[i].transform.DOMoveX((12f), moveTime/3)
                                .SetEase(Ease.Linear);
                    }

                    whiteHalfVehicle.transform.DOMoveX(0f, moveTime/3)
                        .SetEase(Ease.Linear);
                    target.transform.DOMove(Vector3.zero, moveTime/3)
                        .SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            // Fade Halfs
                            SpriteRenderer whiteHalfRenderer = whiteHalfVehicle.CurrentChild.GetComponent<ObjectSequence>().CurrentChild.GetComponent<SpriteRenderer>();
                            // The current child of each half is itself an ObjectSequence, and the
                            // sprite that fades is that inner sequence's current child.
                            SpriteRenderer coloredHalfRenderer = target.CurrentChild.GetComponent<ObjectSequence>().CurrentChild.GetComponent<SpriteRenderer>();

                            whiteHalfRenderer.DOFade(0f, moveTime/3).SetEase(Ease.Linear);
                            coloredHalfRenderer.DOFade(0f, moveTime/3).SetEase(Ease.Linear);
                            
                            // full vehicle
                            fullVehicle.gameObject.SetActive(true);
                            // The full vehicle becomes active again and fades in over the same
                            // time the two halves fade out, so it appears to replace them.
                            fullVehicleRenderer.DOFade(1f, moveTime/3).SetEase(Ease.Linear).OnComplete(() =>
                            {
                                _goodFXSoundclip.Play();
                                // The next step waits for this spawned effect to report that it is
                                // done, not for a timer.
                                Instantiate(goodEffect, fullVehicle.transform.position, Quaternion.identity)
                                    .ParticleSystemDone += FadingDone;

                            });
                        });
                }
                else
                {
                    //BAD!
                    Debug.Log("Bad click!");
                    _badFXSoundclip.Play();
                    // Only the wrong half leaves, in moveTime/2, and clicking is re-enabled when
                    // it is gone; it stays off screen until FadingDone resets the positions.
                    target.transform.DOMoveX((12f), moveTime/2)
                        .SetEase(Ease.Linear)
                        .OnComplete(() => { canClick = true;});
                }
            }
        }
    }

    private void FadingDone(ParticleSystemEvent target)
    {
        // One correct answer per level, so the number of background children sets how many rounds
        // are played before the game ends.
        this.level++;
        if (this.level >= bg.children.Length)
        {
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity)
                .ParticleSystemDone += EndGameEffectDone;
        }
        else
        {
            // Puts the halves back at their off-screen start points: x = 12 on the right with the
            // recorded y, and the white half at x = -12.
            for (int i = 0; i < coloredHalfVehicles.Length; i++)
                coloredHalfVehicles[i].transform.position = new Vector3(12f,
                    coloredHalfVehicleOriginalPositions[i].y);

            whiteHalfVehicle.transform.position = new Vector3(-12f,
                whiteHalfVehicle.transform.position.y);
        
            // The full vehicle fades out before DoAsk deactivates it and starts the next round.
            fullVehicleRenderer.DOFade(0f, moveTime/2)
                .SetEase(Ease.Linear)
                .OnComplete(() => { DoAsk(); });
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
