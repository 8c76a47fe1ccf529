/*
 * Runs a game where a worker is shown and the player picks the matching object from several slots.
 * Start registers the sounds, parks the objects at x 12 and the worker at x -13.5, and builds the
 * randomizers. DoAsk picks a worker, fills one slot with that worker's objects and the others with
 * decoy sets, then slides everything in and enables clicks when the worker arrives. A correct
 * click hides the other slots. When its effect ends, GoodEffectDone slides everything out and
 * calls DoAsk again, or, once rndWorker reports no numbers left, plays the end effect and calls
 * Die.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Events;
using System;

using EduUtils.Sound;

#pragma warning disable 0649

public class MatchObjectWithWorker : CustomMainGameScript
{
    public float moveTime = 1.0f;
    public AudioClip _goodFXClip, _endGameFXClip, _badFXClip;
    public ParticleSystemCleaner goodEffect, endGameEffect;
    public ObjectSequence worker;
    /// <summary>
    /// Each slot is a sequence whose child at a worker's index holds that worker's objects as a
    /// nested sequence.
    /// </summary>
    public ObjectSequence[] workerObjects;

    private bool canClick;
    private Randomizer rndWorker, rndBadWorker, rndObject;
    /// <summary>
    /// Only x is saved, because all slides move along x.
    /// </summary>
    private float[] workerObjectsOriginalPosX;
    private float workerOriginalPosX;
    private int workerIndex;
    private int goodIndex;

    private SoundManager _sManager;
    private SoundClip _goodFXSoundclip, _endGameFXSoundclip, _badFXSoundclip;

    void Start()
    {
        // SOUND INIT
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        // GOOD FX
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");

        // ENDGAME FX
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");

        // BAD FX
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");



        workerObjectsOriginalPosX = new float[workerObjects.Length];

        for (int i = 0; i < workerObjects.Length; i++)
        {
            workerObjectsOriginalPosX[i] = workerObjects[i].transform.position.x;
            // The two-argument Vector3 sets z to 0, and the same happens for the worker below.
            workerObjects[i].transform.position = new Vector3(12.0f, workerObjects[i].transform.position.y);
            workerObjects[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += WorkerObjectClicked;
        }

        workerOriginalPosX = worker.transform.position.x;
        worker.transform.position = new Vector3(-13.5f, worker.transform.position.y);

        // rndWorker decides how many rounds there are: the game ends when its rule has no numbers
        // left.
        rndWorker = new Randomizer(worker.children, false);
        rndBadWorker = new Randomizer(worker.children, true);

        DoAsk();
    }

    private void DoAsk()
    {
        // The worker index is also the child index used in every slot, so worker children and slot
        // children must be in the same order.
        workerIndex = rndWorker.getRandom(false);
        worker.setCurrentChildIndex(workerIndex);

        goodIndex = UnityEngine.Random.Range(0, workerObjects.Length);
        int rndBadWorkerObjectIndex;

        ObjectSequence wo;

        // Holds the worker indexes already used this round, starting with the correct one, so
        // decoy slots show other workers' objects and never repeat each other. Example: with
        // workerIndex 2, three slots and goodIndex 1, slot 1 gets child 2 and slots 0 and 2 get
        // two different indexes other than 2.
        List<int> indexes = new List<int>();
        indexes.Add(workerIndex);

        for (int i = 0; i < workerObjects.Length; i++)
        {
            if (!workerObjects[i].gameObject.activeSelf)
                workerObjects[i].gameObject.SetActive(true);

            if (i == goodIndex)
            {
                workerObjects[i].setCurrentChildIndex(workerIndex);
                wo = workerObjects[i].CurrentChild.GetComponent<ObjectSequence>();
                // A fresh randomizer over this set's children picks which of the worker's objects
                // is shown.
                rndObject = new Randomizer(wo.children, false);
                wo.setCurrentChildIndex(rndObject.getRandom(false));
            }
            else
            {

                // Needs at least as many worker children as slots, otherwise no unused index is
                // left.
                do
                {
                    rndBadWorkerObjectIndex = rndBadWorker.getRandom(false);
                }
                while (indexes.Contains(rndBadWorkerObjectIndex));

                indexes.Add(rndBadWorkerObjectIndex);

                workerObjects[i].setCurrentChildIndex(rndBadWorkerObjectIndex);
                wo = workerObjects[i].CurrentChild.GetComponent<ObjectSequence>();
                rndObject = new Randomizer(wo.children, false);
                wo.setCurrentChildIndex(rndObject.getRandom(false));
            }

        }

        for (int i = 0; i < workerObjects.Length; i++)
        {
            workerObjects[i].transform.DOMoveX(workerObjectsOriginalPosX[i], moveTime).SetEase(Ease.Linear);
        }

        // Clicks are enabled only when the worker has finished sliding in.
        worker.transform.DOMoveX(workerOriginalPosX, moveTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            canClick = true;
        });
    }

    private void WorkerObjectClicked(ObjectSequence target, MouseEventType type)
    {
        switch (type)
        {
            case MouseEventType.CLICK:

                if (canClick)
                {
                    // Cleared at once so a second click does not count while tweens or effects
                    // run.
                    canClick = false;

                    int index = Array.IndexOf(workerObjects, target);

                    if (index == goodIndex)
                    {
                        Debug.Log("Good click!");

                        _goodFXSoundclip.Play();

                        // Only the correct slot stays visible; DoAsk reactivates the others.
                        for (int i = 0; i < workerObjects.Length; i++)
                            if (i != index)
                                workerObjects[i].gameObject.SetActive(false);

                        Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
                    }
                    else
                    {
                        Debug.Log("Bad click!");

                        _badFXSoundclip.Play();

                        // A wrong slot slides off to the parked x in half the move time, then
                        // clicks resume; it stays active off screen until DoAsk brings it back.
                        target.transform.DOMoveX(12.0f, moveTime/2.0f).SetEase(Ease.Linear).OnComplete(() =>
                        {
                            canClick = true;
                        });
                    }
                }
                break;

            default:
                break;
        }
    }

    private void GoodEffectDone(ParticleSystemEvent target)
    {
        if(!rndWorker.randomRule.hasNumbersLeft())
        {
            _endGameFXSoundclip.Play();

            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            return;
        }
        
        for (int i = 0; i < workerObjects.Length; i++)
        {
            workerObjects[i].transform.DOMoveX(12.0f, moveTime).SetEase(Ease.Linear);
        }

        // DoAsk runs once the worker has left, so the next worker is set while it is off screen.
        worker.transform.DOMoveX(-13.5f, moveTime).SetEase(Ease.Linear).OnComplete(DoAsk);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");

        Die();
    }
}
