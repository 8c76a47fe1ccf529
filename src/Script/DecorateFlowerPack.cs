/*
 * Runs a three-stage game. First, each flower slot gets a random flower picture hidden under a
 * question mark. A voice names one flower, and the player taps the button with that name to reveal
 * it, until every slot is revealed. Next, levelsParent slides out and back with the second set of
 * answer buttons, where a tap picks the papers. It then does the same with the third set, where a
 * tap picks the decor. The stages are chained through tween and particle-effect completion
 * callbacks, and canClick is true only while a question is open, so taps during transitions are
 * ignored.
 */
using DG.Tweening;

using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;

using System;
using UnityEngine;

public class DecorateFlowerPack : CustomMainGameScript
{
    public float moveTime = 1f;

    public AudioClip[] _clips;
    public AudioClip _goodFXClip;
    public AudioClip _endGameFXClip;
    public AudioClip _badFXClip;

    public ParticleSystemCleaner goodEffect;
    public ParticleSystemCleaner badEffect;
    public ParticleSystemCleaner endGameEffect;

    public GameObject[] questionMarks;
    public GameObject[] questionMarkHighlights;

    public ObjectSequence[] flowers;
    public ObjectSequence[] papers;
    public ObjectSequence decor;

    /// <summary>
    /// One group of buttons per stage, indexed by levelIndex: 0 for flowers, 1 for papers, 2 for
    /// decor.
    /// </summary>
    public MultiDimensionalGameObjectArray[] answerButtons;
    public ObjectSequence answerSequence;

    public Transform levelsParent;

    public Transform leaves;

    public GameObject relistenButton;

    private bool canClick;
    /// <summary>
    /// Draws the asked flower in stage 0; it is later replaced by a draw over the current stage's
    /// buttons.
    /// </summary>
    private Randomizer rndElement;
    private Randomizer rndFlower;
    private int levelIndex;
    private Vector3 levelsParentOriginalPosition;
    private Vector3 leavesParentOriginalPosition;

    private int askedIndex;
    /// <summary>
    /// Counts AskFlower calls; reaching flowers.Length + 1 ends the flower stage.
    /// </summary>
    private int askedFlowersCount;

    private SoundManager _sManager;
    
    private System.Collections.Generic.List<SoundClip> _soundClips;
    private SoundClip _goodFXSoundclip;
    private SoundClip _endGameFXSoundclip;
    private SoundClip _badFXSoundclip;
    
    private void Start()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();

        _soundClips = _sManager.addSounds(_clips, "VOICE");
        _goodFXSoundclip = _sManager.addSound(_goodFXClip, "SFX");
        _endGameFXSoundclip = _sManager.addSound(_endGameFXClip, "SFX");
        _badFXSoundclip = _sManager.addSound(_badFXClip, "SFX");

        relistenButton.AddComponent<MouseEventSystem>().MouseEvent += RelistenButtonClicked;

        levelIndex = 0;
        answerSequence.setCurrentChildIndex(levelIndex);

        levelsParentOriginalPosition = levelsParent.position;
        // Starts the level group at x = 7 and the leaves at x = -16, then slides both back; the
        // question marks appear only after the leaves arrive.
        levelsParent.position = new Vector3(7f, levelsParent.position.y, levelsParent.position.z);
        levelsParent.DOMove(levelsParentOriginalPosition, moveTime).SetEase(Ease.InOutQuad);

        leavesParentOriginalPosition = leaves.position;
        leaves.position = new Vector3(-16f, leaves.position.y, leaves.position.z);
        leaves.DOMove(leavesParentOriginalPosition, moveTime).SetEase(Ease.InOutQuad).OnComplete(ShowQuestionMarks);
    }

    private void ShowQuestionMarks()
    {
        // Every flower draws from the children of flowers[0], so all flower sequences must have
        // the same children in the same order.
        rndFlower = new Randomizer(flowers[0].children, true);

        for (int i = 0; i < flowers.Length; i++)
        {
            flowers[i].setCurrentChildIndex(rndFlower.getRandom(false));
        }

        rndElement = new Randomizer(flowers, true);

        for (int i = 0; i < answerButtons[levelIndex].Length; i++)
        {
            // Handlers are attached once here; wrong taps only hide buttons, so the same listeners
            // serve every flower question.
            answerButtons[levelIndex][i].AddComponent<MouseEventSystem>().MouseEvent += FlowerButtonClicked;
        }

        for (int i = 0; i < questionMarks.Length; i++)
        {
            questionMarks[i].transform.DOScale(Vector3.one, moveTime).SetEase(Ease.InOutQuad);
        }

        // Asks the first flower only after the question marks have finished growing.
        Invoke(nameof(AskFlower), moveTime + 0.01f);
    }

    private void AskFlower()
    {
        askedFlowersCount++;
        // Example with three flowers: calls one to three each ask a question, and the fourth call,
        // after the third reveal, ends the stage.
        if (askedFlowersCount > flowers.Length)
        {
            // Hiding the relisten button keeps it from replaying flower clips after the flower
            // stage.
            relistenButton.SetActive(false);
            _endGameFXSoundclip.Play();
            Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += FlowerRoundEndEffectDone;
        }
        else
        {
            for (int i = 0; i < answerButtons[levelIndex].Length; i++)
            {
                // Brings back buttons hidden by wrong taps on the previous question.
                if (!answerButtons[levelIndex][i].activeSelf)
                {
                    answerButtons[levelIndex][i].SetActive(true);
                }
            }
            askedIndex = rndElement.getRandom(false);
            Debug.Log("Flower asked: " + flowers[askedIndex].CurrentChild.name);
            // The voice clip is picked by the flower's child index, so _clips must follow the same
            // order as the flower children.
            _soundClips[(int) flowers[askedIndex].CurrentChildIndex].Play();
            canClick = true;
        }
    }

    private void FlowerButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            // Only the button name is lowercased, so the flower children's names must already be
            // lowercase to match.
            if (target.name.ToLower() == flowers[askedIndex].CurrentChild.name)
            {
                canClick = false;
                Debug.Log("Good click!");
                _goodFXSoundclip.Play();
                Instantiate(goodEffect, target.transform.position, Quaternion.identity);
                // askedIndex cannot change before these callbacks run, because canClick stays
                // false until AskFlower asks again; the next question starts only after the flower
                // has fully grown.
                questionMarks[askedIndex].transform.DOScale(Vector3.zero, moveTime).SetEase(Ease.InOutQuad).OnComplete(() => {
                    flowers[askedIndex].transform.DOScale(Vector3.one, moveTime).SetEase(Ease.InOutQuad).OnComplete(AskFlower);
                });
            }
            else
            {
                Debug.Log("Bad click!");
                _badFXSoundclip.Play();
                Instantiate(badEffect, target.transform.position, Quaternion.identity);
                // A wrong button disappears until the next question reactivates it.
                target.SetActive(false);
            }
        }
    }

    private void FlowerRoundEndEffectDone(ParticleSystemEvent target)
    {
        // Slides the level group out, switches answerSequence and the button draw to stage 1 while
        // it is away, then slides it back and only then listens for taps.
        levelsParent.DOMoveX(7f, moveTime).SetEase(Ease.InOutQuad).OnComplete(()=> {
            levelIndex = 1;
            answerSequence.setCurrentChildIndex(levelIndex);

            rndElement = new Randomizer(answerButtons[levelIndex].elements, false);

            levelsParent.DOMove(levelsParentOriginalPosition, moveTime).SetEase(Ease.InOutQuad).OnComplete(AskPaper);
        });
    }

    private void AskPaper()
    {
        for (int i = 0; i < answerButtons[levelIndex].Length; i++)
        {
            answerButtons[levelIndex][i].AddComponent<MouseEventSystem>().MouseEvent += PaperButtonClicked;
        }
        askedIndex = rndElement.getRandom(false);
        canClick = true;
    }

    private void PaperButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            canClick = false;
            Debug.Log("Good click!");
            _goodFXSoundclip.Play();
            // Any tap is accepted; the button's position in the stage's elements picks the same
            // child in every paper sequence, so button order must match paper child order.
            int index = Array.IndexOf(answerButtons[levelIndex].elements, target);
            foreach (ObjectSequence paper in papers)
            {
                paper.setCurrentChildIndex(index);
                paper.gameObject.SetActive(true);
            }

            // The next stage starts only when this effect reports it is done.
            Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += PaperEffectDone;
        }
    }

    private void PaperEffectDone(ParticleSystemEvent target)
    {
        // Same slide-out, switch and slide-in as the flower stage end, this time moving to stage
        // 2.
        levelsParent.DOMoveX(7f, moveTime).SetEase(Ease.InOutQuad).OnComplete(()=> {
            levelIndex = 2;
            answerSequence.setCurrentChildIndex(levelIndex);

            rndElement = new Randomizer(answerButtons[levelIndex].elements, false);

            levelsParent.DOMove(levelsParentOriginalPosition, moveTime).SetEase(Ease.InOutQuad).OnComplete(AskDecor);
        });
    }

    private void AskDecor()
    {
        for (int i = 0; i < answerButtons[levelIndex].Length; i++)
        {
            answerButtons[levelIndex][i].AddComponent<MouseEventSystem>().MouseEvent += DecorButtonClicked;
        }
        askedIndex = rndElement.getRandom(false);
        canClick = true;
    }

    private void DecorButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            canClick = false;
            Debug.Log("Good click!");
            _goodFXSoundclip.Play();
            int index = Array.IndexOf(answerButtons[levelIndex].elements, target);

            // The tapped button's index selects the decor child in the same way.
            decor.setCurrentChildIndex(index);
            decor.gameObject.SetActive(true);

            Instantiate(goodEffect, target.transform.position, Quaternion.identity).ParticleSystemDone += DecorEffectDone;
        }
    }

    private void DecorEffectDone(ParticleSystemEvent target)
    {
        // The game ends like the flower stage, with the end effect whose completion calls Die.
        _endGameFXSoundclip.Play();
        Instantiate(endGameEffect, Vector3.zero, Quaternion.identity).ParticleSystemDone += EndGameEffectDone;
    }

    private void EndGameEffectDone(ParticleSystemEvent target)
    {
        Debug.Log("END GAME GOOD!");
        Die();
    }

    private void RelistenButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.Click && canClick)
        {
            // Only answers while a flower question is open, and skips the replay if that clip is
            // still playing so voices do not overlap.
            if (!_sManager.IsPlaying(_soundClips[(int)flowers[askedIndex].CurrentChildIndex]))
            {
                _soundClips[(int)flowers[askedIndex].CurrentChildIndex].Play();
            }
        }
    }
}
