/*
 * Runs a matching game in two levels: the player selects a chicken and an egg, and a match moves
 * the chicken's half egg onto the egg and completes it. StartLevel shuffles the chicken positions
 * and gives every egg and chicken a random pairing. Clicks from both sides go through
 * HandleSelection and then CheckSelection, which compares the two. In level 1 only the egg sprite
 * has to match. In level 2 the shape half must match as well. When every chicken is matched, a
 * fade screen hides the scene, then starts level 2 on HIDDENALL and allows clicks again on
 * INVISIBLE. After level 2 the end effect plays and Die is called.
 */
using System;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Extensions;
using EduUtils.GameUtil;
using EduUtils.Sound;
using DG.Tweening;
using UnityEngine;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using EduUtils.Visual.Text;
using EduUtils.Common;


// Chicken Eggs Match Phonics

public class ChickenEggsMatch : CustomMainGameScript
{
    
    // Some vars that are easy to access
    
    [SerializeField] private AudioClip badSFX;
    [SerializeField] private AudioClip goodSFX;

    // Win effect.
    public AudioClip _endGameFXClip;
    
    [SerializeField] private ParticleSystemCleaner starsFX;

    public ParticleSystemCleaner endGameEffect;

    // Chickens, half eggs and shapes

    [SerializeField] private GameObject[] chickens;
    [SerializeField] private GameObject chickenHalfEggPrefab;
    [SerializeField] private Sprite[] shapesUp;
    [SerializeField] private Sprite[] shapesDown;
    [SerializeField] private Sprite[] shapesFull;
    [SerializeField] private Sprite[] eggSprites;

    [SerializeField] private Egg[] eggs; // Containing the real eggs we can play with
   
    /// <summary>
    /// The current selection on each side; CheckSelection acts only once both are set, and every
    /// resolved attempt clears both.
    /// </summary>
    private GameObject clickedChicken;
    private Egg clickedHalfEgg;
    private int currentLevel = 1;
    private int matches;
    private FadeScreen fsScreen;
    /// <summary>
    /// Turned off while a matched half egg moves, and kept off through the level change until the
    /// fade screen reports INVISIBLE.
    /// </summary>
    private bool canClick = true;

    private SoundManager soundManager;
    private SoundClip goodSFXclip;
    private SoundClip badSFXclip;
    private SoundClip _endGameFXSoundclip;

    private void Start()
    {
        SetupSoundManager();
        SetupFadeScreen();
        StartLevel(1);
    }

    private void SetupSoundManager()
    {
        SoundManager.reset();
        soundManager = SoundManager.getInstance();

        goodSFXclip = soundManager.addSound(goodSFX, "SFX");
        badSFXclip = soundManager.addSound(badSFX, "SFX");
        _endGameFXSoundclip = soundManager.addSound(_endGameFXClip, "SFX");
    }

    private void SetupFadeScreen()
    {
        fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "c4foreground9");
        fsScreen.FadeEvent += HandleFadeScreen;
    }

    private void HandleFadeScreen(FadeScreen target, FadeState state)
    {
        // HIDDENALL is when the screen is fully covered, so level 2 is built out of view.
        if (state == FadeState.HIDDENALL)
        {
            StartLevel(2);
        }
        else if (state == FadeState.INVISIBLE)
        {
            canClick = true;
        }
    }

    private void StartLevel(int level)
    {
        currentLevel = level;

        // Level 1 draws egg indices from a randomizer built from the eggs array, and level 2 from
        // the range 0 to 1.
        Randomizer rndEgg = level == 1 ? new Randomizer(eggs) : new Randomizer(0, 1);
        Randomizer rndHalfShape = new Randomizer(eggs);
        
        Vector3[] chickenPos = new Vector3[chickens.Length];
        for (int i = 0; i < chickens.Length; i++)
        {
            chickenPos[i] = chickens[i].transform.position;
        }
        // Shuffles the scene-placed chicken positions, so chicken i lands in a random slot while
        // still pairing with egg i.
        ArrayUtils.randomize(ref chickenPos);
        
        var keys = new List<string>();
        for (int i = 0; i < eggs.Length; i++)
        {
            int index;
            int shapeIndex;
            string key;
            Sprite shapeDownSprite;

            var egg = eggs[i];
            // The shape is fixed before the loop, so repeated draws only change the egg index
            // until the pair is new.
            shapeIndex = rndHalfShape.getRandom();
            do
            {
                index = rndEgg.getRandom();

                // half shape index
                shapeDownSprite = shapesDown[shapeIndex];
                // The key joins the egg index and the shape sprite name; for example, index 2 with
                // a sprite named down_star gives "2_down_star", and the loop rejects it if another
                // egg already has it.
                key = $"{index.ToString()}_{shapeDownSprite.name.ToString()}";
            } while (keys.Contains(key));

            keys.Add(key);
            egg.Init(index, level, shapeDownSprite);
            
            GameObject chicken = chickens[i];
            chicken.transform.position = chickenPos[i];
            // Child 0 of a chicken is its selection marker, which SelectChicken and
            // DeselectChicken toggle.
            chicken.transform.GetChild(0).gameObject.SetActive(false);
            
            // Safe to add again in level 2 because MoveComplete removes these handlers when level
            // 1 ends.
            egg.EggClick += HandleEggClick;
            // Level 1 matches destroyed each chicken's MouseEventSystem, so level 2 adds a fresh
            // one.
            chicken.AddComponent<MouseEventSystem>().MouseEvent += HandleChickenClick;
            SpawnChickenEggsHalf(index, i, level, shapeIndex);
        }
    }

    private void SpawnChickenEggsHalf(int index, int chickenIndex, int level, int shapeIndex)
    {
        // The half egg is added after the marker, which is why the helper getters read it as child
        // 1; the level 1 instance is destroyed in MoveComplete before level 2 spawns a new one.
        Transform halfEgg = Instantiate(chickenHalfEggPrefab.transform, chickens[chickenIndex].transform);
        halfEgg.gameObject.SetActive(true);
        float x = 0.2f;
        float y = 2f;
        halfEgg.localPosition = new Vector3(x, y, 0f);
        halfEgg.GetComponent<SpriteRenderer>().sprite = eggSprites[index];

        GameObject shape = halfEgg.transform.GetChild(0).gameObject;
        // The upper shape only appears from level 2 on, the same rule Egg.Init uses for the lower
        // shape.
        shape.SetActive(level > 1);
        if (level > 1)
        {
            shape.GetComponent<SpriteRenderer>().sprite = shapesUp[shapeIndex];
        }
    }

    private bool IsEggsColorMatch()
    {
        // Sprites are compared as references, so both sides must use the same sprite asset.
        bool isColorMatch = clickedHalfEgg.GetEggSprite() == GetChickenHalfEggSprite();
        if (currentLevel > 1)
        {
            // Compares the part of each name after the first underscore, ignoring case; for
            // example, Up_Star and down_star both give "star" and match.
            var chickenShape = GetChickenShapeSprite().name.ToLower().Split('_');
            var eggHalfShape = clickedHalfEgg.GetEggShapeSprite().name.ToLower().Split('_');
            if (chickenShape[1] != eggHalfShape[1])
            {
                isColorMatch = false;
            }
        }

        return isColorMatch;
    }

    private Sprite GetChickenShapeSprite()
    {
        var spriteRenderer = clickedChicken.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        return spriteRenderer.sprite;
    }

    private Sprite GetChickenHalfEggSprite()
    {
        var spriteRenderer = clickedChicken.transform.GetChild(1).GetComponent<SpriteRenderer>();
        return spriteRenderer.sprite;
    }

    private Sprite GetChickeFullShapeSprite()
    {
        var spriteRenderer = clickedChicken.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        // shapesUp and shapesFull are read as parallel arrays, so the full shape sits at the same
        // index as the chicken's upper shape.
        var shapeIndex = Array.IndexOf(shapesUp, spriteRenderer.sprite);
        return shapesFull[shapeIndex];
    }

    private Transform GetChickenHalfTransform()
    {
        return clickedChicken.transform.GetChild(1);
    }
    
    private void SelectChicken(GameObject chicken)
    {
        chicken.transform.GetChild(0).gameObject.SetActive(true);
    }

    private void DeselectChicken(GameObject chicken)
    {
        chicken.transform.GetChild(0).gameObject.SetActive(false);
        clickedChicken = null;
    }

    /// <summary>
    /// For chickens, clickedItem refers to clickedChicken, and for eggs it refers to
    /// clickedHalfEgg, so one routine updates whichever side was clicked.
    /// </summary>
    private void HandleSelection<T>(T clickedObject, T[] objects, ref T clickedItem, Action<T> selectAction, Action<T> deselectAction)
    {
        if (clickedObject != null)
        {
            // Clicking the selected item again toggles it off; DeselectChicken already clears
            // clickedChicken, but the egg's Deselect does not, hence the explicit reset for Egg.
            if (clickedObject.Equals(clickedItem))
            {
                deselectAction(clickedItem);
                if (typeof(T) == typeof(Egg))
                {
                    clickedHalfEgg = null;
                }
                return;
            }

            // Turns off the highlight on every item on that side, so only one stays selected.
            foreach (var obj in objects)
            {
                deselectAction(obj);
            }
        }
        clickedItem = clickedObject;
        selectAction(clickedObject);

        CheckSelection();
    }

    private void HandleChickenClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.OnClick && canClick) {
            this.HandleSelection(target, chickens,
                ref clickedChicken,
                chicken => SelectChicken(chicken),
                chicken => DeselectChicken(chicken));
        }
        
    }

    private void HandleEggClick(Egg egg)
    {
        if (canClick)
        {
            this.HandleSelection(egg, eggs,
                ref clickedHalfEgg,
                e => { e.Select(); },
                e => { e.Deselect(); });
        }




    }

    private void CheckSelection()
    {
        if (clickedChicken != null && clickedHalfEgg != null)
        {

            if (IsEggsColorMatch())
            {
                Debug.Log("Good!");
                goodSFXclip.Play();
                matches++;
                MoveHalfEgg();
                // Removing the matched chicken's mouse component means it cannot be selected again
                // in this level.
                Destroy(clickedChicken.GetComponent<MouseEventSystem>());
                clickedHalfEgg.RemoveEvents();
            }
            else
            {
                badSFXclip.Play();
                Debug.Log("Bad!");
                // DeselectChicken also clears clickedChicken, so after a miss both sides start
                // empty.
                DeselectChicken(clickedChicken);
                clickedHalfEgg.Deselect();
                clickedHalfEgg = null;
            }
        }
    }

    private void MoveHalfEgg()
    {
        canClick = false;
        Transform halfEgg = clickedHalfEgg.GetHalfEggTransform();
        Transform t = GetChickenHalfTransform();

        // The chicken's half egg, not the egg, moves, and it travels over 0.5 s to the egg's half
        // position.
        t.DOMove(halfEgg.position, 0.5f).OnComplete(() => { MoveComplete(t); });
    }

    private void MoveComplete(Transform target)
    {
        Instantiate(starsFX, target.position, transform.rotation);
        // Called before the Destroy below, because it still reads the chicken's child 1 to find
        // the full shape.
        clickedHalfEgg.MakeFull(GetChickeFullShapeSprite(), currentLevel);
        Destroy(target.gameObject);

        DeselectChicken(clickedChicken);
        clickedHalfEgg = null;
        clickedChicken = null;
        
        // Each chicken can match only once per level, so reaching the chicken count means the
        // level is done.
        if (matches >= chickens.Length)
        {
            matches = 0;
            foreach (var egg in eggs)
            {
                // Unsubscribed so that StartLevel(2) adds each egg handler only once.
                egg.EggClick -= HandleEggClick;
            }

            // canClick stays false here: the end path never re-enables it, and the fade path waits
            // for the INVISIBLE event.
            if (currentLevel >= 2)
            {
                Debug.Log("END GAME GOOD!");
                _endGameFXSoundclip.Play();
                Instantiate(endGameEffect, Vector3.zero, Quaternion.identity)
                    .ParticleSystemDone += EndGameEffectDone;
            }
            else
                fsScreen.FadeInOut(0.7f, 0.5f);
        }
        else
        {
            // else I can continue to play. 
            canClick = true;
        }
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Die();
    }
}
