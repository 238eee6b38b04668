using System;
using System.Collections.Generic;

/// <summary>
/// A level as the level editor saves it: a slot code (SlotType) for each board cell, and the cells
/// of the gears to tap, in order, to solve it.
/// </summary>
[Serializable]
public class Level
{
    public bool foldout;
    public int pack;
    public List<int> Slots = new List<int>();
    public List<int> Solution = new List<int>();
}
