/*
 * Runs a round-based picking game: a picture shows one face, and the player must pick, from four
 * face slots, the two emotions that emotionsList gives for that picture. Start registers sounds,
 * stores each slot's home position, parks the slots off-screen, hooks their clicks and calls
 * DoAsk. DoAsk puts one correct emotion on each side with a distractor beside it, then slides the
 * slots in and grows the picture. FaceClicked and GoodEffectDone share canClick, usedFaces and
 * goodFacesFound. Two correct picks end a round, and after toAsk rounds the end effect plays and
 * Die is called.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;

public class DetectEmotions : CustomMainGameScript {

	public int toAsk = 3;
	public float moveTime = 0.7f;

	public AudioClip _goodFXClip;
	public AudioClip _endGameFXClip;
	public AudioClip _badFXClip;
	public ParticleSystemCleaner goodEffect;
	public ParticleSystemCleaner endGameEffect;

	public ObjectSequence picture;
	public ObjectSequence[] faces;
	public EmotionsList[] emotionsList;
	/// <summary>
	/// Cleared on every accepted click and set again only when the resulting tween or particle
	/// effect finishes, so clicks made during animations are ignored.
	/// </summary>
	bool canClick;
	int asked;

	Randomizer rndFace;
	Randomizer rndHappierFace;
	Randomizer rndSadderFace;

	float[] facesOriginalPosX;

	int faceIndex;
	int goodIndex1;
	int goodIndex2;

	List<ObjectSequence> usedFaces;
	int goodFacesFound;

	/// <summary>
	/// Used to put back the y of a face that a correct pick moved to y=0 in the previous round.
	/// </summary>
	Vector3[] faceOriginalPositions;

	SoundManager _sManager;
	SoundClip _goodFXSoundclip;
	SoundClip _endGameFXSoundclip;
	SoundClip _badFXSoundclip;

	void Start () {

		SoundManager.reset();
		_sManager = SoundManager.getInstance();

		_goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
		_endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
		_badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

		faceOriginalPositions = new Vector3[faces.Length];
		facesOriginalPosX = new float[faces.Length];

		for (int i = 0; i < faces.Length; i++) {
			faceOriginalPositions[i] = faces[i].transform.position;
			facesOriginalPosX[i] = faces[i].transform.position.x;

			// Slots 0 and 1 sit off-screen at x=-12 and slots 2 and 3 at x=12; the same convention
			// is used whenever a slot leaves.
			float offsetX = (i < 2) ? -12 : 12;
			faces[i].transform.position = new Vector3(offsetX, faces[i].transform.position.y);
			faces[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += FaceClicked;
		}
		picture.transform.localScale = Vector3.zero;

		rndFace = new Randomizer(picture.children, true);
		// The two ranges split child indexes into 0..2 and 3..last, and DoAsk draws each
		// distractor from the range opposite the correct emotion.
		rndSadderFace = new Randomizer(0, 2, true);
		rndHappierFace = new Randomizer(3, faces[0].children.Length - 1, true);

    DoAsk();
	}


	void DoAsk () {

		usedFaces = new List<ObjectSequence>();
		goodFacesFound = 0;

		faceIndex = rndFace.getRandom(false);
		picture.setCurrentChildIndex(faceIndex);

		List<int> alreadyIndexList = new List<int>();

		// Random.Range with ints excludes the maximum, so goodIndex1 is 0 or 1 and goodIndex2 is 2
		// or 3, which gives one correct face per side.
		goodIndex1 = Random.Range(0, 2);
		int toAdd = emotionsList[faceIndex].emotion1Index;
		alreadyIndexList.Add(toAdd);
		faces[goodIndex1].setCurrentChildIndex(toAdd);

		goodIndex2 = Random.Range(2, 4);
		toAdd = emotionsList[faceIndex].emotion2Index;
		alreadyIndexList.Add(toAdd);
		faces[goodIndex2].setCurrentChildIndex(toAdd);

		// The left slot that did not get the correct emotion.
		int index = (goodIndex1 == 0) ? 1 : 0;
		int rnd;
		// For example, emotion1Index 1 draws from 3..last. The loop only ends once the draw
		// differs from every index already chosen.
		do {
			rnd = (emotionsList[faceIndex].emotion1Index < 3) ? rndHappierFace.getRandom(false) : rndSadderFace.getRandom(false);
		} while (alreadyIndexList.Contains(rnd));
		alreadyIndexList.Add(rnd);
		faces[index].setCurrentChildIndex(rnd);

		index = (goodIndex2 == 2) ? 3 : 2;
		do {
			rnd = (emotionsList[faceIndex].emotion2Index < 3) ? rndHappierFace.getRandom(false) : rndSadderFace.getRandom(false);
		} while (alreadyIndexList.Contains(rnd));
		faces[index].setCurrentChildIndex(rnd);

		for (int i = 0; i < faces.Length; i++) {
			// Only a face that a correct pick lowered to y=0 differs here, so only that face has
			// its height restored before sliding in.
			if (faces[i].transform.position.y != faceOriginalPositions[i].y) {
				faces[i].transform.position = new Vector3(faces[i].transform.position.x, faceOriginalPositions[i].y);
			}
			faces[i].transform.DOMoveX(facesOriginalPosX[i], moveTime).SetEase(Ease.InSine);
		}

		// Clicks open only after the picture reaches full scale.
		picture.transform.DOScale(1, moveTime).SetEase(Ease.InSine).OnComplete(() => canClick = true);
	}

	void FaceClicked (ObjectSequence target, MouseEventType type) {
		// Ignores button-up events, clicks during animations and faces already picked correctly
		// this round.
		if (type == MouseEventType.DOWN && canClick && !usedFaces.Contains(target)) {
			canClick = false;

			int index = System.Array.IndexOf(faces, target);

			if (index == goodIndex1 || index == goodIndex2) {
				Debug.Log("Good click!");
				_goodFXSoundclip.Play();
				usedFaces.Add(target);
				
				// Finds the partner on the same side. For example, a correct pick of 2 slides 3
				// out to x=12, so the picked face stays alone on its side.
				int anotherIndex;
				if (index == 0) {
					anotherIndex = 1;
				} else if (index == 1) {
					anotherIndex = 0;
				} else if (index == 2) {
					anotherIndex = 3;
				} else {
					anotherIndex = 2;
				}
				float offsetX = (anotherIndex < 2) ? -12 : 12;
				faces[anotherIndex].transform.DOMoveX(offsetX, moveTime / 2).SetEase(Ease.InSine);
				// canClick stays false here; GoodEffectDone reopens it once the particle effect
				// has finished.
				target.transform.DOMoveY(0, moveTime / 2).SetEase(Ease.InSine)
					.OnComplete(() => {
						Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
						});

			} else {
				Debug.Log("Bad click!");
				_badFXSoundclip.Play();
				float offsetX = (index < 2) ? -12 : 12;
				// A wrong face leaves the screen, and clicks resume once it is gone.
				target.transform.DOMoveX(offsetX, moveTime / 2).SetEase(Ease.InSine).OnComplete(() => canClick = true);

			}

		}
	}

	/// <summary>
	/// Runs after each good particle effect. The first call in a round reopens clicks. The second
	/// counts the round, and then either ends the game or slides every slot out and shrinks the
	/// picture before DoAsk starts the next round.
	/// </summary>
	void GoodEffectDone (ParticleSystemEvent target) {
		goodFacesFound++;
		if (goodFacesFound >= 2) {
			asked++;
			if (asked >= toAsk) {
				_endGameFXSoundclip.Play();
				Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
			} else {
				for (int i = 0; i < faces.Length; i++) {
					float offsetX = (i < 2) ? -12 : 12;
					faces[i].transform.DOMoveX(offsetX, moveTime).SetEase(Ease.InSine);
				}
				picture.transform.DOScale(0, moveTime).SetEase(Ease.InSine).OnComplete(DoAsk);
			}
		} else {
			canClick = true;
		}
	}
	
	void EndGameEffectDone(ParticleSystemEvent target) {
		Debug.Log("END GAME GOOD!");
		Die();
	}
}
