using UnityEngine;

/// <summary>A level of VegetablePlaceSelectGame: the places in the basket and beside it.</summary>
public class VegetableLevel : MonoBehaviour
{
    public Transform[] InsideBoxTransforms;
    public Transform[] OutsideBoxTransforms;
}
