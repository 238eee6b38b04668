/*
 * Drives the game end to end through text commands. Each test boots a fresh host, sends commands
 * such as play, tap, press, wait, undo and video, and then checks the returned screen text, the
 * captured console output, saved preferences and the live board. The constructor redirects the
 * console, clears preferences, resets the engine and boots the host, so every test starts with
 * nothing saved. Some tests also call game objects directly and step the engine by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new start of the program, with nothing saved, driven by the start's own commands.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything written to the console since construction for Printed; a test can clear
    /// it to count only later lines.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        Engine.Reset();
        Host.Boot();
    }

    /// <summary>
    /// Aggregate ignores the accumulator, so only the text returned by the last command comes back:
    /// Run("play 1 1", "press Rate") returns the Rate result. With no commands, the empty seed is
    /// returned.
    /// </summary>
    static string Run(params string[] commands) => commands.Aggregate("", (_, command) => Host.Run(command));

    /// <summary>
    /// ToArray copies the slots, so a snapshot taken before a move can be compared with the board
    /// afterwards.
    /// </summary>
    static int[] Live => Board.instance.LiveBoard.Slots.ToArray();

    /// <summary>
    /// Regex.Escape makes characters such as ( or | match literally, and the count covers all
    /// output since the last clear, not only the last command.
    /// </summary>
    int Printed(string text) => Regex.Matches(output.ToString(), Regex.Escape(text)).Count;

    [Fact]
    public void LoadLevelShowsBoardTextsAndTimer()
    {
        string shown = Run("play 2 1");
        Assert.Contains("Level Pack 2 | Level 1 | Solve (0) | UNDO (0) | 00:00 white", shown);
        Assert.Contains("2  > v E O =", shown);
        // Waits add up: 46 seconds turns the timer yellow, and 45 more, 91 in all, turns it red.
        Assert.Contains("00:46 yellow", Run("wait 46"));
        Assert.Contains("01:31 red", Run("wait 45"));
    }

    [Fact]
    public void SoundSwitchMutesAndIsRemembered()
    {
        Run("play 1 1", "press Sound");
        output.GetStringBuilder().Clear();
        Run("tap 0 2");
        Assert.Equal(0, Printed("sound:"));
        // Rebooting without clearing preferences shows that the mute setting survives a restart.
        Engine.Reset();
        Host.Boot();
        Assert.Contains("sound off", Run("play 1 1"));
        Assert.Equal(0, AudioListener.volume);
    }

    [Fact]
    public void RestartHomeLevelAndRate()
    {
        Run("play 1 1");
        Board before = Board.instance;
        Assert.StartsWith("scene Game", Run("press Restart"));
        // After Restart, the old board reference compares equal to null and a new board exists.
        Assert.True(before == null && Board.instance != null);
        Assert.StartsWith("scene Menu", Run("press Home"));
        Assert.StartsWith("scene SelectLevel", Run("play 1 1", "press Level"));
        Run("play 1 1", "press Rate");
        Assert.Equal(1, Printed("open: market://details?id="));
    }

    [Fact]
    public void NextLevelThenSelectPack()
    {
        Assert.Contains("Level Pack 1 | Level 2 |", Run("play 1 1", "press NextLevel"));
        Assert.StartsWith("scene SelectPack", Run("press NextLevel"));
    }

    [Fact]
    public void VideoEarnsHintsOnlyWhenWatched()
    {
        Assert.Contains("dialog: EarnHintsDialog", Run("play 1 1", "press Hint"));
        Run("video skip");
        // A skipped video grants no hints; a watched one does, and the Solve button then shows
        // three.
        Assert.Equal(0, PlayerPrefs.GetInt("Hints"));
        Assert.Contains("dialog: CongratsDialog", Run("video"));
        Assert.Contains("Solve (3)", Run("press Restart"));
    }

    [Fact]
    public void BannerAtStartInterstitialOnceEach180Seconds()
    {
        // 170 seconds is short of 180, so no interstitial yet. After 15 more seconds (185), the
        // first Restart shows one and the second does not. Another 180 seconds allows exactly one
        // more.
        Run("play 1 1", "wait 170", "press Restart");
        Assert.Equal(1, Printed("ad: banner loaded"));
        Assert.Equal(0, Printed("interstitial"));
        Run("wait 15", "press Restart", "press Restart");
        Assert.Equal(1, Printed("interstitial"));
        Run("wait 180", "press Restart");
        Assert.Equal(2, Printed("interstitial"));
    }

    [Fact]
    public void TapPushesThenPullsBack()
    {
        string shown = Run("play 1 2", "tap 2 0");
        Assert.Contains("1  # . + . #\n2  # > A O #", shown);
        Assert.Contains("1  # . . . #\n2  # > A O #", Run("tap 2 0"));
        int[] before = Live;
        Assert.Contains("UNDO (2)", Run("tap 3 3"));
        Assert.Equal(before, Live);
        Run("tap 1 2");
        Assert.Equal(1, Printed("sound: Target"));
    }

    [Fact]
    public void PushRules()
    {
        // The level is added with pack 1, which play 2 3 loads as the third level of the second
        // pack. Its 25 values fill five rows of five.
        LevelCreator.instance.Levels.Add(new Level { pack = 1, Slots = { 4, 2, 8, 0, 0, 4, 2, 1, 0, 0, 4, 2, 2, 7, 0, 0, 5, 0, 5, 4, 0, 0, 0, 0, 7 } });
        Run("play 2 3");
        int[] start = Live;
        // Blocked by a pipe, a wall and the edge: nothing changes.
        Run("tap 0 0", "tap 0 1", "tap 4 3");
        Assert.Equal(start, Live);
        Assert.DoesNotContain(Board.instance.AllGears, x => x.isOn);
        Assert.Equal(0, GameManager.instance.MoveCount);
        // A row of two cars, the front one onto the target.
        Run("tap 0 2");
        // With five cells a row, Skip(10).Take(5) selects row 2.
        Assert.Equal(new[] { 4, 0, 2, 2, 0 }, Live.Skip(10).Take(5));
        // The car's transform must end exactly at slot 13's board position, so its motion has
        // finished.
        Assert.Equal(Board.instance.GetSlotPosition(13), Board.instance.GetSlotTransform(13).position);
        // The extended piston at (1,2) blocks the gear below it.
        Run("tap 1 3");
        Assert.Equal(1, GameManager.instance.MoveCount);
        // A car pushed off a target leaves the target behind.
        Run("tap 3 3");
        // Index 8 is 1*5+3 (column 3, row 1) and 13 is 2*5+3 (column 3, row 2).
        Assert.Equal((2, 7), (Live[8], Live[13]));
    }

    [Fact]
    public void UndoRestoresAndKeepsFive()
    {
        Run("play 1 2");
        GearAction gear = Board.instance.AllGears[0];
        Transform car = Board.instance.GetSlotTransform(7);
        Vector3 carAt = car.position;
        int[] start = Live;
        Run("tap 2 0");
        Assert.Contains("UNDO (0)", Run("undo"));
        Assert.Equal(start, Live);
        Assert.Equal((carAt, 7, false), (car.position, car.GetComponent<Slot>().Pos, gear.isOn));
        Assert.Equal(gear.transform.position, gear.Piston.position);

        // Six taps leave the undo count at five, so history holds at most five moves.
        Assert.Contains("UNDO (5)", Run("tap 2 0", "tap 2 0", "tap 2 0", "tap 2 0", "tap 2 0", "tap 2 0"));
        gear.OnClick();
        GameManager.instance.OnClickUndo();
        Assert.Equal(5, GameManager.instance.MoveCount);
        // Settle lets the pending motion from the direct calls finish before the undo commands
        // run.
        Host.Settle();
        // Six undos against five entries stop at zero.
        Assert.Contains("UNDO (0)", Run("undo", "undo", "undo", "undo", "undo", "undo"));

        Assert.Contains("UNDO (2)", Run("play 1 2", "tap 2 0", "tap 1 2", "undo"));
    }

    [Fact]
    public void WinShrinksCarsAndScoresStars()
    {
        string shown = Run("play 1 1", "tap 0 2");
        Assert.Contains("2  > + @ . #", shown);
        Assert.Contains("panel: stars *** | Home | Restart | Level | NextLevel\n", shown);
        Assert.Equal(3, PlayerPrefs.GetInt("0_0"));
        // Waiting 50 seconds gives two stars and 91 gives one. Each win overwrites the saved 0_0
        // value, even when the score is lower.
        Assert.Contains("stars **-", Run("play 1 1", "wait 50", "tap 0 2"));
        Assert.Equal(2, PlayerPrefs.GetInt("0_0"));
        Assert.Contains("stars *--", Run("play 1 1", "wait 91", "tap 0 2"));
        Assert.Equal(1, PlayerPrefs.GetInt("0_0"));

        Run("play 2 2");
        GameManager.Level = 39;
        Assert.Contains("| Level | Rate\n", Run("tap 2 0", "tap 0 2"));
    }

    [Fact]
    public void SolveWithHintPlaysTheSolution()
    {
        PlayerPrefs.SetInt("Hints", 1);
        Run("play 2 2");
        GameManager.instance.OnClickBtn("Hint");
        // Ninety steps of 1/60 second advance 1.5 seconds, letting the hint's solution play out.
        for (int i = 0; i < 90; i++)
            Engine.Step(1f / 60);
        Board board = Board.instance;
        Assert.True(board.AllGears[0].isOn);
        GameManager.instance.OnClickBtn("Restart");
        Host.Settle();
        // Restart here keeps the same board object, and the finished level stays scored at one
        // star under 1_1.
        Assert.True(board == Board.instance);
        Assert.Contains("Solve (0) | UNDO (0)", Host.Show());
        Assert.Contains("panel: stars *--", Host.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("1_1"));
    }

    [Fact]
    public void EveryShippedLevelIsSolvedByItsSolution()
    {
        foreach (IGrouping<int, Level> pack in LevelCreator.instance.Levels.GroupBy(x => x.pack))
            for (int i = 0; i < pack.Count(); i++)
            {
                // Pack keys start at zero, so the command adds one. Each solution cell becomes
                // column cell % Width and row cell / Width: cell 7 with width 5 is tap 2 1.
                Run($"play {pack.Key + 1} {i + 1}");
                Assert.Equal(Host.Width * Host.Height, pack.ElementAt(i).Slots.Count);
                foreach (int cell in pack.ElementAt(i).Solution)
                    Run($"tap {cell % Host.Width} {cell / Host.Width}");
                Assert.True(GameManager.instance.GameOverPanel.activeSelf, $"pack {pack.Key + 1} level {i + 1}");
            }
    }
}
