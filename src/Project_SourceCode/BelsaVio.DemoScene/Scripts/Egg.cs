/*
 * Represents one playable egg as an ObjectSequence whose children are egg variants, each of which
 * is itself a sequence of states. Init picks the variant, shows its half state at index 2 with the
 * lower shape, and starts listening for clicks. MakeFull switches the variant to state 0, and
 * RemoveEvents stops clicks until the next Init.
 */
using UnityEngine;
using EduUtils.Visual;
using EduUtils.Events;
using System;

public class Egg : ObjectSequence
{
    [SerializeField] private ObjectSequence[] eggs;
    [SerializeField] private GameObject select;
    
    public event Action<Egg> EggClick;

    private ObjectSequence currentEgg;
    private readonly int halfIndex = 2;
    private bool clickable = true;

    public void Init(int eggIndex, int level, Sprite shapeDownSprite)
    {
        this.clickable = true;
        Deselect();
        this.setCurrentChildIndex(eggIndex);
        // Keeps the chosen variant; its child 2 is the half state, and child 1 holds the half-egg
        // sprite and transform that the game reads and moves to.
        currentEgg = (ObjectSequence)SavedComponents[(int)CurrentChildIndex];
        currentEgg.setCurrentChildIndex(halfIndex);
        SpriteRenderer sr = currentEgg.CurrentChild.transform.GetChild(0).GetComponent<SpriteRenderer>();
        sr.sprite = shapeDownSprite;
        // The lower shape is only visible from level 2 on.
        sr.gameObject.SetActive(level > 1);

        // RemoveEvents destroys this component after a match, so each Init adds a new one.
        gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += HandleEggClick;
    }

    public void Select()
    {
        select.SetActive(true);
    }

    public void Deselect()
    {
        select.SetActive(false);
    }

    public void RemoveEvents()
    {
        Deselect();
        Destroy(GetComponent<SequenceMouseEvent>());
    }

    public void MakeFull(Sprite upSprite, int level)
    {
        // Switches the variant to its full state; the next line then reads the new state's shape
        // child.
        SavedComponents[(int)CurrentChildIndex].GetComponent<ObjectSequence>().setCurrentChildIndex(0);
        GameObject shape = currentEgg.CurrentChild.transform.GetChild(0).gameObject;
        shape.SetActive(level > 1);
        shape.GetComponent<SpriteRenderer>().sprite = upSprite;
    }

    public Transform GetHalfEggTransform()
    {
        return SavedComponents[(int)CurrentChildIndex].GetComponent<ObjectSequence>().children[1].transform;
    }

    public Sprite GetEggSprite()
    {
        return SavedComponents[(int)CurrentChildIndex].GetComponent<ObjectSequence>().children[1].GetComponent<SpriteRenderer>().sprite;
    }

    public Sprite GetEggShapeSprite()
    {
        // Refreshes currentEgg from the current child index before reading the shape in the state
        // that is showing now.
        currentEgg = (ObjectSequence)SavedComponents[(int)CurrentChildIndex];
        return currentEgg.CurrentChild.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
    }
    
    private void HandleEggClick(ObjectSequence target , MouseEventType type)
    {
        if(type == MouseEventType.OnClick  && clickable)
        {
            EggClick?.Invoke(this);
        }
    }

}
