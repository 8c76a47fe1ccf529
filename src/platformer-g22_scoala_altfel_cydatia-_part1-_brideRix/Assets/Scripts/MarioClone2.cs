/*
 * Drives a side-scrolling level in which a character moves right while a button or the mouse is
 * held, dies on obstacles or by falling, and respawns at the last checkpoint reached. Start
 * registers sounds and hooks the button mouse events, the respawn triggers and the car's trigger.
 * canClick is the shared gate: StopHuman clears it, the BlinkCar coroutine restores it, and Update
 * and FixedUpdate act only while it is set. Update turns input into horizontal, and FixedUpdate
 * applies it as velocity. Reaching finalDestination plays the end effects and calls Die once they
 * finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Sound;

public class MarioClone2 : CustomMainGameScript {

	/// <summary>
	/// Horizontal speed while pressed; because it is positive, FixedUpdate plays "run" and moves
	/// the car.
	/// </summary>
	public float maxspeed = 4f;
	public float blinkTime = 0.2f;

	public AudioClip _endGameFXClip;
	public AudioClip _badFXClip;
	public ParticleSystemCleaner goodEffect;
	public ParticleSystemCleaner badEffect;
	public ParticleSystemCleaner endGameEffect;
	public Transform bgTransform;

	public Transform carTransform;
	public GameObject car;
	bool canClick;
	public Animator carAnimator;
	public SpriteRenderer[] carRenderers;

	public GameObject[] buttons;
	public GameObject[] buttonsPushed;
	public GameObject[] respawnPoints;

	Rigidbody2D carRigidbody2D;

	float horizontal;

	Vector3 lastRespawnPoint;

	SoundManager _sManager;
	SoundClip _endGameFXSoundclip;
	SoundClip _badFXSoundclip;

	void Start () {

		SoundManager.reset();
		_sManager = SoundManager.getInstance();

		_endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
		_badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

		carRigidbody2D = GetComponent<Rigidbody2D>();

		foreach (GameObject button in buttons) {
			button.AddComponent<MouseEventSystem>().MouseEvent += ButtonClicked;
		}

		foreach (GameObject respawn in respawnPoints) {
			respawn.AddComponent<ColliderEventSystem>().TriggerEntered += RespawnColliderEntered;
		}

		car.AddComponent<ColliderEventSystem>().TriggerEntered += ObstacleTriggerEntered;

		// The first respawn point is the starting checkpoint, so respawnPoints needs at least one
		// entry.
		lastRespawnPoint = respawnPoints[0].transform.position;

		canClick = true;
	}

	void ObstacleTriggerEntered(ColliderEventSystem eventTarget, Collider2D other) {
		if (other.tag == "badObstacle") {
			HumanDie(6.5f);
		} else if (other.tag == "finalDestination") {
			// StopHuman clears canClick and nothing shown sets it back, so input and movement stay
			// stopped while the end effects play.
			StopHuman();

			_endGameFXSoundclip.Play();

			Instantiate(goodEffect, car.transform.position, Quaternion.identity);

			Instantiate(endGameEffect, car.transform.position, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
    }

	}

	void EndGameEffectDone(ParticleSystemEvent target) {
		Debug.Log("END GAME GOOD!");
		Die();
	}

	void RespawnColliderEntered(ColliderEventSystem eventTarget, Collider2D other) {
		if (other.tag == "human") {
			// Only objects tagged "human" move the checkpoint to this trigger's position.
			lastRespawnPoint = eventTarget.transform.position;
		}
	}

	void ButtonClicked(GameObject target, MouseEventType type) {
		if (type == MouseEventType.DOWN && canClick) {
			// buttonsPushed must line up with buttons by index. Every button applies the same
			// speed.
			int index = System.Array.IndexOf(buttons, target);
			buttonsPushed[index].SetActive(true);
			horizontal = maxspeed;
		} else if (type == MouseEventType.UP && canClick) {
			int index = System.Array.IndexOf(buttons, target);
			buttonsPushed[index].SetActive(false);
			horizontal = 0;
		}
	}

	void Update () {

		if (canClick) {
			// Falling below y=-5 counts as a death; the return skips input handling for that
			// frame.
			if (carTransform.position.y < -5) {
				HumanDie(1.6f);
				return;
			}

			if (Input.GetMouseButtonDown(0)) {
					buttonsPushed[0].SetActive(true);
		            buttonsPushed[1].SetActive(true);
		            horizontal = maxspeed;
					return;
			} else if (Input.GetMouseButtonUp(0)) {
		            buttonsPushed[0].SetActive(false);
		            buttonsPushed[1].SetActive(false);
		            horizontal = 0;
		            return;
			}
		}
	}

	/// <summary>
	/// Stops movement first, so FixedUpdate does not push the car during the blink. It then resets
	/// the car's rotation and position and puts the background's y back to 0.
	/// </summary>
	void HumanDie (float ghostMovePosY) {

		StopHuman();

		_badFXSoundclip.Play();

		Instantiate(badEffect, car.transform.position, Quaternion.identity);

		car.transform.rotation = Quaternion.identity;
		car.transform.position = lastRespawnPoint;

		bgTransform.localPosition = new Vector3(bgTransform.localPosition.x, 0, bgTransform.localPosition.z);

		StartCoroutine(BlinkCar());
	}

	/// <summary>
	/// Toggles the renderers 10 times, blinkTime apart, which is 2 seconds at the default 0.2. The
	/// later loop shows any renderer left hidden, and then movement is allowed again.
	/// </summary>
	IEnumerator BlinkCar () {

		for (int i = 0; i < 10; i++) {

			foreach (SpriteRenderer sr in carRenderers) {
				sr.enabled = !sr.enabled;
			}

			yield return new WaitForSeconds(blinkTime);
		}

		foreach (SpriteRenderer sr in carRenderers) {
			if (!sr.enabled) {
				sr.enabled = true;
			}
		}

		RestartMoving();
	}

	void RestartMoving () {
		canClick = true;
	}

	void StopHuman () {
		canClick = false;
		horizontal = 0;
		carRigidbody2D.velocity = Vector2.zero;
		carAnimator.Play("idle");
	}

	void FixedUpdate () {

		if (canClick) {
			// A negative value only shows idle and returns without touching velocity. Zero keeps
			// the current y velocity but sets x to 0.
			if (horizontal < 0) {
		        carAnimator.Play("idle");
		        return;
		    } else if (horizontal == 0) {
		        carAnimator.Play("idle");
		    } else {
		        carAnimator.Play("run");
		    }
		    carRigidbody2D.velocity = new Vector2(horizontal, carRigidbody2D.velocity.y);
		}
	}
}
