using UnityEngine;

/// <summary>
/// The slot codes of a level's cells. Tunel is a target.
/// </summary>
public enum SlotType
{
    Walkable = 0,
    NonWalkable = 1,
    Car = 2,
    GearLeft = 3,
    GearRight = 4,
    GearUp = 5,
    GearDown = 6,
    Tunel = 7,
    Pipe = 8
}

/// <summary>
/// The board cell (Pos) and slot code (Type) of a scene object. Cars and gears keep their Type and
/// change Pos as they are pushed.
/// </summary>
public class Slot : MonoBehaviour
{
    public int Pos;
    public int Type;
}
