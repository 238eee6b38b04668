/*
 * Holds one undo snapshot: the moved gear's ID and on-state, copies of the live board and target
 * lists, and for each car and gear its transform, saved world position, board index and piston
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UndoDataClass
{
    public int GearID;
    public bool IsGearOn;
    public List<TransformDataClass> AllGearsAndCarsPositions = new List<TransformDataClass>();
    public Level LiveBoard;
    public List<TargetClass> Targets = new List<TargetClass>();
    public List<TargetClass> LastTargets = new List<TargetClass>();
}

[Serializable]
public class TransformDataClass
{
    public Transform transform;
    public Vector3 position;
    public int pos;
    public Vector3 gearPosition;
}
