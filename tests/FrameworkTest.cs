/*
 * Checks the EduUtils behaviour that the game tests build on. Randomizer draws without repeats
 * under its rule, and the tests cover blocks, reset and auto-reset. Mouse events are checked in
 * their plain and move-capturing modes, along with their aliases. ObjectSequence must show one
 * child at a time. SoundManager tracks play by clip length and stops on reset, and FadeScreen
 * raises events with the cover's alpha as it covers, holds and uncovers.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using Xunit;

// The EduUtils rules that the games rest on.
public class FrameworkTest : GameTest
{
    /// <summary>
    /// Makes count draws in a row, passing canRepeat to each.
    /// </summary>
    private static int[] Draw(Randomizer rnd, int count, bool canRepeat = false) =>
        Enumerable.Range(0, count).Select(i => rnd.getRandom(canRepeat)).ToArray();

    [Fact]
    public void RandomizerDrawsEachNumberOnceUntilItsRuleIsReset()
    {
        Randomizer rnd = new Randomizer(2, 6);
        // The range 2 to 6 is inclusive, so five draws take each of its five numbers once.
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, Draw(rnd, 5).OrderBy(n => n));
        Assert.False(rnd.randomRule.hasNumbersLeft());
        // With the rule used up and no auto-reset, a draw still returns a number in range.
        Assert.InRange(rnd.getRandom(), 2, 6);
        rnd.randomRule.Reset();
        Assert.True(rnd.randomRule.hasNumbersLeft());
        // After Reset all five numbers can be drawn again without repeats.
        Assert.Equal(5, Draw(rnd, 5).Distinct().Count());
    }

    [Fact]
    public void RandomizerHonoursBlocksAndTellsTheLastDraw()
    {
        Randomizer rnd = new Randomizer(new List<string> { "a", "b", "c", "d" });
        // Blocking index 1 of four items leaves 0, 2 and 3 for three draws, and getLastBlock
        // returns the last of them.
        rnd.randomRule.addBlock(1);
        int[] drawn = Draw(rnd, 3);
        Assert.Equal(new[] { 0, 2, 3 }, drawn.OrderBy(n => n));
        Assert.Equal(drawn[2], rnd.randomRule.getLastBlock());
        Assert.NotEqual(1, rnd.getRandom());
    }

    [Fact]
    public void RandomizerRefillsWithAutoResetAndRepeatsOnlyWhenAllowed()
    {
        // The third argument turns on auto-reset, so eight draws over 0 to 3 give two full rounds
        // of four.
        int[] drawn = Draw(new Randomizer(0, 3, true), 8);
        Assert.Equal(new[] { 0, 1, 2, 3 }, drawn.Take(4).OrderBy(n => n));
        Assert.Equal(new[] { 0, 1, 2, 3 }, drawn.Skip(4).OrderBy(n => n));
        Randomizer rnd = new Randomizer(0, 1);
        // With repeats allowed, ten draws from two numbers must repeat, and the rule still reports
        // numbers left.
        int[] repeated = Draw(rnd, 10, true);
        Assert.True(repeated.Distinct().Count() < repeated.Length);
        Assert.True(rnd.randomRule.hasNumbersLeft());
    }

    [Fact]
    public void MouseEventsReachTheirTargetUnderEveryAlias()
    {
        GameObject go = Obj("button");
        List<MouseEventType> types = new List<MouseEventType>();
        go.AddComponent<MouseEventSystem>().MouseEvent += (target, type) =>
        {
            Assert.Same(go, target);
            types.Add(type);
        };
        SpriteRenderer rendererTarget = null;
        go.AddComponent<SpriteRendererMouseEvent>().MouseEvent += (target, type) => rendererTarget = target;
        ObjectSequence seq = Seq("sequence", null, 2);
        ObjectSequence seqTarget = null;
        seq.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += (target, type) => seqTarget = target;

        Host.Tap(go);
        Host.Tap(seq.gameObject);
        // Without move capture, the two taps yield only MOUSE_IN, UP and UP_INSIDE for the plain
        // object, and the alias pairs compare equal.
        Assert.Equal(new[] { MouseEventType.MOUSE_IN, MouseEventType.UP, MouseEventType.UP_INSIDE }, types);
        Assert.Equal(MouseEventType.ClickDown, MouseEventType.MouseDown);
        Assert.Equal(MouseEventType.CLICK, MouseEventType.OnClick);
        Assert.Same(go.GetComponent<SpriteRenderer>(), rendererTarget);
        Assert.Same(seq, seqTarget);

        types.Clear();
        // With move capture on, one tap gives the whole enter, down, up, click, exit order.
        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        Host.Tap(go);
        Assert.Equal(new[] { MouseEventType.ENTER, MouseEventType.DOWN, MouseEventType.UP, MouseEventType.CLICK, MouseEventType.EXIT }, types);
    }

    [Fact]
    public void ObjectSequenceShowsOneChildAtATimeFromTheFirst()
    {
        ObjectSequence seq = Seq("sequence", null, 3);
        Assert.Equal(new[] { true, false, false }, seq.children.Select(Shown));
        Assert.Equal("sequence0", seq.CurrentChild.name);
        // The index is a uint; showing child 2 hides the first.
        seq.setCurrentChildIndex(2u);
        Assert.Equal(new[] { false, false, true }, seq.children.Select(Shown));
        Assert.Equal(2u, seq.CurrentChildIndex);
    }

    [Fact]
    public void SoundPlaysForItsLengthAndStopsWithANewGame()
    {
        SoundManager.reset();
        SoundClip voice = SoundManager.getInstance().addSound(Clip("voice", 1f), SoundTagsNames.VOICE);
        voice.Play();
        // A one-second clip is still playing at 0.5 s and stopped after 1.1 s.
        Host.Run(0.5f);
        Assert.True(SoundManager.getInstance().IsPlaying(voice));
        Host.Run(0.6f);
        Assert.False(SoundManager.getInstance().IsPlaying(voice));
        voice.Play();
        // A reset stops a clip that is mid-play.
        SoundManager.reset();
        Assert.False(SoundManager.getInstance().IsPlaying(voice));
    }

    [Fact]
    public void FadeScreenCoversHoldsAndUncoversInOrder()
    {
        FadeScreen screen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "Fade");
        SpriteRenderer cover = screen.GetComponent<SpriteRenderer>();
        List<(FadeState, float)> states = new List<(FadeState, float)>();
        screen.FadeEvent += (target, state) => states.Add((state, cover.color.a));
        Assert.Equal(0f, cover.color.a);
        // The cover's alpha is recorded at each event: one second in, only HIDDENALL at alpha 1;
        // 1.1 s later, MID_WAY at 1, then INVISIBLE at 0.
        screen.FadeInOut(0.5f, 1f);
        Host.Run(1f);
        Assert.Equal(new[] { (FadeState.HIDDENALL, 1f) }, states);
        Host.Run(1.1f);
        Assert.Equal(new[] { (FadeState.MID_WAY, 1f), (FadeState.INVISIBLE, 0f) }, states);
    }
}
