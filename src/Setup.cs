/*
 * Builds a random puzzle from the board's cells and watches for it being solved. Start copies its
 * colours into FlowLine's shared static fields and numbers the cells in FindObjectsOfType order.
 * It gives each cell its orthogonal neighbours that are not disabled. It then links every cell to
 * one random neighbour and records the flows that result as each cell's goal, and resets the
 * board. Every link a cell reports starts CheckWin, which raises OnWin one frame later once every
 * cell matches its goal. Start must run before any link is reported, because cells is filled
 * there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Setup : MonoBehaviour
{
    public delegate void WinAction();
    public static event WinAction OnWin;

    public Gradient gradient;
    public Color offCoinColor, onTextColor, offTextColor;
    public Color lineStartColor, underLineColor, lineEndColor, goalColor, highlightedColor;
    public List<int> disabledCells = new List<int>();

    List<FlowLine> cells;

    private void Start()
    {
        FlowLine.gradient = gradient;
        FlowLine.offCoinColor = offCoinColor;
        FlowLine.onTextColor = onTextColor;
        FlowLine.offTextColor = offTextColor;
        FlowLine.lineStartColor = lineStartColor;
        FlowLine.underLineColor = underLineColor;
        FlowLine.lineEndColor = lineEndColor;
        FlowLine.goalColor = goalColor;
        FlowLine.highlightedColor = highlightedColor;
        FlowLine.inPlay = true;

        cells = new List<FlowLine>(FindObjectsOfType<FlowLine>());
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].index = i;
            if (disabledCells.Contains(i)) cells[i].SetDisabled();
        }
        foreach (FlowLine cell in cells)
        {
            foreach (FlowLine other in cells)
            {
                // A Manhattan distance of 1 means left, right, up or down. A disabled cell is
                // never added as anyone's neighbour, though it still gets neighbours of its own.
                if (Mathf.Abs(cell.x - other.x) + Mathf.Abs(cell.y - other.y) == 1 && !other.IsDisabled()) cell.AddNeighbor(other);
            }
            cell.mute = true;
            // Mute stays on only while the random links are made and the goals recorded, and is
            // cleared before Reset.
            cell.SetCurrentFlow(1);
        }
        // Each goal is what a random link from every cell (SetFlow cuts loops) brings.
        foreach (FlowLine cell in cells)
        {
            if (cell.neighbors.Count > 0) cell.SetFlow(cell.neighbors[Random.Range(0, cell.neighbors.Count)], 0);
        }
        List<float> goals = new List<float>();
        foreach (FlowLine cell in cells)
        {
            cell.SetGoalFlow(cell.GetCurrentFlow());
            // goals keeps each distinct flow once and is sorted ascending into
            // FlowLine.uniqueValues: flows 1, 3, 1, 2 give [1, 2, 3].
            if (!goals.Contains(cell.GetCurrentFlow())) goals.Add(cell.GetCurrentFlow());
        }
        goals.Sort();
        FlowLine.uniqueValues = goals;
        foreach (FlowLine cell in cells)
        {
            cell.mute = false;
            cell.Reset();
            cell.OnFlowConnect += FlowConnected;
        }
    }

    void FlowConnected(bool add, int from, int to, int prev)
    {
        StartCoroutine(CheckWin());
    }

    IEnumerator CheckWin()
    {
        // An unlink is announced before its values move.
        yield return null;
        // After a win inPlay is false, so later links neither check again nor raise OnWin a second
        // time.
        if (!FlowLine.inPlay) yield break;
        foreach (FlowLine cell in cells)
        {
            if (!cell.Matches()) yield break;
        }
        FlowLine.inPlay = false;
        // Stored on every win, on the main board as well as the tutorial's.
        PlayerPrefs.SetInt("tutorialcomplete", 1);
        if (OnWin != null) OnWin();
    }

    public void HighLightNeedsFlow(bool on)
    {
        foreach (FlowLine cell in cells)
        {
            if (!cell.NeedsFlow()) continue;
            if (on) cell.HighLight(); else cell.DeHighLight();
        }
    }
}
