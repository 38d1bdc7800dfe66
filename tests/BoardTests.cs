/*
 * Tests for the flow board, each run on a freshly started Host with its own PlayerPrefs file and
 * with console output captured so that logged sound lines can be counted. Input reaches the board
 * either through simulated LeanTouch fingers or through Host.Command strings such as drag, tap,
 * hold and qr. Results are read back from FlowLine members and from Host.Screen. Solve searches
 * for a set of links that meets every goal, and the goal and win tests replay that solution as
 * drags.
 */
using System;
using System.IO;
using System.Linq;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Object = UnityEngine.Object;

public class BoardTests
{
    /// <summary>
    /// Holds everything written to Console, which Sounds scans line by line.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    FlowLine[] cells;

    public BoardTests()
    {
        // A new temporary prefs file per test keeps "tutorialcomplete" from carrying over between
        // tests.
        PlayerPrefs.path = Path.GetTempFileName();
        Console.SetOut(log);
        Host.Start();
        cells = Object.FindObjectsOfType<FlowLine>();
        // Clears the startup output so sound counts include only what the test itself triggers.
        log.GetStringBuilder().Clear();
    }

    FlowLine Cell(int x, int y) => cells.Single(c => c.x == x && c.y == y);

    static string Drag(FlowLine from, FlowLine to) => Host.Command($"drag {from.x} {from.y} {to.x} {to.y}");

    /// <summary>
    /// Trim removes a trailing '\r', so a "sound X" line matches exactly and longer tone strings do
    /// not.
    /// </summary>
    int Sounds(string sound) => log.ToString().Split('\n').Count(l => l.Trim() == "sound " + sound);

    // Links that meet every goal: each cell to one neighbour or none (-1), with no loop.
    int[] Solve(int[] to, int i = 0)
    {
        // All cells are assigned, so walk each cell's chain through to[] and add one to every cell
        // it visits, the starting cell included; for a→b→c with c at -1, a gets 1, b gets 2 and c
        // gets 3.
        if (i == cells.Length)
        {
            int[] value = new int[cells.Length];
            for (int j = 0; j < cells.Length; j++)
            {
                // This relies on cells[i].index being i, because to[k] is used both as a cell
                // index and as a position in to.
                for (int k = j, steps = 0; k >= 0; k = to[k], steps++)
                {
                    // A walk longer than the cell count can only be a loop, so this assignment is
                    // rejected.
                    if (steps > cells.Length) return null;
                    value[k]++;
                }
            }
            return cells.All(c => value[c.index] == c.GetGoalFlow()) ? to : null;
        }
        // Backtracking: try each neighbour and then null (no link), recursing on the next cell;
        // the first full match returns the same array, which has been filled in place.
        foreach (FlowLine next in cells[i].neighbors.Append(null))
        {
            // Unity's bool conversion treats a null FlowLine as false, which gives -1.
            to[i] = next ? next.index : -1;
            if (Solve(to, i + 1) != null) return to;
        }
        return null;
    }

    [Fact]
    public void DragToANeighbourLinksAndMovesTheValueDownTheChain()
    {
        // While dragging, only a neighbour under the finger grows and plays the value it would get.
        LeanFinger finger = LeanTouch.Press(new Vector2(0f, 0f));
        foreach (FlowLine cell in new[] { Cell(2, 0), Cell(1, 0) })
        {
            finger.ScreenPosition = new Vector2(cell.x, cell.y);
            Host.Wait(Host.Frame);
        }
        // The finger passed over (2,0) before stopping on (1,0), so only the cell under it at the
        // end stays enlarged.
        Assert.Equal(FlowLine.unselectedScaleSize, Cell(2, 0).background.transform.localScale);
        Assert.Equal(FlowLine.selectedScaleSize, Cell(1, 0).background.transform.localScale);
        Assert.Equal(1, Sounds("tone 2 1.00"));
        LeanTouch.Release(finger);
        Host.Wait(0.5f);
        Drag(Cell(1, 0), Cell(2, 0));
        Drag(Cell(0, 1), Cell(0, 0));
        // Chain (0,1)→(0,0)→(1,0)→(2,0): each cell counts itself plus every cell upstream, giving
        // 2, 3 and 4.
        Assert.Equal(new[] { 2, 3, 4 }, new[] { Cell(0, 0), Cell(1, 0), Cell(2, 0) }.Select(c => c.GetCurrentFlow()));
        Assert.Contains("cell 2,0: 4 ", Host.Screen());
        Cell(0, 1).Reset();
        Assert.Equal(0, Cell(0, 1).underline.positionCount);
    }

    [Fact]
    public void DropsElsewhereLinkNothingLoopsAreCutAndTapsUnlink()
    {
        Drag(Cell(0, 0), Cell(2, 0));
        // Drops at x 0.5, between cells, must neither link nor remove an existing link.
        Host.Command("drag 0 0 0.5 0");
        Assert.Null(Cell(0, 0).GetFlowTo());
        Drag(Cell(0, 0), Cell(1, 0));
        Host.Command("drag 0 0 0.5 0");
        Assert.Equal(Cell(1, 0), Cell(0, 0).GetFlowTo());
        // Linking back to (0,0) would close a loop, so (0,0)'s outgoing link is cut, leaving
        // (1,0)→(0,0) with flows 2 and 1.
        Drag(Cell(1, 0), Cell(0, 0));
        Assert.Null(Cell(0, 0).GetFlowTo());
        Assert.Equal(new[] { 2, 1 }, new[] { Cell(0, 0), Cell(1, 0) }.Select(c => c.GetCurrentFlow()));
        Host.Command("tap 1 0");
        Assert.Null(Cell(1, 0).GetFlowTo());
        Assert.Equal(1, Cell(0, 0).GetCurrentFlow());
        int[] noFlow = null;
        Cell(1, 0).OnNoFlowSelect += (x, y) => noFlow = new[] { x, y };
        // A tap on a cell that has no link raises OnNoFlowSelect with its coordinates instead.
        Host.Command("tap 1 0");
        Assert.Equal(new[] { 1, 0 }, noFlow);
    }

    [Fact]
    public void AMetGoalHidesItsLabelTakesItsColourAndTrills()
    {
        int[] to = Solve(new int[cells.Length]);
        // Picks a cell whose goal is above 1 and whose feeders in the solution all have goal 1, so
        // dragging those feeders alone meets it; First throws if the board has no such cell.
        FlowLine cell = cells.First(c => c.GetGoalFlow() > 1 && cells.Where(f => to[f.index] == c.index).All(f => f.GetGoalFlow() == 1));
        int goal = (int)cell.GetGoalFlow();
        foreach (FlowLine from in cells.Where(f => to[f.index] == cell.index)) Drag(from, cell);
        Host.Wait(1f);
        Assert.Equal("", cell.goalFlowText.text);
        // The colour is sampled at the goal's position among the unique values; for example, index
        // 1 of 4 values gives 0.25.
        Assert.Equal(FlowLine.gradient.Evaluate(Mathf.InverseLerp(0, FlowLine.uniqueValues.Count, FlowLine.uniqueValues.IndexOf(goal))), cell.background.color);
        Assert.Equal(1, Sounds($"tone {goal} 0.50"));
        Assert.Equal(3, Sounds($"tone {goal + 1} 1.00"));
    }

    [Fact]
    public void SolvingTheBoardWinsOnceStopsPlayAndPulsesTheButtonThreeTimes()
    {
        int wins = 0;
        Setup.WinAction count = () => wins++;
        Setup.OnWin += count;
        int[] to = Solve(new int[cells.Length]);
        foreach (FlowLine cell in cells.Where(c => to[c.index] >= 0)) Drag(cell, cells[to[cell.index]]);
        Setup.OnWin -= count;
        Assert.Equal(1, wins);
        Assert.False(FlowLine.inPlay);
        Assert.Equal(1, PlayerPrefs.GetInt("tutorialcomplete", 0));
        Image next = Object.FindObjectOfType<HighlightButton>().GetComponent<Image>();
        int pulses = 0;
        bool lit = false;
        // Counts falling edges of the blue channel below 0.6 over 250 frames; each edge is one
        // pulse, and the button must end on its normal colour.
        for (int frame = 0; frame < 250; frame++, Host.Wait(Host.Frame))
        {
            if (next.color.b < 0.6f && !lit) pulses++;
            lit = next.color.b < 0.6f;
        }
        Assert.Equal(3, pulses);
        Assert.Equal(next.GetComponent<Button>().colors.normalColor, next.color);
    }

    [Fact]
    public void HoldingTheHintHighlightsTheCellsThatNeedInflow()
    {
        Host.Command("hold");
        Host.Command("release");
        // The second hold checks that highlighting works again after a release.
        Host.Command("hold");
        Assert.All(cells, c => Assert.Equal(c.NeedsFlow(), c.highlighter.color.a > 0.5f));
        Host.Command("release");
        Host.Wait(1f);
        Assert.All(cells, c => Assert.Equal(Color.clear, c.highlighter.color));
        PressHoldButton hint = Object.FindObjectOfType<PressHoldButton>();
        hint.SetInteractable(false);
        Assert.Equal(hint.inactiveColor, hint.GetComponent<Image>().color);
    }

    [Fact]
    public void ReleasingAButtonClearsTheSelection()
    {
        Assert.EndsWith("selected: hint button", Host.Command("hold"));
        Assert.EndsWith("selected: -", Host.Command("release"));
    }

    [Fact]
    public void ADisabledCellTakesNoLinksAndIsHidden()
    {
        PlayerPrefs.SetInt("tutorialcomplete", 1);
        // Restarting with the tutorial marked complete loads a board that must contain exactly one
        // disabled cell, so cells is read again.
        Host.Start();
        cells = Object.FindObjectsOfType<FlowLine>();
        FlowLine hole = cells.Single(c => c.IsDisabled()), left = Cell(hole.x - 1, hole.y);
        Drag(left, hole);
        Drag(hole, left);
        Assert.Null(left.GetFlowTo());
        Assert.Null(hole.GetFlowTo());
        Assert.Contains($"cell {hole.x},{hole.y}: hidden", Host.Screen());
    }

    [Fact]
    public void AnEncodedTextShowsAsASpriteThatReadsBack()
    {
        GameObject display = Object.FindObjectOfType<QRCodeDisplay>().gameObject;
        // Toggling the display off and on resets it before the qr command.
        display.SetActive(false);
        display.SetActive(true);
        Host.Command("qr hello flow");
        Texture2D texture = Object.FindObjectOfType<QRCodeDisplay>().image.sprite.texture;
        byte[] gray = new byte[256 * 256];
        // Copies the red channel into a 256×256 Gray8 buffer, flipping rows because texture y runs
        // up from the bottom; i = 256 reads pixel (0, 254).
        for (int i = 0; i < gray.Length; i++) gray[i] = (byte)(texture.GetPixel(i % 256, 255 - i / 256).r * 255);
        LuminanceSource source = new RGBLuminanceSource(gray, 256, 256, RGBLuminanceSource.BitmapFormat.Gray8);
        Assert.Equal("hello flow", new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source))).Text);
        // qr with no text must return an error.
        Assert.StartsWith("error:", Host.Command("qr"));
    }
}
