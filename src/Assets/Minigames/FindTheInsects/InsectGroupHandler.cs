using UnityEngine;
using UnityEngine.Events;

using EduUtils.Events;
using EduUtils.Visual;

using DG.Tweening;

/// <summary>
/// Class that handles a row of 3 sqaures that each have on insect in them.
/// </summary>
public class InsectGroupHandler : MonoBehaviour
{
    /// <summary>
    /// Action event that executes a function in Main script that counts the neccesary squares
    /// </summary>
    public event UnityAction<bool> OnSquareClick;

    // This group's count of the selected squares
    public int Checked => checkedSquares;

    #region Variables
    /// <summary>
    /// The sqaures in the group
    /// </summary>
    [SerializeField]
    SpriteRenderer[] squares;

    /// <summary>
    /// Child sequence that defines all the the available insect in the set. Setting the current child of this sequence defines which set is in use from a given source
    /// </summary>
    [SerializeField]
    ObjectSequence insectSequence;

    /// <summary>
    /// The default square sprite
    /// </summary>
    [SerializeField]
    Sprite squareDefaultSprite;

    /// <summary>
    /// The selected square sprite
    /// </summary>
    [SerializeField]
    Sprite squareSelectSprite;

    /// <summary>
    /// The insect set's name
    /// </summary>
    public string insectName;

    /// <summary>
    /// All of the square border gameObject
    /// </summary>
    GameObject[] squareBorders;

    /// <summary>
    /// How many squares have been selected
    /// </summary>
    [SerializeField]
    int checkedSquares;

    /// <summary>
    /// Bool defining if the squares still respond to mouse events
    /// </summary>
    bool canClick = true;
    #endregion

    #region MonoBehaviour

    void Start()
    {
        SetupSquares();

        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
    }

    #endregion

    /// <summary>
    /// Initiates the square group
    /// </summary>
    /// <param name="index">The index for insect set from a given source</param>
    /// <param name="childIndex">The index for specific the speciic insect from a given set</param>
    public void Init(int index, int childIndex)
    {
        insectSequence.setCurrentChildIndex(index);

        ObjectSequence insectTypeSequence = insectSequence.CurrentChild.GetComponent<ObjectSequence>();
        insectTypeSequence.setCurrentChildIndex(childIndex);

        insectName = insectTypeSequence.CurrentChild.name.ToLower();
    }

    /// <summary>
    /// Stops the squares from responding to further events 
    /// </summary>
    public void StopCanClick()
    {
        canClick = false;

        for (int i = 0; i < squares.Length; i++)
        {
            squares[i].gameObject.GetComponent<SpriteRendererMouseEvent>().MouseEvent -= HandleMouseEvents;
        }
    }

    /// <summary>
    /// Sets up the squares
    /// </summary>
    void SetupSquares()
    {
        squareBorders = new GameObject[squares.Length];

        for (int i = 0; i < squares.Length; ++i)
        {
            SpriteRenderer sr = squares[i];
            sr.sprite = squareDefaultSprite;

            squareBorders[i] = sr.transform.GetChild(0).gameObject;
            squareBorders[i].SetActive(false);

            SpriteRendererMouseEvent srS = sr.gameObject.AddComponent<SpriteRendererMouseEvent>();
            srS.MouseEvent += HandleMouseEvents;            
        }

    }

    /// <summary>
    /// Handles mouse events on each square
    /// </summary>
    /// <param name="target">The target square</param>
    /// <param name="type">The mouse event type on this square</param>
    void HandleMouseEvents(SpriteRenderer target, MouseEventType type)
    {
        if (!canClick) return;

        int index = System.Array.IndexOf(squares, target);

        switch (type)
        {
            case MouseEventType.CLICK:
                if (canClick)
                {
                    bool hasDefaultSprite = target.sprite == squareDefaultSprite;

                    checkedSquares = Mathf.Clamp(checkedSquares += hasDefaultSprite ? 1 : -1, 0, 3);
                    if (hasDefaultSprite)
                    {
                        target.sprite = squareSelectSprite;
                        OnSquareClick?.Invoke(true);
                    }
                    else
                    {
                        target.sprite = squareDefaultSprite;
                        OnSquareClick?.Invoke(false);
                    }
                }
                break;
            case MouseEventType.ENTER:
                squareBorders[index].SetActive(true);
                break;
            case MouseEventType.EXIT:
                squareBorders[index].SetActive(false);
                break;
            default:
                break;
        }
    }
}
