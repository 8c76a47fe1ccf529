/*
 * Moves a marker through a grid maze whose cells each carry a CellController naming their open
 * neighbours and whether they are the goal. DoAsk shows the grid for the current level and places
 * the marker at cell (2,0). ShowArrows puts arrow buttons on the open neighbours. A click moves
 * the marker, and MoveToNextCellCompleted then takes one of three paths: at a goal cell it ends
 * the level, where exactly one onward exit exists it keeps walking automatically, and otherwise it
 * shows the arrows again. The current and previous cell positions are tracked so that the way back
 * is not counted as an onward exit. Two levels are played, then Die is called.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections.Generic;
using UnityEngine;

public class Labirinth : CustomMainGameScript {
    public float moveTime = 0.3f;
    public float whiteSquareFadeTime = 0.3f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _moveFXClip;

    public ParticleSystemCleaner goodEffect;

    public GridRep[] grids;

    public GameObject whiteSquarePrefab;
    public Transform playerCircle;
    /// <summary>
    /// Arrow order is up, right, down, left. ShowArrows, ArrowClicked and the rotations all rely on
    /// this order.
    /// </summary>
    public GameObject[] arrows;

    private int level;

    private int gridIndex;
    private bool canClick;

    /// <summary>
    /// playerX is the first GridPoint coordinate. Up subtracts 1 from it and right adds 1 to
    /// playerY, so X acts as the row and Y as the column.
    /// </summary>
    private int playerX;
    private int playerY;
    /// <summary>
    /// These hold the cell the marker came from, so that automatic walking does not count the way
    /// back as an exit.
    /// </summary>
    private int lastPlayerX;
    private int lastPlayerY;


    // 1. Sound Manager declarations
    private SoundManager _sManager;

    private List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _moveFXSoundclip;



    // Use this for initialization
    void Start () {
        // 2. Initializing the SoundManager
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        // 3. Register the sound clips
        _soundClips = _sManager.addSounds(_clips, SoundTagsNames.VOICE);
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, SoundTagsNames.SFX);
        _moveFXSoundclip = _sManager.addSound(_moveFXClip, SoundTagsNames.SFX);

        foreach (GameObject target in arrows)
        {
            target.AddComponent<MouseEventSystem>().MouseEvent += ArrowClicked;
            // Hidden until ShowArrows places the arrows that the current cell allows.
            target.SetActive(false);
        }

        DoAsk();


    }

    private void DoAsk()
    {
        for (int i = 0; i < grids.Length; i++)
        {
            if (grids[i].gameObject.activeSelf)
            {
                grids[i].gameObject.SetActive(false);
            }
        }

        // The grid is chosen by level, so grids needs an entry for each of the two levels.
        gridIndex = level;
        grids[gridIndex].gameObject.SetActive(true);

        playerX = 2;
        // The last position starts equal to the current one, so no neighbour is excluded as the
        // way back.
        lastPlayerX = 2;
        playerY = 0;
        lastPlayerY = 0;

        // The marker is parented to the cell and zeroed, so it sits at the cell centre and later
        // moves only need to tween the local position back to zero.
        playerCircle.parent = grids[gridIndex].getChild(new GridPoint(playerX, playerY)).transform;
        playerCircle.localPosition = Vector3.zero;

        ShowArrows();

    }

    private void ShowArrows()
    {
        CellController tempCell = grids[gridIndex].getChild(new GridPoint(playerX, playerY)).GetComponent<CellController>();
        if (tempCell.canGoUp)
        {
            // Each arrow is placed on the neighbouring cell it leads to. Arrows for closed
            // directions stay hidden, so they cannot be clicked.
            arrows[0].transform.position = grids[gridIndex].getChild(new GridPoint(playerX - 1, playerY)).transform.position;
            arrows[0].SetActive(true);
        }
        if (tempCell.canGoRight)
        {
            arrows[1].transform.position = grids[gridIndex].getChild(new GridPoint(playerX, playerY + 1)).transform.position;
            arrows[1].SetActive(true);
        }
        if (tempCell.canGoDown)
        {
            arrows[2].transform.position = grids[gridIndex].getChild(new GridPoint(playerX + 1, playerY)).transform.position;
            arrows[2].SetActive(true);
        }
        if (tempCell.canGoLeft)
        {
            arrows[3].transform.position = grids[gridIndex].getChild(new GridPoint(playerX, playerY - 1)).transform.position;
            arrows[3].SetActive(true);
        }

        canClick = true;
    }

    private void ArrowClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.ClickDown && canClick)
        {
            // Input is blocked and every arrow is hidden before the move starts, so no second move
            // can begin while the tween runs.
            canClick = false;
            int arrowIndex = System.Array.IndexOf(arrows, target);
            foreach (GameObject tempTarget in arrows)
            {
                tempTarget.SetActive(false);
            }

            GridPoint nextPos = null;

            if (arrowIndex == 0)
            {
                nextPos = new GridPoint(playerX - 1, playerY);
                // The marker is turned to face the direction of travel: 0 degrees for up, 270 for
                // right, 180 for down and 90 for left.
                playerCircle.rotation = Quaternion.Euler(0, 0, 0);
            }
            else if (arrowIndex == 1)
            {
                nextPos = new GridPoint(playerX, playerY + 1);
                playerCircle.rotation = Quaternion.Euler(0, 0, 270);
            }
            else if (arrowIndex == 2)
            {
                nextPos = new GridPoint(playerX + 1, playerY);
                playerCircle.rotation = Quaternion.Euler(0, 0, 180);
            }
            else if (arrowIndex == 3)
            {
                nextPos = new GridPoint(playerX, playerY - 1);
                playerCircle.rotation = Quaternion.Euler(0, 0, 90);
            }

            MoveToNextCell(nextPos);
        }
    }

    private void MoveToNextCell(GridPoint nextCellPosition)
    {
        // The previous cell is saved before updating, so MoveToNextCellCompleted can exclude it.
        lastPlayerX = playerX;
        playerX = nextCellPosition.x;

        lastPlayerY = playerY;
        playerY = nextCellPosition.y;


        // The marker is reparented first, then its local position is tweened to zero. This slides
        // it from the old cell's centre to the new one over moveTime.
        playerCircle.parent = grids[gridIndex].getChild(nextCellPosition).transform;
        _moveFXSoundclip.Play();

        playerCircle.DOLocalMove(Vector3.zero, moveTime).OnComplete(MoveToNextCellCompleted);
    }

    private void MoveToNextCellCompleted()
    {

        CellController cellController = grids[gridIndex].getChild(new GridPoint(playerX, playerY)).GetComponent<CellController>();

        if (cellController.isEnd)
        {
            // Reaching the goal finishes the level. At level 2 the effect ends the game; otherwise
            // its end loads the next grid through DoAsk.
            level++;
            if (level >= 2)
            {

                _goodFXSoundclip.Play();

                Instantiate(goodEffect, playerCircle.position, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
            }
            else
            {
                _goodFXSoundclip.Play();

                Instantiate(goodEffect, playerCircle.position, Quaternion.identity).ParticleSystemDone += GoodEffectDone;

                
            }

        }
        else
        {
            // The rotation is saved because each open exit below overwrites it while the exits are
            // counted.
            Quaternion prevRotation = playerCircle.rotation;
            GridPoint nextCell = null;
            int possibilities = 0;
            // Example: arriving at (2,1) from (2,0) in a cell open left and right. Left leads to
            // y=0, which equals lastPlayerY, so it is skipped. Right is counted, possibilities is
            // 1, and the marker keeps moving without a click.
            if (cellController.canGoUp && playerX-1 != lastPlayerX)
            {
                possibilities++;
                nextCell = new GridPoint(playerX - 1, playerY);
                playerCircle.rotation = Quaternion.Euler(0, 0, 0);
            }
            if (cellController.canGoRight && playerY + 1 != lastPlayerY)
            {
                possibilities++;
                nextCell = new GridPoint(playerX, playerY + 1);
                playerCircle.rotation = Quaternion.Euler(0, 0, 270);
            }
            if (cellController.canGoDown && playerX + 1 != lastPlayerX)
            {
                possibilities++;
                nextCell = new GridPoint(playerX + 1, playerY);
                playerCircle.rotation = Quaternion.Euler(0, 0, 180);
            }

            if (cellController.canGoLeft && playerY - 1 != lastPlayerY)
            {
                possibilities++;
                nextCell = new GridPoint(playerX, playerY - 1);
                playerCircle.rotation = Quaternion.Euler(0, 0, 90);
            }

            if (possibilities == 1)
            {
                MoveToNextCell(nextCell);
            }
            else
            {
                // At a junction, or at a dead end with no onward exit, the original facing is
                // restored and the player chooses from the arrows, which can include the way back.
                playerCircle.rotation = prevRotation;

                ShowArrows();
            }
        }
    }


    private void GoodEffectDone(ParticleSystemEvent target)
    {
        DoAsk();
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();

    }

}
