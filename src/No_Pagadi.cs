/*
 * Runs an egg-catching game: chickens above a row of spawn points lay eggs, and the player slides
 * a basket left or right between those points with two buttons. Start registers sounds, hooks up
 * the buttons and a collider listener on the basket, and starts the first SpawnEgg coroutine
 * through DoAsk. Each egg either reaches the basket's collider, where BasketColliderEntered
 * handles it, or finishes its fall tween as a miss. Both paths start the next SpawnEgg, so only
 * one egg is in play at a time. Catching eggsToAsk eggs grows the progress bar by that many steps,
 * stops spawning and ends with an effect whose completion calls Die.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Visual;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Events;
using DG.Tweening;
using UnityEngine.UI;

public class No_Pagadi : CustomMainGameScript
{
    public AudioClip[] _clips;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _goodFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;
    public Animator[] chickens;
    public ButtonController[] buttonControllers;
    public GameObject eggPrefab;
    public GameObject brokenEggPrefab;
    public GameObject basket;
    public Transform[] spawnPoints;
    public Transform progressBarFill;
    public float basketMoveTime = 1f;
    public float eggSpawnTimeMin = 2f;
    public float eggSpawnTimeMax = 5f;
    public float eggMoveTime = 3f;
    public float brokenEggDespawnTime = 2f;
    public int eggsToAsk = 20;

    private bool canClick;
    private int askedEggs;
    /// <summary>
    /// Index into spawnPoints of the column the basket sits under; it starts at 1.
    /// </summary>
    private int basketPositionIndex = 1;
    private List<GameObject> spawnEggList = new List<GameObject>();
    /// <summary>
    /// Set to -1 so the first egg may come from any point.
    /// </summary>
    private int lastEggPosition = -1;
    private Randomizer rndSpawnPoint;
    private Randomizer rndChickenSound;
    private IEnumerator spawnEggCoroutine;
    /// <summary>
    /// Step added to the progress bar's X scale per caught egg; for example, eggsToAsk 20 gives
    /// 0.05.
    /// </summary>
    private float fillAmount;
    private SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    private SoundClip _goodFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");

        // Draws are used as indexes into both spawnPoints and chickens, so those arrays must line
        // up.
        rndSpawnPoint = new Randomizer(spawnPoints, true);
        rndChickenSound = new Randomizer(_soundClips, true);

        foreach (ButtonController bc in buttonControllers)
        {
            bc.OnClick += ButtonClicked;
        }

        // Catches are detected by the basket's 2D collider, not by the fall tween.
        ColliderEventSystem ces = basket.AddComponent<ColliderEventSystem>();
        ces.ColliderEntered += BasketColliderEntered;

        fillAmount = 1f / eggsToAsk;
        DoAsk();
    }

    private void DoAsk()
    {
        spawnEggCoroutine = SpawnEgg(2f);
        StartCoroutine(spawnEggCoroutine);

        canClick = true;
    }

    private IEnumerator SpawnEgg(float spawnTime)
    {
        int eggPosition;
        // Redraws until the point differs from the previous egg's, so two eggs never come from the
        // same point in a row. The loop needs at least two spawn points to end.
        do
        {
            eggPosition = rndSpawnPoint.getRandom(false);
        }
        while (eggPosition == lastEggPosition);
        lastEggPosition = eggPosition;

        chickens[eggPosition].Play("egg");
        int soundI = rndChickenSound.getRandom(false);
        _soundClips[soundI].Play();

        // The chicken animates and clucks for spawnTime seconds before the egg appears.
        yield return new WaitForSeconds(spawnTime);
        GameObject egg = Instantiate(eggPrefab, spawnPoints[eggPosition].position, Quaternion.identity);
        spawnEggList.Add(egg);
        float fallTime = eggMoveTime;
        // An egg that spawns above the basket falls in a third of the time; with eggMoveTime 3
        // that is 1 second.
        if (eggPosition == basketPositionIndex)
        {
            fallTime = eggMoveTime / 3f;
        }
        // Stored on the egg so the miss and catch handlers can tell which chicken to put to sleep.
        egg.GetComponent<EggController>().positionIndex = eggPosition;
        // Finishing the fall counts as a miss. A caught egg has its tween killed first, so this
        // callback does not run for it.
        egg.transform.DOMoveY(basket.transform.position.y, fallTime).SetEase(Ease.Linear).OnComplete(delegate {
            chickens[egg.GetComponent<EggController>().positionIndex].Play("sleep");
            Instantiate(badEffect, egg.transform.position, Quaternion.identity);
            GameObject brokenEgg = Instantiate(brokenEggPrefab, egg.transform.position, Quaternion.identity);
            _badFXSoundclip.Play();
            // The broken egg waits brokenEggDespawnTime, fades over 1 second and is then
            // destroyed.
            brokenEgg.GetComponent<SpriteRenderer>().DOFade(0f, 1f).SetDelay(brokenEggDespawnTime).OnComplete(delegate {
                Destroy(brokenEgg);
            });
            if (spawnEggList.Contains(egg))
            {
                spawnEggList.Remove(egg);
            }
            Destroy(egg);
            spawnEggCoroutine = SpawnEgg(2f);
            StartCoroutine(spawnEggCoroutine);
        });
    }

    private void ButtonClicked(bool isRight)
    {
        if (!canClick)
        {
            return;
        }
        // Right moves the basket up one index and stops at the last spawn point; left moves it
        // down and stops at 0. Input stays closed until the tween ends, so moves cannot overlap.
        if (isRight)
        {
            if (basketPositionIndex < spawnPoints.Length - 1)
            {
                canClick = false;
                this.basketPositionIndex++;
                basket.transform.DOMoveX(spawnPoints[basketPositionIndex].position.x, this.basketMoveTime).SetEase(Ease.OutBack).OnComplete(delegate
                {
                    canClick = true;
                });
            }
        }
        else
        {
            if (basketPositionIndex > 0)
            {
                canClick = false;
                this.basketPositionIndex--;
                basket.transform.DOMoveX(spawnPoints[basketPositionIndex].position.x, this.basketMoveTime).SetEase(Ease.OutBack).OnComplete(delegate
                {
                    canClick = true;
                });
            }
        }
    }

    private void BasketColliderEntered(ColliderEventSystem eventTarget, Collider2D other)
    {
        if (other.tag == "egg")
        {
            chickens[other.gameObject.GetComponent<EggController>().positionIndex].Play("sleep");
            // Killing the fall tween keeps its miss callback from running.
            other.transform.DOKill();
            _goodFXSoundclip.Play();
            Instantiate(goodEffect, other.transform.position, Quaternion.identity);
            progressBarFill.localScale = new Vector3(progressBarFill.localScale.x + fillAmount, progressBarFill.localScale.y, progressBarFill.localScale.z);
            if (spawnEggList.Contains(other.gameObject))
            {
                spawnEggList.Remove(other.gameObject);
            }
            Destroy(other.gameObject);
            basket.transform.DOShakeRotation(1f, 30f, 5, 45f);
            basket.transform.DOShakeScale(1f, .5f, 5, 45f);
            askedEggs += 1;
            if (askedEggs >= eggsToAsk)
            {
                // The final catch starts no new spawn. Any eggs still in the list are stopped and
                // destroyed, and every chicken is put to sleep.
                canClick = false;
                StopCoroutine(spawnEggCoroutine);
                foreach (GameObject g in spawnEggList)
                {
                    g.transform.DOKill();
                    Destroy(g);
                }
                foreach (Animator a in chickens)
                {
                    a.Play("sleep");
                }
                _endGameFXSoundclip.Play();
                // Die waits until the end effect reports that it has finished.
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            }
            else
            {
                spawnEggCoroutine = SpawnEgg(2f);
                StartCoroutine(spawnEggCoroutine);
            }
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
