/*
 * Unity component whose only state is one public integer index.
 */
using UnityEngine;

public class EggController : MonoBehaviour {
    /// <summary>
    /// Being public, Unity serializes it and shows it in the Inspector.
    /// </summary>
    public int positionIndex;
}
