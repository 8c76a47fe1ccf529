/*
 * A three-square ordering round: candles are spawned under the squares in a shuffled order, the
 * player clicks two squares to swap them, and after each swap the candle order is checked against
 * the direction shown by the number sprites. Start wires the click handlers, fade screen and
 * sounds, then spawns the first round. The indices dictionary maps each square to the slot it
 * currently occupies and is rebuilt on every spawn. A correct order plays effects, then MoveNext
 * either fades to a fresh round or, after the second win, plays the end effect and calls Die.
 * canClick blocks input while a swap, check or fade is running.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatchCandleDirection : CustomMainGameScript
{
    [SerializeField] bool canClick = true;
    [SerializeField] AudioClip goodSFX = null;
    public AudioClip _endGameFXClip;
    [SerializeField] GameObject fireworks = null;
    public ParticleSystemCleaner endGameEffect;

    [SerializeField] ObjectSequence[] numbers = null;
    [SerializeField] GameObject[] squares = null;
    [SerializeField] ObjectSequence candlePrefab = null;
    [SerializeField] GameObject[] squareBorders = null;

    GameObject selectedSquare1;
    GameObject selectedSquare2;
    Randomizer dirRandom;
    bool isAscendingOrder;
    Dictionary<GameObject, int> indices;
    /// <summary>
    /// Child indices for the number sprites; a copy is reversed on level 1, so level 0 shows 0,1,2
    /// and level 1 shows 2,1,0.
    /// </summary>
    readonly int[] numbersArr = { 0, 1, 2 };
    /// <summary>
    /// The four orders of 1..3 that are sorted neither up nor down, so a freshly spawned round is
    /// never already solved in either direction.
    /// </summary>
    readonly int[][] permutations = new int[][]
    { 
        new int[] { 1, 3, 2 },
        new int[] { 2, 1, 3 },
        new int[] { 2, 3, 1 },
        new int[] { 3, 1, 2 }
    };

    Randomizer permutationRandom;
    FadeScreen fsScreen;
    SoundManager soundManager;
    SoundClip goodSFXclip;
    SoundClip _endGameFXSoundclip;
    Vector3[] startPositions;
    int level;
    List<GameObject> spawnedCandles = new List<GameObject>();

    void Start()
    {
        Initialize();
        SetupFadeScreen();
        SetupSoundManager();
        SpawnCandles();
    }

    void Initialize()
    {
        permutationRandom = new Randomizer(permutations);
        // Replaces any serialized array with each square's "border" child, keeping it parallel to
        // squares.
        squareBorders = new GameObject[squares.Length];
        dirRandom = new Randomizer(0, 1);
        startPositions = new Vector3[squares.Length];

        for (int i = 0; i < squares.Length; i++)
        {
            squares[i].AddComponent<MouseEventSystem>().MouseEvent += HandleSquareClick;
            squareBorders[i] = squares[i].transform.Find("border").gameObject;
            // Saved so SpawnCandles can move squares back after swap tweens have moved them.
            startPositions[i] = squares[i].transform.position;
        }
    }

    void SetupSoundManager()
    {
        SoundManager.reset();
        soundManager = SoundManager.getInstance();

        goodSFXclip = soundManager.addSound(goodSFX, "SFX");
        _endGameFXSoundclip = soundManager.addSound(_endGameFXClip, "SFX");
    }

    void SetupFadeScreen()
    {
        fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "c4foreground9");
        fsScreen.FadeEvent += HandleFadeScreen;
    }

    /// <summary>
    /// VISIBLE means the screen is fully covered, so the old candles are destroyed and the next
    /// round is built out of sight. canClick stays false from the win until INVISIBLE turns it back
    /// on.
    /// </summary>
    void HandleFadeScreen(FadeScreen target, FadeState state)
    {
        switch (state)
        {
            case FadeState.VISIBLE:
                {
                    fireworks.SetActive(false);
                    foreach (GameObject candle in spawnedCandles)
                        Destroy(candle);

                    spawnedCandles.Clear();

                    SpawnCandles();
                    break;
                }
            case FadeState.INVISIBLE:
                {
                    canClick = true;
                    break;
                }
        }
    }

    void HandleSquareClick(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK)
        {
            if (canClick)
            {
                GameObject square = target;
                // The first click selects a square. A second click on a different square starts
                // the swap. Clicking the same square again, or any click while canClick is false,
                // does nothing.
                if (selectedSquare1 == null)
                {
                    selectedSquare1 = square;
                    ToggleBorder(selectedSquare1, true);
                }
                else if (selectedSquare2 == null && selectedSquare1 != square)
                {
                    selectedSquare2 = square;
                    ToggleBorder(selectedSquare2, true);

                    StartCoroutine(SwapAfterDelay(selectedSquare1, selectedSquare2));
                }
            }
        }
    }

    private IEnumerator SwapAfterDelay(GameObject square1, GameObject square2)
    {
        // This runs synchronously inside StartCoroutine, so clicks are blocked before the handler
        // returns.
        canClick = false;

        yield return new WaitForSeconds(0.25f);

        Vector3 pos1 = square1.transform.position;
        Vector3 pos2 = square2.transform.position;

        square1.transform.DOMove(pos2, 0.5f);
        square2.transform.DOMove(pos1, 0.5f);

        // Swapping the slot numbers keeps GetCurrentOrder in step with the tween. For example,
        // {A:0,B:1,C:2} with A and C swapped becomes {A:2,B:1,C:0}, which reads as C,B,A.
        int index1 = indices[square1];
        int index2 = indices[square2];
        indices[square2] = index1;
        indices[square1] = index2;
        ToggleBorder(square1, false);
        ToggleBorder(square2, false);
        selectedSquare1 = null;
        selectedSquare2 = null;

        // Waits out the 0.5 s tween before reading the order.
        yield return new WaitForSeconds(0.5f);

        var currentOrder = GetCurrentOrder();
        List<int> candleOrder = new List<int>();

        foreach (var square in currentOrder)
        {
            ObjectSequence[] objects = square.GetComponentsInChildren<ObjectSequence>();
            // The value is the CurrentChildIndex of the second ObjectSequence found in each
            // square's hierarchy, read in slot order.
            candleOrder.Add((int)objects[1].CurrentChildIndex);
        }

        if (isAscendingOrder)
        {
            if (IsAscending(candleOrder.ToArray()))
            {
                Debug.Log("Good!");
                goodSFXclip.Play();

                fireworks.SetActive(true);
                yield return new WaitForSeconds(2f);
                MoveNext();
                yield break;
            }
        }
        else
        {
            if (IsDescending(candleOrder.ToArray()))
            {
                Debug.Log("Good");
                goodSFXclip.Play();

                fireworks.SetActive(true);
                yield return new WaitForSeconds(2f);
                MoveNext();
                yield break;
            }
        }

        // Only reached on a wrong order. A correct order leaves clicks disabled until the fade
        // ends or the game ends.
        canClick = true;
    }

    void MoveNext()
    {
        // level starts at 0, so the first win makes it 1 and fades to a new round, and the second
        // win makes it 2 and ends the game.
        level++;

        if (level >= 2)
        {
            Debug.Log("END GAME GOOD!");
            _endGameFXSoundclip.Play();
            // Die is called only once the spawned particle effect reports it is done.
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone; ;
        }
        else
        {
            fsScreen.FadeInOut(.7f, 0.5f);
        }
    }

    void EndGameEffectDone(ParticleSystemEvent target)
    {
        Die();
    }

    bool IsAscending(int[] array)
    {
        // Compares the values with a sorted copy. Equal neighbours still pass, and [0,2,1] fails
        // against [0,1,2].
        return array.SequenceEqual(array.OrderBy(x => x));
    }
    bool IsDescending(int[] array)
    {
        return array.SequenceEqual(array.OrderByDescending(x => x));
    }
    public List<GameObject> GetCurrentOrder()
    {
        List<GameObject> sortedSquares = new List<GameObject>(squares);
        // Sorts a copy so squares keeps its scene order, which ToggleBorder and startPositions
        // rely on.
        sortedSquares.Sort((x, y) => indices[x].CompareTo(indices[y]));
        return sortedSquares;
    }

    void ToggleBorder(GameObject square, bool isActive)
    {
        // Borders are looked up by the square's position in squares, not by its current slot.
        int index = Array.IndexOf(squares, square);
        squareBorders[index].SetActive(isActive);
    }

    void SpawnCandles()
    {
        int[] spawnOrder = permutations[permutationRandom.getRandom()];

        indices = new Dictionary<GameObject, int>();

        // Every round starts from the identity layout: original positions and slot i for
        // squares[i].
        for (int i = 0; i < squares.Length; i++)
        {
            squares[i].transform.position = startPositions[i];
            indices.Add(squares[i], i);
        }

        // Exactly three candles are placed, so squares needs at least three entries. spawnOrder
        // values 1..3 become child indices 0..2.
        for (int i = 0; i < 3; i++)
        {
            var candle = Instantiate(candlePrefab, squares[i].transform);
            spawnedCandles.Add(candle.gameObject);

            candle.transform.localPosition = Vector3.zero;
            candle.setCurrentChildIndex(spawnOrder[i] - 1);
        }

        int[] tempNumbers = new int[numbersArr.Length];
        Array.Copy(numbersArr, tempNumbers, numbersArr.Length);

        if (level == 1)
            Array.Reverse(tempNumbers);

        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i].setCurrentChildIndex(tempNumbers[i]);
        }

        // The direction follows the first number sprite, so it is ascending on level 0 and
        // descending on level 1.
        isAscendingOrder = numbers[0].CurrentChildIndex == 0;

        Debug.Log("Is ascending: " + isAscendingOrder.ToString());
    }

    /// <summary>
    /// Holds and provides all permutations of the sequence [1, 2, 3]
    /// except [1, 2, 3] diağonal ascending and [3, 2, 1] diagonal descending orders
    /// </summary>
    public class CandleRandomizer
    {
        List<int[]> sequences;

        /// <summary>
        /// Readonly
        /// </summary>
        public List<int[]> Sequences
        {
            get
            {
                return sequences;
            }

            private set
            {
                sequences = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CandleRandomizer"/> class.
        /// </summary>
        public CandleRandomizer()
        {
            GenerateSequences();
        }

        /// <summary>
        /// Starts from 1,2,3 and adds each lexicographic successor until none is left, giving all
        /// six orders. Removing the two sorted ones leaves 1,3,2, then 2,1,3, then 2,3,1, then
        /// 3,1,2.
        /// </summary>
        private void GenerateSequences()
        {
            Sequences = new List<int[]>();
            int[] sequence = new int[] { 1, 2, 3 };
            Sequences.Add((int[])sequence.Clone());

            while (NextPermutation(sequence))
            {
                Sequences.Add((int[])sequence.Clone());
            }
            Sequences.RemoveAll(s => IsUndesiredSequence(s));
        }

        private bool IsUndesiredSequence(int[] sequence)
        {
            return (sequence[0] == 1 && sequence[1] == 2 && sequence[2] == 3) ||
                   (sequence[0] == 3 && sequence[1] == 2 && sequence[2] == 1);
        }

        public int[] GetRandomSequence()
        {
            // The integer Range excludes its maximum, so the index falls in 0..Count-1. The stored
            // array itself is returned, so changing it changes the list.
            int index = UnityEngine.Random.Range(0, Sequences.Count);
            return Sequences[index];
        }

        /// <summary>
        /// Finds the rightmost rise, swaps its left element with the rightmost larger element, then
        /// reverses the tail. Tracing 1,3,2: the pivot is 1, it swaps with 2 to give 2,3,1, and
        /// reversing the tail gives 2,1,3. At 3,2,1 there is no rise, so it returns false.
        /// </summary>
        private bool NextPermutation(int[] sequence)
        {
            int length = sequence.Length;
            int i = length - 1;

            while (i > 0 && sequence[i - 1] >= sequence[i]) i--;
            if (i <= 0) return false;

            int j = length - 1;
            while (sequence[j] <= sequence[i - 1]) j--;

            int temp = sequence[i - 1];
            sequence[i - 1] = sequence[j];
            sequence[j] = temp;

            j = length - 1;
            while (i < j)
            {
                temp = sequence[i];
                sequence[i] = sequence[j];
                sequence[j] = temp;
                i++;
                j--;
            }

            return true;
        }
    }
}
