/*
 * Runs a two-level matching game. Flowers rise from below the screen, a butterfly with a randomly
 * chosen colour flies a looping path, and the player taps the flower whose position in the flowers
 * array equals the butterfly's colour index. Start parks the flowers and hooks their clicks,
 * StartGame raises the current level's flowers and schedules the butterfly, FlowerClicked judges
 * each tap, and ButterflyMoveDone counts matches, lowers the flowers and then starts the next
 * round or ends the game. canClick is set only after a butterfly exists, so taps cannot reach a
 * missing or already landed butterfly.
 */
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;

using DG.Tweening;

using UnityEngine;

using System.Collections.Generic;

public class ButterflyWithFlower : CustomMainGameScript
{
    public float moveTime = 1f;
    public float butterflyMoveToFlowerTime = 3f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    public ObjectSequence butterflyPrefab;
    public Transform butterflySpawnPoint;

    public GameObject[] flowers;

    private bool canClick;
    private Randomizer rndColor;
    private Vector3[] flowerOriginalPositions;
    /// <summary>
    /// Flowers tapped wrongly in the current round; taps on them are ignored until StartGame
    /// replaces the list.
    /// </summary>
    private List<GameObject> alreadyClicked;
    private int butterFlyColorIndex;

    private ObjectSequence spawnedButterfly;
    private int level;
    private int flowersToShow;
    private int flowersShown;

    /// <summary>
    /// Flower index range [startI, maxFlowers) of the current level; ButterflyMoveDone reads it
    /// again to lower the same flowers before StartGame changes it.
    /// </summary>
    private int maxFlowers;
    private int startI;

    private SoundManager _sManager;
    
    private System.Collections.Generic.List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    
    private void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        flowerOriginalPositions = new Vector3[flowers.Length];

        for (int i = 0; i < flowers.Length; i++)
        {
            flowerOriginalPositions[i] = flowers[i].transform.position;
            // Parks every flower at y = -9 so that StartGame can tween it up to its stored height.
            flowers[i].transform.position = new Vector3(flowers[i].transform.position.x, -9f, flowers[i].transform.position.z);
            flowers[i].AddComponent<MouseEventSystem>().MouseEvent += FlowerClicked;
        }

        // At level 0 the colour bounds 0 and 2 match the indices of the three flowers raised at
        // that level.
        rndColor = new Randomizer(0, 2, false);

        flowersShown = 0;

        StartGame();
    }

    private void StartGame()
    {
        // A landed butterfly is still parented to a flower from the last round, so it is removed
        // before a new one is spawned.
        if (spawnedButterfly != null)
        {
            Destroy(spawnedButterfly.gameObject);
            spawnedButterfly = null;
        }

        alreadyClicked = new List<GameObject>();
        // Level 0 uses flowers 0 to 2 and needs three matches; level 1 uses flowers 3 to the last
        // and needs four.
        flowersToShow = level == 0 ? 3 : 4;

        maxFlowers = level == 0 ? 3 : flowers.Length;
        startI = level == 0 ? 0 : 3;
        for (int i = startI; i < maxFlowers; i++)
        {
            if (!flowers[i].activeSelf)
            {
                flowers[i].SetActive(true);
            }

            flowers[i].transform.DOMoveY(flowerOriginalPositions[i].y, moveTime).SetEase(Ease.InOutQuad);
        }

        butterFlyColorIndex = rndColor.getRandom(false);

        // Waits until the rise has finished, plus a small margin, before the butterfly appears.
        Invoke(nameof(SpawnButerfly), moveTime + 0.01f);
    }

    private void SpawnButerfly()
    {
        spawnedButterfly = Instantiate(butterflyPrefab, butterflySpawnPoint.position, Quaternion.identity);
        spawnedButterfly.setCurrentChildIndex(butterFlyColorIndex);
        // When the path finishes without a correct tap, the butterfly is replaced by a fresh one
        // of the same colour, so it keeps circling until the player answers.
        spawnedButterfly.GetComponent<DOTweenPath>().GetTween().OnComplete(() => {
            Destroy(spawnedButterfly.gameObject);
            SpawnButerfly();
        });

        // Clicks become valid only now that spawnedButterfly is set.
        canClick = true;
    }

    private void FlowerClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            if (!alreadyClicked.Contains(target))
            {
                // The flower's index in the flowers array is compared with the butterfly's colour
                // child, so flower order must follow the prefab's child order; for example, a
                // butterfly showing child 4 matches flowers[4].
                if (System.Array.IndexOf(flowers, target) == spawnedButterfly.CurrentChildIndex)
                {
                    canClick = false;
                    Debug.Log("Good click!");
                    _goodFXSoundclip.Play();
                    Vector3 effectPosition = new Vector3(target.transform.position.x, target.transform.position.y + 2f, target.transform.position.z);
                    Instantiate(goodEffect, effectPosition, Quaternion.identity);

                    // Killing the path tween also keeps its OnComplete respawn from firing.
                    spawnedButterfly.GetComponent<DOTweenPath>().GetTween().Kill();

                    // Mirrors the butterfly horizontally when it is to the right of the target
                    // flower.
                    if (spawnedButterfly.transform.position.x > target.transform.position.x)
                    {
                        spawnedButterfly.transform.localScale = new Vector3(-1f * spawnedButterfly.transform.localScale.x, spawnedButterfly.transform.localScale.y, spawnedButterfly.transform.localScale.z);
                    }

                    // Parenting makes the landing point local to the flower and lets the butterfly
                    // sink with it when the flowers are lowered.
                    spawnedButterfly.transform.parent = target.transform;

                    Vector3 desitinaton = new Vector3(0.15f, 2.95f, 0f);
                    spawnedButterfly.transform.DOLocalMove(desitinaton, butterflyMoveToFlowerTime).SetEase(Ease.InOutQuad).OnComplete(ButterflyMoveDone);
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
    }

    private void ButterflyMoveDone()
    {
        // Stops the butterfly's animation once it has landed.
        spawnedButterfly.CurrentChild.GetComponent<Animator>().enabled = false;

        flowersShown++;
        // Example: at level 0 the third match makes flowersShown 3, which equals flowersToShow, so
        // level becomes 1, the count resets and colours come from 3 to flowers.Length - 1; the
        // fourth match at level 1 raises level to 2 and ends the game.
        if (flowersShown >= flowersToShow)
        {
            level++;
            if (level > 1)
            {
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                // Returning here leaves the flowers up and schedules no new round;
                // EndGameEffectDone calls Die when the effect finishes.
                return;
            }
            else
            {
                flowersShown = 0;
                rndColor = new Randomizer(3, flowers.Length - 1, false);
            }
        }

        // startI and maxFlowers still hold the finished round's range, so this lowers the flowers
        // just played, together with the butterfly parented to one of them.
        for (int i = startI; i < maxFlowers; i++)
        {
            flowers[i].transform.DOMoveY(-9f, moveTime).SetEase(Ease.InOutQuad);
        }

        Invoke(nameof(StartGame), moveTime + 0.01f);
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
