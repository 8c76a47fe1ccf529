////////////////////////////////////////////////////////////////////////////
// OBJECTS CLICK
////////////////////////////////////////////////////////////////////////////

using UnityEngine;
using EduUtils.GameUtil;
using EduUtils.Visual;
using DG.Tweening;
using EduUtils.Events;
using System.Collections;
using System.Collections.Generic;
using EduUtils.Sound;

/// <summary>
/// Shows a target face while balloons with random colors and faces rise from spawn points; clicking
/// a balloon with the target face counts it, and any other balloon pops. After baloonsToPopPerFace
/// matches the face changes, and once the face randomizer has no faces left the game stops spawning
/// and calls Die after the end effect.
/// </summary>
public class FloatingBaloons : CustomMainGameScript {
	
	public AudioClip[] _clips;
	public AudioClip _goodFXClip;
	public AudioClip _good2FXClip;
	public AudioClip _endGameFXClip;
	public AudioClip _popFXClip;

	public float baloonEndPointY = 9f;
	public float moveTimeMin = 3f;
	public float moveTimeMax = 6f;
	public float spawnTimeMin = 0.5f;
	public float spawnTimeMax = 2f;
	public int	baloonsToPopPerFace = 5;

	public ParticleSystemCleaner goodEffect;
	public ParticleSystemCleaner bigGoodEffect;
	public ParticleSystemCleaner endGameEffect;

	// SPAW POINTS
	public Transform[] spawnPoints;

	// FACES
	public ObjectSequence askedFace;

	// PREFABS
	public GameObject baloonPrefab;

	// PARTICLES
	public GameObject[] baloonPopEffects;
	/// <summary>
	/// Off until the face has finished growing and while the face is being swapped.
	/// </summary>
	private bool canClick = false;

	private Randomizer rndFace;
	private Randomizer rndSpawnPoint;
	private Randomizer rndBaloonFace;
	private Randomizer rndBaloonColor;

	private int currentFaceIndex;
	private int ballonsPoped;
	/// <summary>
	/// Shared counter raised for every sprite placed, so later balloons draw above earlier ones.
	/// </summary>
	private int orderInLayer = 1;


	private IEnumerator spawnBaloonCoroutine;
	private List<GameObject> spawnBaloonList;

	SoundManager _sManager;	
	List<SoundClip> _soundClips;
	SoundClip _goodFXSoundclip;
	SoundClip _good2FXSoundclip;
	SoundClip _endGameFXSoundclip;
	SoundClip _popFXSoundclip;

	void Start(){

		SoundManager.reset();
		_sManager = SoundManager.getInstance();
		_soundClips = _sManager.addSounds(_clips, "VOICE");
		_goodFXSoundclip = _sManager.addSound(_goodFXClip,"SFX");
		_good2FXSoundclip = _sManager.addSound(_good2FXClip,"SFX");
		_endGameFXSoundclip = _sManager.addSound(_endGameFXClip,"SFX");
		_popFXSoundclip = _sManager.addSound(_popFXClip,"SFX");

		rndFace = new Randomizer(askedFace.children, true);
		rndBaloonFace = new Randomizer(askedFace.children, true);
		// Also draws over the face count; the result indexes both the color children and
		// baloonPopEffects.
		rndBaloonColor = new Randomizer(askedFace.children, true);
		rndSpawnPoint = new Randomizer(spawnPoints, true);

		// Starts hidden so DoAsk can grow it in.
		askedFace.transform.localScale = Vector3.zero;

		DoAsk();
	}


	private void DoAsk(){

		ballonsPoped = 0;

		spawnBaloonList = new List<GameObject>();

		currentFaceIndex = rndFace.getRandom();
		askedFace.setCurrentChildIndex(currentFaceIndex);

		// Clicking and spawning begin only after the face has grown; DoAsk runs once, and later
		// faces are swapped in BaloonClicked.
		askedFace.transform.DOScale(new Vector3(1f,1f,1f), 1F).SetEase(Ease.OutBack).OnComplete(
			delegate {
				canClick = true;

				spawnBaloonCoroutine = SpawnBaloonCoroutine(spawnTimeMin);
				StartCoroutine(spawnBaloonCoroutine);

			}
		);		
	}

	private IEnumerator SpawnBaloonCoroutine(float spawnTime) {
	  
		yield return new WaitForSeconds(spawnTime);

		// Relies on the prefab layout: child 0 holds the color sequence and child 1 the face
		// sequence.
		GameObject baloon = Instantiate(baloonPrefab, spawnPoints[rndSpawnPoint.getRandom()].position, Quaternion.identity);
		

		ObjectSequence baloonObject = baloon.transform.GetChild(0).gameObject.GetComponent<ObjectSequence>();
		baloonObject.setCurrentChildIndex(rndBaloonColor.getRandom());

		orderInLayer ++;
		// The first balloon gets body order 2 and face order 3, the next 4 and 5, keeping each
		// face above its body.
		baloonObject.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = orderInLayer;



		ObjectSequence baloonFace = baloon.transform.GetChild(1).gameObject.GetComponent<ObjectSequence>();
		 

		// About half the balloons carry the target face; the rest draw a random face, which can
		// also be the target.
		if(Random.Range(0f, 1f) > 0.5){
			baloonFace.setCurrentChildIndex(currentFaceIndex);
		}else{
			baloonFace.setCurrentChildIndex(rndBaloonFace.getRandom());
		}
		 

		orderInLayer ++;
		baloonFace.CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = orderInLayer;


		baloon.gameObject.AddComponent<MouseEventSystem>().MouseEvent += BaloonClicked;

		 
		spawnBaloonList.Add(baloon);

		float moveTime = Random.Range(moveTimeMin, moveTimeMax);

		// A balloon that reaches the top unclicked is dropped from the list and destroyed.
		baloon.transform.DOMoveY(baloonEndPointY, moveTime).SetEase(Ease.Linear).OnComplete(
			delegate {

				if(spawnBaloonList.Contains(baloon)){
					spawnBaloonList.Remove(baloon);
				}


				Destroy(baloon);
			}
		);



		float nextSpawnTime = Random.Range(spawnTimeMin, spawnTimeMax);

		// Reschedules itself after a random delay between spawnTimeMin and spawnTimeMax, keeping
		// the latest run in the field so EndGame can stop it; spawning goes on across face
		// changes.
		spawnBaloonCoroutine = SpawnBaloonCoroutine(nextSpawnTime);
		StartCoroutine(spawnBaloonCoroutine);
	}

	private void BaloonClicked(GameObject target, MouseEventType type) {

		if(type == MouseEventType.CLICK && canClick){


			// Kills the rise tween so its completion cannot destroy the balloon during the click
			// animation.
			target.transform.DOKill();

			if(target.transform.GetChild(1).gameObject.GetComponent<ObjectSequence>().CurrentChildIndex == currentFaceIndex){

				_goodFXSoundclip.Play();
				Instantiate(goodEffect, target.transform.position, Quaternion.identity);

				Debug.Log("Good click!");

				target.transform.DOMoveY(baloonEndPointY, 0.5f).SetEase(Ease.OutBack).OnComplete(
					delegate {


						if(spawnBaloonList.Contains(target)){
							spawnBaloonList.Remove(target);
						}

						Destroy(target);

						// A match counts only once its fly-up has finished.
						ballonsPoped ++;

						if(ballonsPoped == baloonsToPopPerFace){

							// With no faces left this was the last face, so the game ends instead
							// of swapping faces.
							if(!rndFace.randomRule.hasNumbersLeft()){
								EndGame();
							}else{
								canClick = false;

								Instantiate(bigGoodEffect, askedFace.transform.position, Quaternion.identity);

								_good2FXSoundclip.Play();

								askedFace.transform.DOScale(Vector3.zero, 1F).SetEase(Ease.OutBack).OnComplete(
									
									delegate {
										ballonsPoped = 0;
										currentFaceIndex = rndFace.getRandom();
										askedFace.setCurrentChildIndex(currentFaceIndex);


										askedFace.transform.DOScale(new Vector3(1f,1f,1f), 1F).SetEase(Ease.OutBack).OnComplete(
											delegate {
												canClick = true;
											}
										);
									}	
								);
							}						
						}
					}
				);

			}else{

				Debug.Log("Bad click!");

				_popFXSoundclip.Play();
				ObjectSequence baloonObject = target.transform.GetChild(0).gameObject.GetComponent<ObjectSequence>();
				// The pop effect is chosen by the balloon's color index.
				Instantiate(baloonPopEffects[(int)baloonObject.CurrentChildIndex], target.transform.position, Quaternion.identity);
				if(spawnBaloonList.Contains(target)){
					spawnBaloonList.Remove(target);
				}
				Destroy(target);
			}
		}

	}

	private void EndGame(){
		canClick = false;

		StopCoroutine(spawnBaloonCoroutine);

		// Balloons still on screen are frozen in place; the null check skips entries whose objects
		// are already destroyed.
		foreach (GameObject obj in spawnBaloonList) {
			if(obj != null){
				obj.transform.DOKill();
			}
		}
		 
		_endGameFXSoundclip.Play();
		// Die is called only when this effect reports it is done.
		Instantiate(endGameEffect,new Vector3(),Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
	}

	private void EndGameEffectDone(ParticleSystemEvent target){
		Debug.Log("END GAME GOOD!");
		Die();

	}
}
