/*
 * Runs a shape-finding game on a robot made of clickable parts. SetupRobotParts randomly picks the
 * child each bodyPartSequences entry shows and counts how many parts are "cerc", "patrat" or
 * "triunghi". DoAsk picks a shape, plays its voice clip and opens clicks. A click matches when the
 * part's shape name equals the asked name. Once every part of that shape is found, another shape
 * is asked, or the end effect plays when the randomizer has no numbers left. canClick,
 * alreadyClicked and askedShapeCount are shared between the click handlers and the effect
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;

public class RobotParts : CustomMainGameScript {

	public AudioClip[] _clips;
	public AudioClip _goodFXClip;
	public AudioClip _endGameFXClip;
	public AudioClip _badFXClip;
	public ParticleSystemCleaner goodEffect;
	public ParticleSystemCleaner endGameEffect;
	public GameObject[] bodyParts;
	public ObjectSequence[] bodyPartSequences;
	public GameObject relistenButton;

	bool canClick;

	Randomizer rndCercPatrat;
	Randomizer rndCercTriunghi;
	Randomizer rndCercTriunghiPatrat;
	Randomizer rndAskedShape;
	int askedShapeIndex;
	string askedShapeName;

	List<GameObject> alreadyClicked;

	int numberOfCerc;
	int numberOfPatrat;
	int numberOfTriunghi;

	int numberOfAskedShape;
	int askedShapeCount;

	SoundManager _sManager;
	List<SoundClip> _soundClips;

	SoundClip _goodFXSoundclip;
	SoundClip _endGameFXSoundclip;
	SoundClip _badFXSoundclip;

	// Use this for initialization
	void Start () {

		SoundManager.reset();
		_sManager = SoundManager.getInstance();

		_soundClips = _sManager.addSounds(_clips, "VOICE");
		
		_goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
		_endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
		_badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

		relistenButton.AddComponent<MouseEventSystem>().MouseEvent += RelistenButtonClicked;

		for (int i = 0; i < bodyParts.Length; i++) {
			bodyParts[i].AddComponent<MouseEventSystem>().MouseEvent += BodyPartClicked;
		}

		rndCercPatrat = new Randomizer(0, 1, true);
		rndCercTriunghi = new Randomizer(0, 1, true);
		rndCercTriunghiPatrat = new Randomizer(0, 2, true);
		// Its randomRule is checked in GoodEffectDone to decide whether the game is over.
		rndAskedShape = new Randomizer(0, 2, false);

		SetupRobotParts();

	}

	void SetupRobotParts() {

		int rnd;
		// Parts 0 to 3 each show child 0, counted as cerc, or child 1, counted as patrat.
		for (int i = 0; i <= 3; i++) {
			rnd = rndCercPatrat.getRandom(false);
			bodyPartSequences[i].setCurrentChildIndex(rnd);

			switch (rnd) {
				case 0:
					numberOfCerc++;
					break;

				case 1:
					numberOfPatrat++;
					break;

				default:
					numberOfCerc++;
					break;
			}
		}

		rnd = rndCercTriunghi.getRandom(false);
		bodyPartSequences[4].setCurrentChildIndex(rnd);
		switch (rnd) {
			case 0:
				numberOfCerc++;
				break;

			case 1:
				numberOfTriunghi++;
				break;

			default:
				numberOfCerc++;
				break;
		}

		// If part 4 shows child 0, part 5 is forced to child 0 and counted as triunghi. Otherwise
		// part 5 takes a random child from 0 to 2.
		if (bodyPartSequences[4].CurrentChildIndex == 0) {
			bodyPartSequences[5].setCurrentChildIndex(0);
			numberOfTriunghi++;
		} else {
			rnd = rndCercTriunghiPatrat.getRandom(false);
			bodyPartSequences[5].setCurrentChildIndex(rnd);
			switch (rnd) {
				case 0:
					numberOfTriunghi++;
					break;

				case 1:
					numberOfCerc++;
					break;

				case 2:
					numberOfPatrat++;
					break;

				default:
					numberOfTriunghi++;
					break;
			}
		}

		// Adds one more patrat on every layout, whatever the random picks were.
		numberOfPatrat++;

    DoAsk();
	}

	void DoAsk() {

		alreadyClicked = new List<GameObject>();
		askedShapeCount = 0;

		// The index chooses both the shape name and the voice clip, so _clips must be ordered
		// triunghi, cerc, patrat.
		askedShapeIndex = rndAskedShape.getRandom(false);
		switch (askedShapeIndex) {
			case 0:
				askedShapeName = "triunghi";
				numberOfAskedShape = numberOfTriunghi;
				break;

			case 1:
				askedShapeName = "cerc";
				numberOfAskedShape = numberOfCerc;
				break;

			case 2:
				askedShapeName = "patrat";
				numberOfAskedShape = numberOfPatrat;
				break;

			default:
				askedShapeName = "triunghi";
				numberOfAskedShape = numberOfTriunghi;
				break;
		}
		_soundClips[askedShapeIndex].Play();

		canClick = true;
	}

	void BodyPartClicked (GameObject target, MouseEventType type) {

		if (type == MouseEventType.DOWN && canClick && !alreadyClicked.Contains(target)) {

			int index = System.Array.IndexOf(bodyParts, target);

			// The last entry in bodyParts has no sequence and is matched by its own name. Every
			// other entry i is matched by the name of the current child of bodyPartSequences[i].
			// Comparisons ignore case.
			if (index == bodyParts.Length - 1) {
				if (askedShapeName.ToLower() == target.name.ToLower()) {
					// Unsubscribing stops a found part from being counted a second time.
					target.GetComponent<MouseEventSystem>().MouseEvent -= BodyPartClicked;
					GoodClick(target);
				} else {
					BadClick(target);
				}
			} else {
				GameObject shape = bodyPartSequences[index].CurrentChild;
				if (askedShapeName.ToLower() == shape.name.ToLower()) {
					target.GetComponent<MouseEventSystem>().MouseEvent -= BodyPartClicked;
					GoodClick(shape);
				} else {
					BadClick(target);
				}
			}
		}
	}

	void GoodClick(GameObject target) {
		canClick = false;
		_goodFXSoundclip.Play();
		// The first child of the matched object is shown to mark it as found.
		target.transform.GetChild(0).gameObject.SetActive(true);
		Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
	}

	void BadClick(GameObject target) {
		Debug.Log("Bad click!");
		_badFXSoundclip.Play();
		// A wrong part is ignored until the next DoAsk resets alreadyClicked.
		alreadyClicked.Add(target);
	}

	void GoodEffectDone(ParticleSystemEvent target) {
		askedShapeCount++;
		// For example, with 2 patrat parts the second found patrat completes the question.
		if (askedShapeCount >= numberOfAskedShape) {

      if (!rndAskedShape.randomRule.hasNumbersLeft()) {
  			_endGameFXSoundclip.Play();
  			Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
			} else {
  			DoAsk();
      }

		} else {
			canClick = true;
		}
  }

	void EndGameEffectDone(ParticleSystemEvent target) {
		Debug.Log("END GAME GOOD!");
		Die();
	}

	void RelistenButtonClicked(GameObject target, MouseEventType type) {
		// A replay starts only while clicks are open and the current prompt is not already
		// playing.
		if (type == MouseEventType.DOWN && canClick && !_sManager.IsPlaying(_soundClips[askedShapeIndex])) {
			_soundClips[askedShapeIndex].Play();
		}
	}
}
