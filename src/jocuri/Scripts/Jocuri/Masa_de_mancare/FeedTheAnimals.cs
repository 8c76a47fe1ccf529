/*
 * Runs a two-level feeding game with three animal slots. Each slot's bubble asks for a count of
 * one food, and clicking the matching food button flies that food into the animal. DoAsk sets up
 * one request and animates the animal and bubble in. FoodButtonClicked checks each click and
 * chains the flight, eating and next-step tweens, and ResetGame drops the animals before level 1.
 * Each level is six requests: the first three bring a newly chosen animal into slots 0, 1 and 2,
 * and the last three ask those same animals again. canClick gates input while tweens run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using UnityEngine.Events;

public class FeedTheAnimals : CustomMainGameScript
{
    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;
    public AudioClip _eatingFXClip;
    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner bigEffect;
    public ParticleSystemCleaner endGameEffect;
    /// <summary>
    /// Duration in seconds of the slide, bubble-scale and flight tweens; the flying food grows in
    /// half this time.
    /// </summary>
    public float moveTime = 0.7f;

    /// <summary>
    /// Animal slots, indexed by animalIndex, which wraps at 3, so at least three are expected. Each
    /// slot's children are animal variants, and the variant index decides which food is asked.
    /// </summary>
    public ObjectSequence[] animals;
    public ObjectSequence[] bubbles;
    public GameObject[] foodButtons;
    public Transform[] flyingFoods;
    
    /// <summary>
    /// 0 for the first level and 1 for the second; reaching 2 ends the game.
    /// </summary>
    private int level;
    private int animalIndex;
    /// <summary>
    /// How many items of foodName must be fed before the request is done, counted against
    /// foodEaten.
    /// </summary>
    private int foodNumberAsked;
    private string foodName;
    private int foodTypeIndex;
    private int foodEaten;
    /// <summary>
    /// True only while a request waits for input. Cleared on a correct click until that food's
    /// flight has finished.
    /// </summary>
    private bool canClick;
    /// <summary>
    /// Completed requests in the current level, 0 to 5. Below 3, DoAsk brings in a new animal; from
    /// 3 on, it reuses the one already in the slot.
    /// </summary>
    private int askePerLevel;
    private int toAskPerLevel = 6;

    private Randomizer rndAnimal;
    private Randomizer rndAnimalForLevel2;
    private Vector3[] animalOriginalPositions;
    private Vector3[] flyingFoodOriginalPositions;
    /// <summary>
    /// Wrong buttons clicked during the current item, ignored so a repeated wrong click gives no
    /// second bad sound. Renewed after each item eaten and each new request.
    /// </summary>
    private List<GameObject> alreadyClicked;
    /// <summary>
    /// Animal variant indexes chosen during level 0; level 1 draws only from these.
    /// </summary>
    private List<int> usedAnimalIndexes;
    private float foodPosY;

    private SoundManager _sManager;
    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    private SoundClip _eatingFXSoundclip;

    // Use this for initialization
    private void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");
        _eatingFXSoundclip = _sManager.addSound(_eatingFXClip, "SFX");

        // Draws variant indexes from the children of the first slot, so every slot must hold its
        // variants in the same order.
        rndAnimal = new Randomizer(animals[0].children, true);

        foreach (GameObject go in foodButtons)
        {
            // Every food button reports to FoodButtonClicked, and which food it is comes from its
            // name.
            MouseEventSystem foodEvent = go.AddComponent<MouseEventSystem>();
            foodEvent.MouseEvent += FoodButtonClicked;
        }

        // Starting positions are cached so flying food can be sent back after each bite or reset.
        flyingFoodOriginalPositions = new Vector3[flyingFoods.Length];
        for (int i = 0; i < flyingFoods.Length; ++i)
        {
            flyingFoodOriginalPositions[i] = flyingFoods[i].transform.position;
        }

        animalOriginalPositions = new Vector3[animals.Length];
        for (int i = 0; i < animals.Length; ++i)
        {
            animalOriginalPositions[i] = animals[i].transform.position;
            // Animals start below the screen at y -10 and slide to their cached position when
            // their first request begins.
            animals[i].transform.position = new Vector3(animals[i].transform.position.x, -10.0f, animals[i].transform.position.z);
        }

        foodPosY = -9999;

        animalIndex = 0;

        usedAnimalIndexes = new List<int>();
        DoAsk();
    }

    private void DoAsk()
    {
        // Each request starts with no food eaten, no wrong clicks remembered and every flying food
        // back at its start.
        alreadyClicked = new List<GameObject>();
        foodEaten = 0;

        StartCoroutine(ResetFlyingFoods());
        int askedAnimalIndex;

        // Requests 0 to 2 of a level pick a new variant for the slot; requests 3 to 5 keep the
        // variant the slot already shows.
        if (askePerLevel < 3)
        {
            if (level == 0)
            {
                // Keeps drawing until it gets an unused variant, treating variants 2 and 3 as
                // exclusive. For example, with 0 and 2 used, a draw of 3 is rejected like a used
                // one.
                do
                {
                    askedAnimalIndex = rndAnimal.getRandom(false);
                    
                    if(askedAnimalIndex == 2)
                    {
                        if(usedAnimalIndexes.Contains(3))
                        {
                            continue;
                        }
                    }
                    if (askedAnimalIndex == 3){
                        if (usedAnimalIndexes.Contains(2)) {
                            continue;
                        }
                    }
                    if(!usedAnimalIndexes.Contains(askedAnimalIndex))
                    {
                        break;
                    }

                } while (true);
                usedAnimalIndexes.Add(askedAnimalIndex);
            }
            else
            {
                // getRandom gives a position in usedAnimalIndexes, so level 1 only asks for
                // animals already met in level 0.
                askedAnimalIndex = usedAnimalIndexes[rndAnimalForLevel2.getRandom(false)];
            }
            animals[animalIndex].setCurrentChildIndex(askedAnimalIndex);
        }else
        {
            // Reuses the slot's current variant and turns its Animator back on if it had been
            // disabled.
            askedAnimalIndex = (int)animals[animalIndex].CurrentChildIndex;
           
            ResetAnimator(animalIndex);
        }

        // Variant 0 wants food type 2, variant 1 type 1, and any other variant type 0. The same
        // index selects the bubble child and the flying food.
        if (askedAnimalIndex == 0)
        {
            foodTypeIndex = 2;
        }
        else if (askedAnimalIndex == 1)
        {
            foodTypeIndex = 1;
        }
        else
        {
            foodTypeIndex = 0;
        }

        bubbles[animalIndex].setCurrentChildIndex(foodTypeIndex);
        ObjectSequence foodSequence = bubbles[animalIndex].CurrentChild.GetComponent<ObjectSequence>();

        // Inside the chosen bubble, child 0 is used on level 0 and child 1 on level 1.
        if (level == 0) {
            foodSequence.setCurrentChildIndex(0);
        } else {
            foodSequence.setCurrentChildIndex(1);
        }

        var foods = TransformExtension.GetChildrenAsGameObjects(foodSequence.CurrentChild.transform);

        // A one-item request lowers the first icon to y 0.33 further below, so it is put back at
        // 0.95 before the bubble is reused.
        var positionOneFood = foods[0].transform.localPosition;
        if (positionOneFood.y != 0.95f)
        {
            foods[0].transform.localPosition = new Vector3(positionOneFood.x, 0.95f, positionOneFood.z);
        }

        // The int overload excludes the upper bound, so with three icons the count is 1, 2 or 3,
        // and exactly that many icons are shown.
        foodNumberAsked = Random.Range(1, foods.Length + 1);
        
        for (int i = 0; i < foods.Length; ++i)
        {
            if (i < foodNumberAsked)
            {
                foods[i].SetActive(true);
            }
            else
            {
                foods[i].SetActive(false);
            }
        }

        if (foodNumberAsked == 1)
        {
            positionOneFood = foods[0].transform.localPosition;
            foods[0].transform.localPosition = new Vector3(positionOneFood.x, 0.33f, positionOneFood.z);
        }


        // Clicked button names are lowercased and compared with this name, so bubble children must
        // be named in lower case.
        foodName = bubbles[animalIndex].CurrentChild.name;


        Debug.Log("Asking for " + foodNumberAsked + " " + foodName);

        

        // A new animal first slides to its place before the bubble grows; a returning animal needs
        // only the bubble. Input opens once the bubble has finished scaling.
        if (askePerLevel < 3)
        {
            animals[animalIndex].transform.DOMove(animalOriginalPositions[animalIndex], moveTime).SetEase(Ease.Linear).OnComplete(delegate {
                
                bubbles[animalIndex].transform.DOScale(1, moveTime).SetEase(Ease.OutBack).OnComplete(delegate {
                    
                    canClick = true;
                });
            });
        }
        else
        {
            bubbles[animalIndex].transform.DOScale(1, moveTime).SetEase(Ease.OutBack).OnComplete(delegate {
                
                canClick = true;
            });
        }

    }
    
    

    /// <summary>
    /// Ignores anything but clicks, clicks during animations and buttons already marked wrong for
    /// this item.
    /// </summary>
    private void FoodButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            if (canClick)
            {
                if (!alreadyClicked.Contains(target))
                {

                    if (target.name.ToLower() == foodName)
                    {
                        // Locks input for the whole flight, so a second correct click cannot
                        // launch another food.
                        canClick = false;
                        Debug.Log("Good click!");
                        _goodFXSoundclip.Play();
                    
                        Instantiate(bigEffect, target.transform.position, Quaternion.identity);
                        if (!flyingFoods[foodTypeIndex].gameObject.activeSelf)
                            flyingFoods[foodTypeIndex].gameObject.SetActive(true);

                        // The requested food grows in, flies to the animal, triggers its eat
                        // animation, hides, and then counts as one item eaten.
                        flyingFoods[foodTypeIndex].DOScale(1, moveTime / 2).SetEase(Ease.Linear).OnComplete(delegate {
                            flyingFoods[foodTypeIndex].DOMove(animals[animalIndex].transform.position, moveTime).SetEase(Ease.InOutQuad).OnComplete(delegate {
                                animals[animalIndex].CurrentChild.GetComponent<Animator>().Play("eat");
                                flyingFoods[foodTypeIndex].gameObject.SetActive(false);
                                _eatingFXSoundclip.Play();
                                foodEaten++;

                                if (foodEaten >= foodNumberAsked)
                                {
                                    // Request finished: the bubble shrinks, then the next slot is
                                    // chosen (0, 1, 2, then back to 0) and the request count
                                    // rises.
                                    bubbles[animalIndex].transform.DOScale(0, moveTime).SetEase(Ease.OutBack).OnComplete(delegate {
                                        animalIndex++;

                                        if (animalIndex >= 3)
                                        {
                                            animalIndex = 0;
                                        }

                                        askePerLevel++;

                                        // After the sixth request of level 0 the game resets for
                                        // level 1. After the sixth of level 1, the end effect
                                        // plays and its completion ends the game.
                                        if (askePerLevel >= toAskPerLevel)
                                        {
                                            level++;

                                            if (level >= 2)
                                            {
                                                //aici se termina jocul
                                                _endGameFXSoundclip.Play();
                                                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
                                            }
                                            else
                                            {
                                                animalIndex = 0;
                                                askePerLevel = 0;
                                                ResetGame();
                                            }
                                        }
                                        else
                                        {
                                            DoAsk();
                                        }
                                    });
                                }
                                else
                                {
                                    // Items are still due, so the food returns to its start at
                                    // scale 0 and input reopens. Example: asked for 3, after the
                                    // first bite foodEaten is 1 and the player clicks again.
                                    flyingFoods[foodTypeIndex].transform.position = flyingFoodOriginalPositions[foodTypeIndex];

                                    flyingFoods[foodTypeIndex].DOScale(0, 0.001f).SetEase(Ease.Linear).OnComplete(delegate {
                                        flyingFoods[foodTypeIndex].gameObject.SetActive(true);
                                    });

                                    alreadyClicked = new List<GameObject>();
                                    canClick = true;
                                }
                            });
                        });
                    }
                    else
                    {
                        Debug.Log("Bad click!");
                        _badFXSoundclip.Play();

                        // Remembered so this wrong button stays silent until the next item.
                        alreadyClicked.Add(target);
                    }
                }
            }
        }
    }

    private void ResetGame()
    {
        // Level 1 draws from the variants used in level 0.
        rndAnimalForLevel2 = new Randomizer(usedAnimalIndexes, true);

        StartCoroutine(ResetFlyingFoods());

        for (int i = 0; i < animals.Length; ++i)
        {
            // Every animal drops off screen so each slides in again. DoAsk runs after moveTime,
            // once this drop has finished.
            animals[i].transform.DOMoveY(-10, moveTime).SetEase(Ease.Linear);
            ResetAnimator(i);
        }

        Invoke("DoAsk", moveTime);
    }

    /// <summary>
    /// Puts every flying food back at its start, shrunk to zero but active, so the next correct
    /// click scales it up from nothing.
    /// </summary>
    private IEnumerator ResetFlyingFoods()
    {
        for (int i = 0; i < flyingFoods.Length; ++i)
        {
            flyingFoods[i].transform.DOKill(false);
            flyingFoods[i].transform.position = flyingFoodOriginalPositions[i];
            flyingFoods[i].DOScale(0, 0.001f).SetEase(Ease.Linear).OnComplete(delegate {
                flyingFoods[i].gameObject.SetActive(true);
            });
            // Waits just past the 0.001 second shrink before handling the next food.
            yield return new WaitForSeconds(0.0011f);
        }
    }

    private void ResetAnimator(int i)
    {
        // Turns the Animator of the slot's current variant back on when it is switched off.
        Animator anim = animals[i].CurrentChild.GetComponent<Animator>();
            
        if (!anim.enabled)
        {
            anim.enabled = true;
        }
    }

    /// <summary>
    /// Called when the end-of-game particle effect finishes; hands control to Die.
    /// </summary>
    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }

}
