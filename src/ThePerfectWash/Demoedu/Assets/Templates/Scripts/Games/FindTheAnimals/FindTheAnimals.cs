////////////////////////////////////////////////////////////////////////////
// FIND THE ANIMALS
////////////////////////////////////////////////////////////////////////////

using UnityEngine;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Math;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Sound;
using System.Collections.Generic;
using System.Collections;
using EduUtils.Util;
/// <summary>
/// Runs a matching game in which one of two scene sets is chosen and several animal shadows appear;
/// each round a voice names one animal while its shadow blinks, and the player picks it from the
/// right-side slots, after which it flies onto its shadow. Rounds chain through DoAsk, StartRound,
/// RightSideAnimalClicked and GoodEffectDone until animalsToAsk rounds are answered, then the end
/// effect leads to Die.
/// </summary>
public class FindTheAnimals : CustomMainGameScript {

	public AudioClip[] _clips;
	public AudioClip _goodFXClip;
	public AudioClip _endGameFXClip;
	public AudioClip _badFXClip;

	public int animalsToAsk = 6;
	public float moveTime = 1F;
	public float animalShadowBlinkTime = 0.2f;

	public ParticleSystemCleaner goodFirstEffect;
	public ParticleSystemCleaner goodEffect;
	public ParticleSystemCleaner badEffect;
	public ParticleSystemCleaner endGameEffect;

	public GameObject[] sets;
	public MultiDimensionalGameObjectArray[] animals;
	public MultiDimensionalGameObjectArray[] animalShadows;
	public ObjectSequence[] rightSideAnimals;

	public GameObject relistenButton;

	/// <summary>
	/// X position the right-side slots are parked at while hidden; their y and z keep the recorded
	/// values.
	/// </summary>
	public float rightSideAnimalsOutsidePosX;

	public Color fadeColor;


	private bool canClick = false;

	private Randomizer rndAnimal;
	private Randomizer rndSelectedAnimal;
	private Randomizer rndBadSelectedAnimal;

	/// <summary>
	/// Slot in rightSideAnimals that holds the correct animal this round.
	/// </summary>
	private int goodRightAnimalIndex;
	
	private int animalsAsked = 0;
	private int setIndex;
	/// <summary>
	/// Position inside selectedAnimalIndexes, not a child index;
	/// selectedAnimalIndexes[currentAnimalIndex] gives the child index used for animals,
	/// animalShadows, slot children and _soundClips alike.
	/// </summary>
	private int currentAnimalIndex;


	private Vector3[] rightSideAnimalOriginalPositions;
	private Vector3[] animalsOriginalScale;
	private List<int> selectedAnimalIndexes;

	private IEnumerator blinkAnimalShadowCoroutine;
	private List<ObjectSequence> alreadyClicked;

	SoundManager _sManager;
	List<SoundClip> _soundClips;
	SoundClip _goodFXSoundclip;
	SoundClip _endGameFXSoundclip;
	SoundClip _badFXSoundclip;

	void Start(){

		SoundManager.reset();
		_sManager = SoundManager.getInstance();
		// Voice clips are later indexed by animal child index, so _clips must follow the same
		// order as the animal children.
		_soundClips = _sManager.addSounds(_clips, "VOICE");
		_goodFXSoundclip = _sManager.addSound(_goodFXClip,"SFX");
		_endGameFXSoundclip = _sManager.addSound(_endGameFXClip,"SFX");
		_badFXSoundclip = _sManager.addSound(_badFXClip,"SFX");

		relistenButton.AddComponent<MouseEventSystem>().MouseEvent += RelistenButtonClicked;

        // Draws child indexes from the first slot's sequence, so every slot and set is expected to
        // share that child order.
        rndAnimal = new Randomizer(rightSideAnimals[0].children, true);

		rightSideAnimalOriginalPositions = new Vector3[rightSideAnimals.Length];

		int index;
		for (int i=0;i<rightSideAnimals.Length;i++) {
			rightSideAnimals[i].gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += RightSideAnimalClicked;
			rightSideAnimalOriginalPositions[i] = rightSideAnimals[i].transform.position;
			// Slots start offscreen; DoAsk slides them in from here.
			rightSideAnimals[i].transform.position = new Vector3(rightSideAnimalsOutsidePosX, rightSideAnimals[i].transform.position.y, rightSideAnimals[i].transform.position.z);
		}

		// Even chance of set 0 or set 1, so sets, animals and animalShadows need at least two
		// entries.
		setIndex = ( Random.Range(0f, 1f) < 0.5f) ? 0 : 1;

		animalsOriginalScale = new Vector3[ animalShadows[setIndex].elements.Length];
		for (int d = 0; d < animalShadows[setIndex].elements.Length; d++) {
			animalsOriginalScale[d] = animalShadows[setIndex][d].transform.localScale;
			// Each shadow's full size is kept and the shadow collapsed, so DoAsk can grow it in on
			// the first round.
			animalShadows[setIndex][d].transform.localScale = Vector3.zero;
		}

		selectedAnimalIndexes = new List<int>();

		// Each pick activates one shadow; with animalsToAsk = 6, six entries are stored.
		for (int i=0;i<animalsToAsk;i++) {
			index = rndAnimal.getRandom();
			animalShadows[setIndex][index].SetActive(true);
			selectedAnimalIndexes.Add(index);
		}


		// Both draw positions 0..Count-1 in selectedAnimalIndexes: one for the asked animal, the
		// other for distractors.
		rndSelectedAnimal = new Randomizer(0,selectedAnimalIndexes.Count-1, true);
		rndBadSelectedAnimal = new Randomizer(0,selectedAnimalIndexes.Count-1, true);

		sets[setIndex].SetActive(true);

		DoAsk();
	}

	private void DoAsk(){

		// Counted at the start of a round and compared in GoodEffectDone to decide whether another
		// round follows.
		animalsAsked++;

		alreadyClicked = new List<ObjectSequence>();

		currentAnimalIndex = rndSelectedAnimal.getRandom();
		// For example, with three slots a value of 2 puts the asked animal in the last slot and
		// distractors in slots 0 and 1.
		goodRightAnimalIndex = Random.Range(0, rightSideAnimals.Length);

		//controla que animales se están asiendo
		List<int> indexes = new List<int>();
		indexes.Add(currentAnimalIndex);


		// Slots hidden by an earlier click are reactivated here before being refilled.
		for (int i = 0; i < rightSideAnimals.Length; i++) {

			if (!rightSideAnimals[i].gameObject.activeSelf) {
				rightSideAnimals[i].gameObject.SetActive(true);
			}

			if (i == goodRightAnimalIndex) {
				rightSideAnimals[i].setCurrentChildIndex(selectedAnimalIndexes[currentAnimalIndex]);
			} else {
				int rndAnimalIndex;
				// Redraws until the position differs from the asked animal and from distractors
				// already placed, so this needs at least as many asked animals as slots.
				do{
					rndAnimalIndex =  rndBadSelectedAnimal.getRandom();
				} while(indexes.Contains(rndAnimalIndex));
				indexes.Add(rndAnimalIndex);

				rightSideAnimals[i].setCurrentChildIndex(selectedAnimalIndexes[rndAnimalIndex]);
		
			}
			// Every round the slots slide from wherever they are back to their recorded positions.
			rightSideAnimals[i].transform.DOMove(rightSideAnimalOriginalPositions[i],moveTime).SetEase(Ease.OutBack);
		
		}

		for (int i = 0; i < animalShadows[setIndex].elements.Length; i++) {
			// Only the first round starts from zero scale; later rounds tween to the size the
			// shadows already have.
			animalShadows[setIndex][i].transform.DOScale( animalsOriginalScale[i], moveTime).SetEase(Ease.Linear);
		}

		// The voice and clicks wait until the slide-in tweens have had moveTime to finish.
		Invoke("StartRound", moveTime);

	}

	private void StartRound () {

			// The first toggle comes after 0.1 seconds, then every animalShadowBlinkTime.
			blinkAnimalShadowCoroutine = BlinkAnimalShadowCoroutine(0.1f);
			StartCoroutine(blinkAnimalShadowCoroutine);

		Debug.Log("Animal asked: " + animals[setIndex][selectedAnimalIndexes[currentAnimalIndex]].name);
		_soundClips[selectedAnimalIndexes[currentAnimalIndex]].Play();
		canClick = true;
	}

	private IEnumerator BlinkAnimalShadowCoroutine(float spawnTime) {
	  
		yield return new WaitForSeconds(spawnTime);

		SpriteRenderer sr = animalShadows[setIndex][selectedAnimalIndexes[currentAnimalIndex]].GetComponent<SpriteRenderer>();
	   
		Color currentColor = sr.color;
		if(currentColor == Color.white){
			currentColor = fadeColor;
		}else{
			currentColor = Color.white;
		}
		sr.color = currentColor;
		
		// Each step schedules the next and stores it in the field, so StopCoroutine with the field
		// stops the pending step.
		blinkAnimalShadowCoroutine = BlinkAnimalShadowCoroutine(animalShadowBlinkTime);
		StartCoroutine(blinkAnimalShadowCoroutine);
	}


    private void RightSideAnimalClicked(ObjectSequence target, MouseEventType type) {

		// Ignores slots already tried this round and any click while no round is open.
		if(type == MouseEventType.CLICK && canClick && !alreadyClicked.Contains(target)){

			// The right answer is found by comparing child names, ignoring case, with the asked
			// animal in the chosen set.
			if ( target.CurrentChild.name.ToLower() == animals[setIndex][selectedAnimalIndexes[currentAnimalIndex]].name.ToLower()) {
				canClick = false;

				StopCoroutine(blinkAnimalShadowCoroutine);
				// Sets the shadow back to white in case the blink left it faded.
				animalShadows[setIndex][selectedAnimalIndexes[currentAnimalIndex]].GetComponent<SpriteRenderer>().color = Color.white;


				Debug.Log("Good click!");
				_goodFXSoundclip.Play();
				Instantiate(goodEffect, target.transform.position, Quaternion.identity);

				// Saved so the slot child can return to its own size after being scaled to the
				// shadow.
				Vector3 originalTargetScale = target.CurrentChild.transform.localScale;
				target.CurrentChild.transform.DOScale( animalShadows[setIndex][selectedAnimalIndexes[currentAnimalIndex]].transform.localScale, moveTime).SetEase(Ease.OutBack);

				target.transform.DOMove( animalShadows[setIndex][selectedAnimalIndexes[currentAnimalIndex]].transform.position, moveTime).SetEase(Ease.OutBack).OnComplete(
					delegate {
						// The slot is hidden and its child reset before the set's own animal is
						// shown over the shadow.
						target.gameObject.SetActive(false);
						

						target.CurrentChild.transform.localScale = originalTargetScale;
						animals[setIndex][selectedAnimalIndexes[currentAnimalIndex]].SetActive(true);
						// The next step waits until this effect reports it is done.
						Instantiate(goodFirstEffect, animalShadows[setIndex][selectedAnimalIndexes[currentAnimalIndex]].transform.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;
					}
				 );



			}else{
				Debug.Log("Bad click!");
				_badFXSoundclip.Play();
				// A wrong slot stays hidden for the rest of the round; DoAsk reactivates it.
				alreadyClicked.Add(target);
				Instantiate(badEffect,target.transform.position, Quaternion.identity);
				target.gameObject.SetActive(false);
			}
		}
	}

	private void GoodEffectDone(ParticleSystemEvent target){

		
		// With animalsToAsk = 6, the end effect plays after the sixth asked animal is placed.
		if (animalsAsked >=  animalsToAsk) {
			_endGameFXSoundclip.Play();
			Instantiate(endGameEffect,new Vector3(),Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
		}else{
			for(int i=0;i<rightSideAnimals.Length;i++){
				Vector3 pos = new Vector3(rightSideAnimalsOutsidePosX, rightSideAnimalOriginalPositions[i].y, rightSideAnimalOriginalPositions[i].z);
				rightSideAnimals[i].transform.DOMove(pos, moveTime).SetEase(Ease.OutBack);
			}
			// The extra 0.01 seconds lets the slide-out tweens finish before DoAsk starts new
			// tweens on the same transforms.
			Invoke("DoAsk", moveTime+.01f);
		}


	}

	private void EndGameEffectDone(ParticleSystemEvent target){
		Debug.Log("END GAME GOOD!");
		Die();
	}

	private void RelistenButtonClicked(GameObject target, MouseEventType type) {

		// Replays the current voice only while a round is open and that clip is not already
		// playing.
		if(type == MouseEventType.CLICK && canClick && !_sManager.IsPlaying(_soundClips[selectedAnimalIndexes[currentAnimalIndex]])){
			_soundClips[selectedAnimalIndexes[currentAnimalIndex]].Play();
		}

	}
}
