/*
 * Runs a listen-and-find game: a voice clip names a vegetable and where it sits, and the player
 * clicks the matching one among boxes filled with look-alikes. CreateVegetableGame builds each
 * round from a level prefab, and OnVegetableClick judges clicks. EffectComplete counts rounds and
 * either ends the game or starts a fade whose midpoint builds the next round. _askedVegetableFound
 * locks clicks and the replay button from a correct answer until the fade has fully cleared. After
 * _maxAsks rounds the game moves from level 0 to level 1, and after _maxAsks more it calls Die.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Visual.FadeScreen;
using EduUtils.Sound;
using UnityEngine;

public class VegetablePlaceSelectGame : CustomMainGameScript
{
    /// <summary>
    /// One clip array per level, registered into _soundClips, which is indexed by level and then
    /// vegetableIndex.
    /// </summary>
    [SerializeField]
    private MultiDimensionalAudioClipArray[] _vegetablesClips;
    [SerializeField]
    private AudioClip _goodFXClip;
    [SerializeField]
    private AudioClip _badFXClip;
    [SerializeField]
    private ParticleSystemCleaner _goodEffect;
    [SerializeField]
    private ParticleSystemCleaner _badEffect;
    [SerializeField]
    private ParticleSystemCleaner _fullEffect;
    [SerializeField]
    private VegetableLevel[] _vegetableLevels;
    [SerializeField]
    private ObjectSequence _vegetablePrefab;
    [SerializeField]
    private GameObject _relistenButton;

    /// <summary>
    /// Rounds per level; the count in _asked restarts when level 1 begins.
    /// </summary>
    [Range(1,6)]
    [SerializeField]
    private int _maxAsks;

    [ReadOnly]
    [SerializeField]
    private int _asked;

    private VegetableLevel _vegetableLevel;
    private Randomizer _vegetableRandom;

    private bool _askedVegetableFound;

    //2 levels for now
    private int _levelIndex;

    private GameObject _selectedVegetablePlace;

    private FadeScreen _fadeScreen;

    private SoundManager _sManager;
    private SoundClip[][] _soundClips;
    private SoundClip _goodFXSoundClip;
    private SoundClip _badFXSoundClip;

    private List<GameObject> _spawnedVegetables;
    private List<SoundClip> _vegetableSounds;
    /// <summary>
    /// Type index of the previous round's asked vegetable. 9999 matches no type, so the first round
    /// accepts any draw.
    /// </summary>
    private uint lastGoodVegetableIndex = 9999;

    private string _askedVegetableString;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundClip = _sManager.addSound(_goodFXClip, "SFX");
        _badFXSoundClip = _sManager.addSound(_badFXClip, "SFX");
        _soundClips = new SoundClip[_vegetablesClips.Length][];
        for (int i = 0; i < _vegetablesClips.Length; ++i)
        {
            _soundClips[i] = _sManager.addSounds(_vegetablesClips[i].elements, "VOICE").ToArray();
        }

        _relistenButton.AddComponent<MouseEventSystem>().MouseEvent += DoRelisten;
        _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "c4foreground9");
        _fadeScreen.FadeEvent += OnFade;
        // Picks the asked vegetable type among the prefab's children across rounds.
        _vegetableRandom = new Randomizer(_vegetablePrefab.children, false);
        CreateVegetableGame(0);
    }

    private void DoRelisten(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            if (_askedVegetableFound == false)
            {
                // Replays the current prompt only when it is not already playing, and only until
                // the right vegetable has been found.
                if (_sManager.IsPlaying( _soundClips[_levelIndex][vegetableIndex] ) == false)
                {
                    _soundClips[_levelIndex][vegetableIndex].Play();
                }
            }
        }
    }

    private void OnFade(FadeScreen target, FadeState state)
    {
        // The old round is replaced at the fade's midpoint, and input reopens only once the fade
        // is fully gone.
        if (state == FadeState.MID_WAY)
        {
            CreateVegetableGame(_levelIndex);
        }
        else if (state == FadeState.INVISIBLE)
        {
            _askedVegetableFound = false;
        }
    }

    private int goodPlaceIndex;
    private int vegetableIndex;

    private void ClearGame()
    {
        // Removes the previous round's level instance and any listed vegetables, then starts a new
        // empty list.
        if (_vegetableLevel != null)
            Destroy(_vegetableLevel.gameObject);
        if (_spawnedVegetables != null)
        {
            foreach (GameObject o in _spawnedVegetables)
            {
                Destroy(o);
            }
        }

        _spawnedVegetables = new List<GameObject>();
    }

    private void CreateVegetableGame(int levelIndex)
    {
        ClearGame();
        _vegetableLevel = Instantiate(_vegetableLevels[levelIndex]);

        // Inside boxes come first, then outside boxes, and badOneIndex below refers to positions
        // in this combined array.
        Transform[] allBoxes = _vegetableLevel.InsideBoxTransforms.Concat(_vegetableLevel.OutsideBoxTransforms).ToArray();

        // One random box receives the asked vegetable.
        goodPlaceIndex = new Randomizer(allBoxes, false).getRandom(false);
        Debug.Log("goodPlaceIndex: " +goodPlaceIndex);
        _selectedVegetablePlace = allBoxes[goodPlaceIndex].gameObject;

        ObjectSequence goodVegetable = Instantiate(_vegetablePrefab,
            _selectedVegetablePlace.transform);

        // Refills the type rule once it runs out, then redraws until the type differs from the
        // previous round's.
        if(_vegetableRandom.randomRule.hasNumbersLeft() == false){
            _vegetableRandom.randomRule.Reset();
        }
        do
        {
            goodVegetable.setCurrentChildIndex(_vegetableRandom.getRandom(false));
        } while (goodVegetable.CurrentChildIndex == lastGoodVegetableIndex);

        lastGoodVegetableIndex = goodVegetable.CurrentChildIndex;
        
        goodVegetable.transform.localPosition = Vector3.zero;

        goodVegetable.gameObject.GetComponent<VegetableType>().isGoodPosition = true;

        // Filler types come from a second randomizer, given the last block of the asked-vegetable
        // rule.
        Randomizer badVegetableRandom = new Randomizer(_vegetablePrefab.children, false);
        badVegetableRandom.randomRule.addBlock(_vegetableRandom.randomRule.getLastBlock());

        // badOneIndex is the box that gets a second vegetable of the asked type as a decoy. Level
        // 0 uses box 0, or box 1 or 2; level 1 uses box 0 or 1, or box 2 or 3. If it is the asked
        // box itself, no decoy appears.
        int badOneIndex = 0;
        //here we do the extra when asking for the good vegetable position
        float goodPosX = goodVegetable.transform.position.x;

        // A world x other than exactly zero picks the first wording and the even clip, and x of
        // zero picks the other wording and the odd clip. Example: type 3 gives clip 6 or clip 7.
        if (goodPosX < 0.0f || goodPosX > 0.0f)
        {
            //the vegetable is on the left side or right side
            _askedVegetableString = goodVegetable.CurrentChild.name + " de langa cos";
            vegetableIndex = (int)goodVegetable.CurrentChildIndex * 2;
            if (_levelIndex == 0)
                badOneIndex =0;
            else
            {
                badOneIndex = UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 0:1;
            }
        }
        else
        {
            _askedVegetableString = goodVegetable.CurrentChild.name + " din cos";
            vegetableIndex = (int)goodVegetable.CurrentChildIndex * 2 + 1;
            if (_levelIndex == 0)
                badOneIndex = UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : 2;
            else
            {
                badOneIndex = UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 2 : 3;
            }
        }
        Debug.Log(_askedVegetableString);

        //spawning the rest of the vegetables
        for (int i = 0; i < allBoxes.Length; i++)
        {
            ObjectSequence instantiatedVegetable = null;
            // Every other box gets a fresh vegetable, and the asked box keeps the one already
            // placed.
            if (allBoxes[i] != _selectedVegetablePlace.transform)
            {
                instantiatedVegetable =
                Instantiate(_vegetablePrefab, allBoxes[i]);
                instantiatedVegetable.transform.localPosition = Vector3.zero;
                if (i == badOneIndex)
                {
                    instantiatedVegetable.setCurrentChildIndex(goodVegetable.CurrentChildIndex);
                }else
                    instantiatedVegetable.setCurrentChildIndex(badVegetableRandom.getRandom(false));
            }
            else
            {
                instantiatedVegetable = goodVegetable;
            }

            // Clicks arrive on the visible child, so OnVegetableClick reads VegetableType from its
            // parent.
            instantiatedVegetable.CurrentChild.AddComponent<MouseEventSystem>().MouseEvent += OnVegetableClick;
        }

        // The prompt plays as soon as the round is built.
        _soundClips[levelIndex][vegetableIndex].Play();
    }

    private void PlayAskedVegetableSound(string vegetableString)
    {
        // Stops every sound first, then plays the clip in _vegetableSounds with the matching name.
        _sManager.StopAll();

        _vegetableSounds.Find(v => v.Name == vegetableString).Play();
    }

    private void OnVegetableClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            if (_askedVegetableFound == false)
            {
                // Only the asked vegetable's root has isGoodPosition set, so a decoy of the same
                // type in another box counts as wrong.
                if (target.transform.parent.gameObject.GetComponent<VegetableType>().isGoodPosition)
                {
                    // Set at once so further clicks are ignored until the fade clears it.
                    _askedVegetableFound = true;

                    Debug.Log("Good!");
                    _goodFXSoundClip.Play();

                    Instantiate(_goodEffect, target.transform.position, transform.rotation);
                    // The next step waits for this full-screen effect to finish.
                    Instantiate(_fullEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EffectComplete;

                }
                else
                {
                    _badFXSoundClip.Play();

                    Instantiate(_badEffect, target.transform.position, Quaternion.identity);
                    // A wrong vegetable is removed entirely, so it cannot be clicked again.
                    Destroy(target.transform.parent.gameObject);
                    Debug.Log("Bad!");
                }
            }
        }
    }

    private void EffectComplete(ParticleSystemEvent target)
    {
        _asked++;
        // Example with _maxAsks 3: after the third correct round on level 0, _asked returns to 0
        // and level 1 starts. The third on level 1 ends the game without a fade.
        if (_levelIndex == 0 && _asked >= _maxAsks)
        {
            _asked = 0;
            _levelIndex = 1;
        }
        else if (_levelIndex != 0 && _asked >= _maxAsks)
        {
            Debug.Log("End game good!");
            Die();
            return;
        }

        // The fade's MID_WAY and INVISIBLE events reach OnFade, which builds the next round and
        // then reopens input.
        _fadeScreen.FadeInOut(0.7f , 0.5f);
    }
}

/// <summary>
/// Marker on each spawned vegetable root; isGoodPosition is set only on the asked one.
/// </summary>
public class VegetableType : MonoBehaviour
{
    public bool isGoodPosition;
}
