/*
 * Sets up an insect counting round in which each group handler gets a distinct insect kind, drawn
 * as air or ground. That kind is spawned as many times as the handler's entry from
 * GeneratePermutation, at random spawn points. The player toggles squares on the handlers, and
 * OnClick keeps a running count of checked squares. CheckForWin ends the game when that count
 * equals the total spawned and every handler's Checked value equals its own insect count. On a win
 * every handler stops accepting clicks and the end effect plays, and Die is called once the effect
 * finishes.
 */
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InsectCountGame : CustomMainGameScript
{
    public AudioClip clickSFX;
    public AudioClip _endGameFXClip;
    public ParticleSystemCleaner endGameEffect;

    [SerializeField] InsectGroupHandler[] groupHandlers = null;
    [SerializeField] Transform[] groundPoints = null;
    [SerializeField] Transform[] airPoints = null;
    [SerializeField] ObjectSequence insectPrefab = null;
    /// <summary>
    /// permutations[i] is the number of insects spawned for groupHandlers[i] and the Checked value
    /// that handler must reach to win; it holds three entries, one for each handler index 0 to 2.
    /// </summary>
    [SerializeField] int[] permutations;

    Randomizer rndAirInsect;
    Randomizer rndGroundInsect;
    Randomizer rndAirSpawnPoint;
    Randomizer rndGroundSpawnPoint;
    int totalInsects;
    int insectsClicked;
    bool canClick;
    SoundManager soundManager;
    SoundClip clickSFXclip;
    SoundClip _endGameFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        soundManager = SoundManager.getInstance();

        clickSFXclip = soundManager.addSound(clickSFX, "SFX");
        _endGameFXSoundclip = soundManager.addSound(_endGameFXClip, "SFX");

        rndAirInsect = new Randomizer(0, 4, true);
        rndGroundInsect = new Randomizer(0, 6, true);
        rndAirSpawnPoint = new Randomizer(airPoints, true);
        rndGroundSpawnPoint = new Randomizer(groundPoints, true);

        // GeneratePermutation also fills totalInsects, so it must run before any click reaches
        // CheckForWin.
        permutations = GeneratePermutation();
        InitializeInsectGroups();
    }

    void InitializeInsectGroups()
    {
        List<string> usedInsectNames = new List<string>();
        for (int i = 0; i < groupHandlers.Length; i++)
        {
            InsectGroupHandler handler = groupHandlers[i];
            int spawnPlace;
            int spawnType;

            // Place and type are redrawn until the handler's name is not already taken, so no two
            // groups show the same insect; spawnPlace 0 draws from the air types and 1 from the
            // ground types.
            do
            {
                spawnPlace = (Random.value >= 0.5f) ? 0 : 1;
                if (spawnPlace == 0)
                {
                    spawnType = rndAirInsect.getRandom();
                }
                else
                {
                    spawnType = rndGroundInsect.getRandom();
                }

                handler.Init(spawnPlace, spawnType);
            }
            while (usedInsectNames.Contains(handler.insectName));

            usedInsectNames.Add(handler.insectName);
            handler.OnSquareClick += OnClick;

            // Spawns permutations[i] insects at points drawn from the air or ground list that
            // matches the group's place.
            for (int j = 0; j < permutations[i]; j++)
            {
                int insectSpawnPoint;
                Vector3 spawnPos;

                if (spawnPlace == 0)
                {
                    insectSpawnPoint = rndAirSpawnPoint.getRandom();
                    spawnPos = airPoints[insectSpawnPoint].position;
                }
                else
                {
                    insectSpawnPoint = rndGroundSpawnPoint.getRandom();
                    spawnPos = groundPoints[insectSpawnPoint].position;
                }

                var insect = Instantiate(insectPrefab, spawnPos, Quaternion.identity);
                // The outer child index selects the air or ground variant, and the inner sequence
                // selects the insect type within it.
                insect.setCurrentChildIndex(spawnPlace);
                insect.CurrentChild.GetComponent<ObjectSequence>().setCurrentChildIndex(spawnType);
            }
        }

        insectsClicked = 0;
        canClick = true;
    }

    void OnClick(bool isChecked)
    {
        if (!canClick)
            return;

        clickSFXclip.Play();

        if (isChecked)
        {
            insectsClicked++;
        }
        else
        {
            insectsClicked--;

            // Unchecking more squares than were checked is clamped at zero, so the count never
            // goes negative.
            if (insectsClicked < 0)
            {
                insectsClicked = 0;
            }
        }

        CheckForWin();
    }

    void CheckForWin()
    {
        // Both tests are needed because the total can match while the checks are spread over the
        // wrong groups; for example, permutations [2,1,3] with Checked [1,2,3] sums to 6 but fails
        // per group.
        if (insectsClicked == totalInsects && AllTheRightSquaresClicked())
        {
            canClick = false;
            for (int i = 0; i < groupHandlers.Length; i++)
            {
                groupHandlers[i].StopCanClick();
            }

            Debug.Log("END GAME GOOD!");
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
        }
    }

    void EndGameEffectDone(ParticleSystemEvent target)
    {
        Die();
    }

    bool AllTheRightSquaresClicked()
    {
        bool allClickedCorrectly = true;

        for (int i = 0; i < groupHandlers.Length; i++)
        {
            if (groupHandlers[i].Checked != permutations[i])
            {
                allClickedCorrectly = false;
                break;
            }
        }

        return allClickedCorrectly;
    }

    /// <summary>
    /// maxIterations counts every call of GeneratePermutation, including redraws, and after 999
    /// calls the method returns null instead of a permutation.
    /// </summary>
    int maxIterations;

    int[] GeneratePermutation()
    {
        // totalInsects is reset on every call, so a rejected draw's sum does not carry into the
        // redraw.
        totalInsects = 0;

        // Maksimum deneme sayısı
        maxIterations++;
        if (maxIterations >= 999)
        {
            Debug.LogWarning("Maximum iterations reached. Exiting function nameOf GeneratePermutation");
            return null;
        }

        // Draws three counts and sums them into totalInsects; for example, [2,1,3] gives 6.
        int[] permutation = new int[3];
        Randomizer rndInsectCount = new Randomizer(1, 3);

        for (int i = 0; i < permutation.Length; i++)
        {
            int rand = rndInsectCount.getRandom(true);
            permutation[i] = rand;
            totalInsects += rand;
        }

        // Sadece [1 1 1] [2 2 2] [3 3 3] combinationlarından çıkması engellenecektir

        int[][] exceptions = new int[][]
        {
            new int [] {1 , 1, 1},
            new int [] {2 , 2, 2},
            new int [] {3 , 3, 3}
        };

        // A draw with all three counts equal, such as [2,2,2], is rejected by calling the method
        // again, which redraws all three counts.
        foreach (var exception in exceptions)
        {
            if (permutation.SequenceEqual(exception))
            {
                Debug.Log($"Exception detected: [{exception[0]},{exception[1]},{exception[2]}]");
                return GeneratePermutation();
            }
        }

        return permutation;
    }
}
