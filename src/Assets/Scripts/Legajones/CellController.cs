/*
 * Holds one maze cell's open directions and whether it is the goal.
 */
using UnityEngine;

public class CellController : MonoBehaviour {

    public bool isEmpty;

    public bool canGoUp;
    public bool canGoRight;
    public bool canGoDown;
    public bool canGoLeft;

    public bool isEnd;
}
