/*
 * A one-button side-scroller: holding a UI button or the mouse sets a rightward speed that
 * FixedUpdate applies to the character's Rigidbody2D on each physics step. Start registers the
 * sounds, hooks up mouse and trigger listeners, and picks one random character variant. Touching a
 * "badObstacle" tag or falling below y -5 plays a ghost death tween, then restores the character
 * at the last respawn trigger it touched. Touching a "car" ends the game once the end effect
 * finishes. The canClick flag gates input and movement while these sequences run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Interface.DataTransfer;
using EduUtils.Events;
using System;
using EduUtils.Sound;
using DG.Tweening;

public class MarioClone : CustomMainGameScript {
    public float maxspeed = 4.0F;
    public float ghostMoveTime = 3.0F;
    public AudioClip[] _clips;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;
    public Transform bgTransform;
    public Transform humanTransform;
    public ObjectSequence humanSequence;
    public ObjectSequence carSequence;
    public Animator[] humanAnimators;
    public GameObject[] buttons;
    public GameObject[] buttonsPushed;
    public GameObject ghost;
    public GameObject[] respawnPoints;

    /// <summary>
    /// False from StopHuman until the death tween completes, so Update, FixedUpdate and button
    /// presses do nothing meanwhile; after a car hit nothing sets it back to true.
    /// </summary>
    private bool canClick;
    private Rigidbody2D humanRigidbody2D;
    private int humanSequenceIndex;
    private Randomizer rndHuman;
    /// <summary>
    /// Set to maxspeed on press and 0 on release; FixedUpdate copies it into the x velocity and
    /// keeps the y velocity from gravity.
    /// </summary>
    private float horizontal;
    private Vector3 lastRespawnPoint;
    private SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;

    void Start() {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        humanRigidbody2D = GetComponent<Rigidbody2D>();

        for (int i = 0; i < buttons.Length; i++) {
            buttons[i].AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(ButtonClicked);
        }

        for (int i = 0; i < respawnPoints.Length; i++) {
            respawnPoints[i].AddComponent<ColliderEventSystem>().TriggerEntered += new ColliderEventSystem.ColliderDelegate(RespawnColliderEntered);
        }

        rndHuman = new Randomizer(humanSequence.children);

        // The same random index selects the character child, the car child and the entry in
        // humanAnimators, so those collections must be ordered alike and hold at least as many
        // items as humanSequence.children.
        humanSequenceIndex = rndHuman.getRandom();
        humanSequence.setCurrentChildIndex(humanSequenceIndex);

        humanSequence.gameObject.AddComponent<ColliderEventSystem>().TriggerEntered += new ColliderEventSystem.ColliderDelegate(ObstacleTriggerEntered);

        carSequence.setCurrentChildIndex(humanSequenceIndex);
        // Until the character enters a respawn trigger, a death returns it to the first respawn
        // point, so respawnPoints needs at least one entry.
        lastRespawnPoint = respawnPoints[0].transform.position;

        canClick = true;
    }

    private void ObstacleTriggerEntered(ColliderEventSystem eventTarget, Collider2D other) {
        if (other.tag == "badObstacle") {
            // The argument is the Y the ghost rises to: 6.5 for an obstacle hit, against 1.6 for a
            // fall.
            HumanDie(6.5F);
        }
        else if (other.tag == "car") {
            StopHuman();
            _endGameFXSoundclip.Play();
            Instantiate(goodEffect, other.transform.position, Quaternion.identity);
            // Die is deferred to EndGameEffectDone so the effect can play out; StopHuman has
            // already frozen input.
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += new ParticleSystemEvent.ParticlySystemDoneDelegate(EndGameEffectDone);
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target) {
        Debug.Log("END GAME GOOD!");
        Die();
    }

    private void RespawnColliderEntered(ColliderEventSystem eventTarget, Collider2D other) {
        if (other.tag == "human") {
            lastRespawnPoint = eventTarget.transform.position;
        }
    }

    private void ButtonClicked(GameObject target, MouseEventType type) {
        if (type == MouseEventType.DOWN && canClick) {
            // The index of the pressed button also selects its pushed sprite, so buttons and
            // buttonsPushed must be parallel arrays.
            var index = Array.IndexOf<GameObject>(buttons, target);
            buttonsPushed[index].SetActive(true);
            horizontal = (maxspeed);
        }
        else if (type == MouseEventType.UP && canClick) {
            var index = Array.IndexOf<GameObject>(buttons, target);
            buttonsPushed[index].SetActive(false);
            horizontal = 0;
        }
    }

    void Update() {
        if (!canClick) return;
        if (humanTransform.position.y < -5) {
            HumanDie(1.6F);
            return;
        }

        // A mouse press anywhere acts like holding both buttons, which needs buttonsPushed to hold
        // at least two entries.
        if (Input.GetMouseButtonDown(0)) {
            buttonsPushed[0].SetActive(true);
            buttonsPushed[1].SetActive(true);
            horizontal = (maxspeed);
        }
        else if (Input.GetMouseButtonUp(0)) {
            buttonsPushed[0].SetActive(false);
            buttonsPushed[1].SetActive(false);
            horizontal = 0;
        }
    }

    private void HumanDie(float ghostMovePosY) {
        StopHuman();

        // The ghost starts where the hidden character was; the shake and the rise share
        // ghostMoveTime, so they end together.
        ghost.transform.position = humanSequence.transform.position;
        _badFXSoundclip.Play();
        Instantiate(badEffect, humanSequence.transform.position, Quaternion.identity);
        humanSequence.gameObject.SetActive(false);
        ghost.SetActive(true);
        ghost.transform.DOShakeRotation(ghostMoveTime, 30, 3, 45, true).SetEase(Ease.InQuad);
        // On completion the character is moved to lastRespawnPoint, the background's y is reset to
        // 0, and input is re-enabled.
        ghost.transform.DOMoveY(ghostMovePosY, ghostMoveTime).SetEase(Ease.InQuad).OnComplete(() => {
            ghost.SetActive(false);
            humanSequence.transform.position = lastRespawnPoint;
            humanSequence.gameObject.SetActive(true);

            bgTransform.localPosition = new Vector3(bgTransform.localPosition.x, 0, bgTransform.localPosition.z);

            canClick = true;
        });
    }

    private void StopHuman() {
        canClick = false;
        horizontal = 0;
        // Clears the vertical speed as well, so the character does not keep falling or jumping
        // while frozen.
        humanRigidbody2D.velocity = Vector2.zero;
        humanAnimators[humanSequenceIndex].Play("idle");
    }

    void FixedUpdate() {
        if (!canClick) return;

        // A negative speed only shows idle and leaves the velocity unchanged. For example, with
        // maxspeed 4 held, the velocity becomes (4, current y) and the run animation plays.
        if (horizontal < 0) {
            humanAnimators[humanSequenceIndex].Play("idle");
            return;
        }
        else if (horizontal == 0) {
            humanAnimators[humanSequenceIndex].Play("idle");
        }
        else {
            humanAnimators[humanSequenceIndex].Play("run");
        }

        humanRigidbody2D.velocity = new Vector2(horizontal, humanRigidbody2D.velocity.y);
    }
}
