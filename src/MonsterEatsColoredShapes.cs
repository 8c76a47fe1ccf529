/*
 * Raises a monster, spawns shapes that drift left, and lets the player click shapes whose variant
 * index matches the monster's. A match flies into the monster and grows its fill; a mismatch is
 * destroyed. SpawnForm reschedules itself, FormClicked judges clicks, and when the fill reaches
 * full either the end effect plays and Die follows, or remaining shapes shrink away and
 * ChangeMonster hides the monster and calls DoAsk for the next one. After coloredFormsToAsk
 * matches, new shapes switch their inner sequence to child 1.
 */
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterEatsColoredShapes : CustomMainGameScript
{
    public int coloredFormsToAsk = 5;
    public int greyFormsToAsk = 3;
    public float formSpawnTime = 1f;
    public float formMoveTime = 5f;
    public float formMoveToMonsterTime = 0.5f;
    public float formEndPoint = -11;
    public float monsterHideY = -9;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _eatingFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    public ObjectSequence monster;
    public Transform[] monsterFills;
    public Animator[] monsterAnimators;

    public Transform formSpawnPoint;
    public ObjectSequence formPrefab;

    bool canClick;
    int formsClicked;
    int currentMonsterIndex;
    float monsterIncreaseAmount;

    Randomizer rndMonster;
    Randomizer rndForm;
    IEnumerator spawnFormCoroutine;
    List<ObjectSequence> spawnFormList;

    Vector3 monsterOriginalPosition;

    SoundManager _sManager;
    List<SoundClip> _soundClips;
    SoundClip _goodFXSoundclip;
    SoundClip _endGameFXSoundclip;
    SoundClip _badFXSoundclip;
    SoundClip _eatingFXSoundclip;

    void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _eatingFXSoundclip = _sManager.addSound(_eatingFXClip, "SFX");

        // Both draw over the monster's children, so a shape's child index can equal
        // currentMonsterIndex.
        rndMonster = new Randomizer(monster.children, true);
        rndForm = new Randomizer(monster.children, true);
        // Each eaten shape adds this to the fill's Y scale; by default 1/(5+3) = 0.125, and eight
        // additions make 1.
        monsterIncreaseAmount = 1f / (coloredFormsToAsk + greyFormsToAsk);
        monsterOriginalPosition = monster.transform.position;
        monster.transform.position = new Vector3(monsterOriginalPosition.x, monsterHideY, monsterOriginalPosition.z);
        DoAsk();
    }

    void DoAsk()
    {
        spawnFormList = new List<ObjectSequence>();
        // The game ends once rndMonster has no numbers left after a fill completes.
        currentMonsterIndex = rndMonster.getRandom();
        monster.setCurrentChildIndex(currentMonsterIndex);
        // Reset per monster, so the child 1 switch in SpawnForm starts over for each monster.
        formsClicked = 0;
        monster.transform.DOMoveY(monsterOriginalPosition.y, 1f).SetEase(Ease.InOutBack)
            .OnComplete(() =>
            {
                // Spawning starts only after the monster has risen; the first shape comes after
                // 0.1 seconds.
                spawnFormCoroutine = SpawnForm(0.1f);
                StartCoroutine(spawnFormCoroutine);
                canClick = true;
            });
    }

    IEnumerator SpawnForm(float spawnTime)
    {
        yield return new WaitForSeconds(spawnTime);
        ObjectSequence form = Instantiate(formPrefab, formSpawnPoint.position, Quaternion.identity);
        form.setCurrentChildIndex(rndForm.getRandom());
        // Checked at spawn time, so shapes already on screen keep their look.
        if (formsClicked >= coloredFormsToAsk)
        {
            form.CurrentChild.GetComponent<ObjectSequence>().setCurrentChildIndex(1);
        }
        form.gameObject.AddComponent<EduUtils.Events.SequenceMouseEvent>().MouseEvent += FormClicked;
        spawnFormList.Add(form);
        // Shapes never clicked reach formEndPoint and are removed and destroyed.
        form.transform.DOMoveX(formEndPoint, formMoveTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (spawnFormList.Contains(form))
                {
                    spawnFormList.Remove(form);
                }
                Destroy(form.gameObject);
            });
        // The chain repeats until FormClicked stops it when a monster fills and another remains.
        spawnFormCoroutine = SpawnForm(formSpawnTime);
        StartCoroutine(spawnFormCoroutine);
    }

    void FormClicked(ObjectSequence target, EduUtils.Events.MouseEventType type)
    {
        if (type == EduUtils.Events.MouseEventType.CLICKED)
        {
            if (canClick)
            {
                // Stops the drift tween so its completion does not destroy the shape mid-flight.
                target.transform.DOKill();
                if (target.CurrentChildIndex == currentMonsterIndex)
                {
                    canClick = false;
                    Debug.Log("Good click!");
                    _goodFXSoundclip.Play();
                    Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                    Vector3 pos = monster.transform.position;
                    // The shape flies to 1.2 units below the monster's position.
                    pos.y -= 1.2f;
                    target.transform.DOMove(pos, formMoveToMonsterTime)
                        .SetEase(Ease.InOutQuad)
                        .OnComplete(() =>
                        {
                            formsClicked++;
                            monsterAnimators[currentMonsterIndex].Play("eat");
                            _eatingFXSoundclip.Play();
                            Destroy(target.gameObject);
                            Vector3 scale = monsterFills[currentMonsterIndex].transform.localScale;
                            scale.y += monsterIncreaseAmount;
                            monsterFills[currentMonsterIndex].transform.localScale = scale;
                            canClick = true;
                            // With the default step, the eighth eaten shape brings the scale to 1.
                            if (scale.y >= 1f)
                            {
                                canClick = false;
                                if (!rndMonster.randomRule.hasNumbersLeft())
                                {
                                    _endGameFXSoundclip.Play();
                                    ParticleSystemCleaner effect = Instantiate(endGameEffect, Vector3.zero, Quaternion.identity);
                                    effect.ParticleSystemDone += EndGameEffectDone;
                                }
                                else
                                {
                                    StopCoroutine(spawnFormCoroutine);
                                    foreach (ObjectSequence seq in spawnFormList)
                                    {
                                        if (seq != null)
                                        {
                                            seq.transform.DOKill();
                                            // Destruction waits 0.75 seconds so the 0.7 second
                                            // shrink can finish.
                                            Destroy(seq.gameObject, 0.75f);
                                            seq.transform.DOScale(0, 0.7f).SetEase(Ease.InOutBounce);
                                        }
                                    }

                                    monster.transform.DOPunchScale(Vector3.one * 0.5f, 1, 5, 1).SetEase(Ease.Linear);
                                    ParticleSystemCleaner effect = Instantiate(goodEffect, monster.transform.position, Quaternion.identity);
                                    // ChangeMonster runs when this particle effect finishes.
                                    effect.ParticleSystemDone += ChangeMonster;
                                }
                            }
                        });
                    return;
                }
                // A mismatch closes no input; only the shape is lost.
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                Instantiate(badEffect, target.transform.position, Quaternion.identity);
                Destroy(target.gameObject);
            }
        }
    }

    void ChangeMonster(EduUtils.Events.ParticleSystemEvent target)
    {
        // Hides the monster, then DoAsk picks and raises the next one.
        monster.transform.DOMoveY(monsterHideY, 0.3f).SetEase(Ease.InOutBack).OnComplete(DoAsk);
    }

    void EndGameEffectDone(EduUtils.Events.ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }
}
