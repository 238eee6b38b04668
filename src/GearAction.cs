using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GearDirection { Left, Right, Up, Down }

public delegate void OnGearCompletedDelegate();

/// <summary>
/// A gear with its piston. Tapped while retracted, it pushes the row of cars and gears in front of
/// it one cell on and extends the piston into the freed cell; tapped while extended, it pulls the
/// piston back.
/// </summary>
public class GearAction : MonoBehaviour
{
    /// <summary>
    /// Set while a gear moves, and by GameManager.GameOver. Taps are ignored while it is set.
    /// </summary>
    public static bool IsWork;

    public GearDirection gearDirection;
    public bool isOn;
    public Transform Piston;
    public float MoveTime = 0.25f;

    void Awake()
    {
        // Static, and left set by GameOver, so each new board starts with it clear.
        IsWork = false;
    }

    public void OnClick()
    {
        if (IsWork) return;

        Board board = Board.instance;
        int first = PistonCell();
        List<int> row = new List<int>();
        if (!isOn)
        {
            // The row is every car and gear from the piston's cell on. The cell past it must be
            // on the board, walkable or a target, and free of other pistons.
            int cell = first;
            while (cell >= 0 && board.LiveBoard.Slots[cell] >= (int)SlotType.Car && board.LiveBoard.Slots[cell] <= (int)SlotType.GearDown)
            {
                row.Add(cell);
                cell = NextCell(cell);
            }
            if (cell < 0 || board.AllGears.Any(x => x.isOn && x.PistonCell() == cell)
                || (board.LiveBoard.Slots[cell] != (int)SlotType.Walkable && board.LiveBoard.Slots[cell] != (int)SlotType.Tunel))
                return;
        }

        GameManager.instance.OnMoved(board.AllGears.IndexOf(this));

        List<Transform> pushed = row.Select(x => board.GetSlotTransform(x)).ToList();
        for (int i = row.Count - 1; i >= 0; i--)
        {
            int to = NextCell(row[i]);
            board.LiveBoard.Slots[to] = board.LiveBoard.Slots[row[i]];
            pushed[i].GetComponent<Slot>().Pos = to;
        }
        if (row.Count > 0)
            board.LiveBoard.Slots[first] = board.InitialBoard.Slots[first] == (int)SlotType.Tunel ? (int)SlotType.Tunel : (int)SlotType.Walkable;

        isOn = !isOn;
        StartCoroutine(Move(pushed, isOn ? board.GetSlotPosition(first) : transform.position));
    }

    /// <summary>
    /// Puts the piston at a world position at once.
    /// </summary>
    public void ForceMove(Vector3 position)
    {
        Piston.position = position;
    }

    private IEnumerator Move(List<Transform> pushed, Vector3 pistonTo)
    {
        IsWork = true;
        Board board = Board.instance;
        List<Vector3> from = pushed.Select(x => x.position).ToList();
        List<Vector3> to = pushed.Select(x => board.GetSlotPosition(x.GetComponent<Slot>().Pos)).ToList();
        Vector3 pistonFrom = Piston.position;
        float t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / MoveTime;
            for (int i = 0; i < pushed.Count; i++)
                pushed[i].position = Vector3.Lerp(from[i], to[i], t);
            Piston.position = Vector3.Lerp(pistonFrom, pistonTo, t);
            yield return null;
        }
        IsWork = false;

        board.TargetSoundsControl();
        if (board.Targets.All(x => board.LiveBoard.Slots[x.FirstPos] == (int)SlotType.Car))
            GameManager.instance.GameOver();
        if (board.OnGearCompleted != null)
            board.OnGearCompleted();
    }

    /// <summary>
    /// The cell in front of the gear, where its piston stands when out.
    /// </summary>
    private int PistonCell()
    {
        return NextCell(GetComponent<Slot>().Pos);
    }

    /// <summary>
    /// The nearest board cell straight on from a cell in the gear's direction, from the board's
    /// own slot positions; -1 past the edge.
    /// </summary>
    private int NextCell(int pos)
    {
        Vector3 step = gearDirection == GearDirection.Left ? new Vector3(-1, 0, 0)
            : gearDirection == GearDirection.Right ? new Vector3(1, 0, 0)
            : gearDirection == GearDirection.Up ? new Vector3(0, 1, 0) : new Vector3(0, -1, 0);
        Vector3 from = Board.instance.GetSlotPosition(pos);
        int next = -1;
        float nearest = float.MaxValue;
        for (int i = 0; i < Board.instance.SlotPositions.Count; i++)
        {
            Vector3 d = Board.instance.SlotPositions[i] - from;
            float along = d.x * step.x + d.y * step.y;
            float across = d.x * step.y - d.y * step.x;
            if (along > 0.01f && along < nearest && System.Math.Abs(across) < 0.01f)
            {
                nearest = along;
                next = i;
            }
        }
        return next;
    }
}
