/*
 * Builds the playable board from level data for the current pack and level, and holds the board
 * state that other scripts read and change. Start copies the chosen level into InitialBoard and
 * into a second copy, LiveBoard. LoadBoard then walks the scene's cell transforms by index,
 * replacing gear cells with instantiated gear prefabs and re-spriting every other cell by its type
 * code. Tunnel cells are recorded as targets, which TargetSoundsControl compares against LiveBoard
 * to play a sound when a car newly sits on one. In hint mode, the stored solution is replayed one
 * gear click at a time, and each completed gear triggers the next click through OnGearCompleted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class TargetClass
{
    /// <summary>
    /// Board index of a tunnel cell.
    /// </summary>
    public int FirstPos;
}

public class Board : MonoBehaviour
{
    /// <summary>
    /// Overwritten in every Awake, so the Board that wakes last is the one other scripts reach.
    /// </summary>
    public static Board instance = null;

    public Sprite Sprite_Walkable;
    public Sprite Sprite_NonWalkable;
    /// <summary>
    /// Four sprites per level pack, picked as 4 * LevelPack + tier in GetSprite.
    /// </summary>
    public Sprite[] Cars;
    public Sprite Sprite_GearLeft;
    public Sprite Sprite_GearRight;
    public Sprite Sprite_GearUp;
    public Sprite Sprite_GearDown;
    public Sprite Sprite_Target;
    public Sprite Sprite_Pipe;

    public GameObject GearSlotPrefab;
    /// <summary>
    /// In hint mode, V_OnGearCompleted is added here so that each completed gear schedules the next
    /// solution step.
    /// </summary>
    public OnGearCompletedDelegate OnGearCompleted;

    /// <summary>
    /// The level as loaded; in hint mode its Solution list is consumed one step at a time.
    /// </summary>
    [HideInInspector]
    public Level InitialBoard;
    /// <summary>
    /// Current type code per cell; TargetSoundsControl reads it, and GameManager snapshots and
    /// restores it for undo.
    /// </summary>
    [HideInInspector]
    public Level LiveBoard;

    /// <summary>
    /// Must be ordered so that entry i matches level cell i when LoadBoard runs. After that, gear
    /// cells are replaced and appended at the end, so list order no longer matches board position
    /// and Slot.Pos must be used.
    /// </summary>
    public List<Transform> Slots = new List<Transform>();
    /// <summary>
    /// Captured in index order before any replacement, so GetSlotPosition(i) stays valid for every
    /// board index.
    /// </summary>
    public List<Vector3> SlotPositions = new List<Vector3>();
    public List<TargetClass> Targets = new List<TargetClass>();
    public List<TargetClass> LastTargets = new List<TargetClass>();
    /// <summary>
    /// Filled in creation order; GameManager's undo uses an index into this list as the gear ID.
    /// </summary>
    public List<GearAction> AllGears = new List<GearAction>();


    // Use this for initialization

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // GameManager.Level is an index within the filtered pack; for example, pack 1 with Level 3
        // selects the fourth level whose pack is 1.
        var FilteredLevel = LevelCreator.instance.Levels.Where(x => x.pack == GameManager.LevelPack).ToList();
        var LOADEDLEVELS = new List<Level>();
        for (int i = 0; i < FilteredLevel.Count; i++)
        {
            // Slots and Solution are assigned by reference here, so these entries share lists with
            // LevelCreator's levels.
            LOADEDLEVELS.Add(new Level { foldout = FilteredLevel[i].foldout, pack = FilteredLevel[i].pack, Solution = FilteredLevel[i].Solution, Slots = FilteredLevel[i].Slots });
        }
        InitialBoard = new Level
        {
            foldout = LOADEDLEVELS[GameManager.Level].foldout,
            pack = LOADEDLEVELS[GameManager.Level].pack
        };
        // Slots and Solution are refilled element by element from the selected level rather than
        // assigned.
        InitialBoard.Slots.Clear();
        InitialBoard.Solution.Clear();
        for (int i = 0; i < LOADEDLEVELS[GameManager.Level].Slots.Count; i++)
        {
            InitialBoard.Slots.Add(LOADEDLEVELS[GameManager.Level].Slots[i]);
        }
        for (int i = 0; i < LOADEDLEVELS[GameManager.Level].Solution.Count; i++)
        {
            InitialBoard.Solution.Add(LOADEDLEVELS[GameManager.Level].Solution[i]);
        }
        // Solution is the same list object as InitialBoard.Solution, so steps removed during a
        // hint also disappear from LiveBoard.Solution.
        LiveBoard = new Level { foldout = InitialBoard.foldout, pack = InitialBoard.pack, Solution = InitialBoard.Solution };
        LiveBoard.Slots.Clear();
        for (int i = 0; i < InitialBoard.Slots.Count; i++)
        {
            LiveBoard.Slots.Add(InitialBoard.Slots[i]);
        }
        // Must run before the hint coroutine, which looks up the gear components this call
        // creates.
        LoadBoard(InitialBoard);

        if (GameManager.IsHint)
        {
            // With an empty solution the error is logged and hint replay is skipped; the board
            // stays playable by hand.
            if (InitialBoard.Solution.Count < 1)
            {
                Debug.LogError("Hiç bir çözüm bulunamadı !");
                return;
            }

            // Subscribed before the first step so that every completed gear can schedule the next
            // one.
            OnGearCompleted += V_OnGearCompleted;
            StartCoroutine(DoNextHintEvent(1.0f));
        }
    }

    private IEnumerator DoNextHintEvent(float _delay)
    {
        // The step is taken and removed before the wait, so V_OnGearCompleted already sees the
        // reduced count.
        int _pos = InitialBoard.Solution[0];
        InitialBoard.Solution.RemoveAt(0);

        yield return new WaitForSeconds(_delay);

        // Searches by Slot.Pos rather than list index, because gears were appended out of order;
        // only an entry carrying a GearAction qualifies.
        Transform _slot = Slots.FirstOrDefault(x => x.GetComponent<Slot>().Pos == _pos && x.GetComponent<GearAction>());
        GearAction _gear = _slot != null ? _slot.GetComponent<GearAction>() : null;

        if (_gear == null)
        {
            Debug.LogError("Çözüm esnasında yanlış slot seçimi!");
            yield break;
        }

        _gear.OnClick();
    }

    private void V_OnGearCompleted()
    {
        // Replay stops once Solution is empty; later steps wait 0.6 s, against 1.0 s before the
        // first.
        if (InitialBoard.Solution.Count > 0)
        {
            StartCoroutine(DoNextHintEvent(0.6f));
        }
    }

    private void OnDestroy()
    {
        if (OnGearCompleted != null)
        {
            OnGearCompleted -= V_OnGearCompleted;
        }
    }

    // Level Editorda tahtayı oluşturmak için ayrı ayrı parçaları anlamlandıralım
    #region BoardHandling

    // Editordan level verisini alarak oynanacak boarda yükleme
    private void LoadBoard(Level _level)
    {
        // Slot: 0 Walkable, 1 Nonwalkable, 2 Cars, 3 Left, 4 Right, 5 Up, 6 Down
        List<Transform> changedSlotsList = new List<Transform>();
        // Old cells are collected and destroyed after the loop, because the loop indexes Slots by
        // i and removing entries inside it would shift later indices.
        List<GameObject> destroyList = new List<GameObject>();

        // Alınan Bilgileri normal tahtaya da ekleme (for doğru yerleştirme yapabilmek için lazım)
        for (int i = 0; i < Slots.Count; i++)
        {
            // One entry per cell index, taken before any cell is swapped out.
            SlotPositions.Add(Slots[i].position);

            // Down direction Gear
            if (_level.Slots[i] == (int)SlotType.GearDown)
            {
                GameObject Gear = Instantiate(GearSlotPrefab, Slots[i].transform.parent);
                Gear.transform.localPosition = Slots[i].transform.localPosition;
                // Rotations about z by direction: Down 0, Up -180, Right 90, Left -90 degrees.
                Gear.transform.localRotation = Quaternion.Euler(0, 0, 0);
                Gear.name = Slots[i].name;
                Gear.GetComponent<GearAction>().gearDirection = GearDirection.Down;
                Gear.GetComponent<Slot>().Pos = i;
                Gear.GetComponent<Slot>().Type = (int)SlotType.GearDown;

                // The replacement takes the old cell's parent, local position and name, with Pos
                // set to i so lookups by position still find it.
                changedSlotsList.Add(Gear.transform);
                destroyList.Add(Slots[i].gameObject);

                AllGears.Add(Gear.GetComponent<GearAction>());

            }
            // Up direction Gear
            else if (_level.Slots[i] == (int)SlotType.GearUp)
            {
                GameObject Gear = Instantiate(GearSlotPrefab, Slots[i].transform.parent);
                Gear.transform.localPosition = Slots[i].transform.localPosition;
                Gear.transform.localRotation = Quaternion.Euler(0, 0, -180);
                Gear.name = Slots[i].name;
                Gear.GetComponent<GearAction>().gearDirection = GearDirection.Up;
                Gear.GetComponent<Slot>().Pos = i;
                Gear.GetComponent<Slot>().Type = (int)SlotType.GearUp;

                changedSlotsList.Add(Gear.transform);
                destroyList.Add(Slots[i].gameObject);

                AllGears.Add(Gear.GetComponent<GearAction>());
            }
            // Right direction Gear
            else if (_level.Slots[i] == (int)SlotType.GearRight)
            {
                GameObject Gear = Instantiate(GearSlotPrefab, Slots[i].transform.parent);
                Gear.transform.localPosition = Slots[i].transform.localPosition;
                Gear.transform.localRotation = Quaternion.Euler(0, 0, 90);
                Gear.name = Slots[i].name;
                Gear.GetComponent<GearAction>().gearDirection = GearDirection.Right;
                Gear.GetComponent<Slot>().Pos = i;
                Gear.GetComponent<Slot>().Type = (int)SlotType.GearRight;

                changedSlotsList.Add(Gear.transform);
                destroyList.Add(Slots[i].gameObject);

                AllGears.Add(Gear.GetComponent<GearAction>());
            }
            // Left direction Gear
            else if (_level.Slots[i] == (int)SlotType.GearLeft)
            {
                GameObject Gear = Instantiate(GearSlotPrefab, Slots[i].transform.parent);
                Gear.transform.localPosition = Slots[i].transform.localPosition;
                Gear.transform.localRotation = Quaternion.Euler(0, 0, -90);
                Gear.name = Slots[i].name;
                Gear.GetComponent<GearAction>().gearDirection = GearDirection.Left;
                Gear.GetComponent<Slot>().Pos = i;
                Gear.GetComponent<Slot>().Type = (int)SlotType.GearLeft;

                changedSlotsList.Add(Gear.transform);
                destroyList.Add(Slots[i].gameObject);

                AllGears.Add(Gear.GetComponent<GearAction>());
            }
            // Car changed sprite
            else if (_level.Slots[i] == (int)SlotType.Car)
            {
                Slots[i].GetComponent<SpriteRenderer>().sprite = GetSprite(_level.Slots[i]);
                // Sorting order 1010 draws cars above the other cell sprites.
                Slots[i].GetComponent<SpriteRenderer>().sortingOrder = 1010;
                Slots[i].GetComponent<Slot>().Pos = i;
                Slots[i].GetComponent<Slot>().Type = (int)SlotType.Car;
            }
            // Change sprites only, for the rest
            // 0 Walkable, 1 Nonwalkable, 7 Target, 8 Pipe
            else
            {
                Slots[i].GetComponent<SpriteRenderer>().sprite = GetSprite(_level.Slots[i]);
                Slots[i].GetComponent<Slot>().Pos = i;
                Slots[i].GetComponent<Slot>().Type = _level.Slots[i];
                if (_level.Slots[i] == (int)SlotType.Tunel)
                {
                    // Targets and LastTargets get separate objects with equal FirstPos.
                    Targets.Add(new TargetClass() { FirstPos = i });
                    LastTargets.Add(new TargetClass() { FirstPos = i });
                }
            }
        }

        // Yeni Slotes ekleme Slottaki objelere

        foreach (GameObject g in destroyList)
        {
            Slots.Remove(g.transform);
            Destroy(g);
        }

        foreach (Transform t in changedSlotsList)
        {
            Slots.Add(t);
        }

        // Keeps only entries that are not null under Unity's == null, dropping unassigned or
        // destroyed transforms.
        Slots = Slots.Where(x => x != null).ToList();
    }

    public void TargetSoundsControl()
    {
        // Collects the targets whose cell currently holds a car in LiveBoard; the inner loop
        // matches only j == FirstPos.
        var TargetList = new List<TargetClass>();
        for (int i = 0; i < Targets.Count; i++)
        {
            for (int j = 0; j < LiveBoard.Slots.Count; j++)
            {
                if (Targets[i].FirstPos == j && LiveBoard.Slots[j] == (int)SlotType.Car)
                {
                    TargetList.Add(Targets[i]);
                }
            }
        }

        for (int i = 0; i < TargetList.Count; i++)
        {
            // Contains compares references, since TargetClass does not override Equals; an entry
            // counts as already occupied only when LastTargets holds that same object from
            // Targets.
            if (!LastTargets.Contains(TargetList[i]))
            {
                SoundManager.instance.PlaySound("Target");
            }
        }
        // The occupied set is kept for the next call, so the sound plays on the change rather than
        // every call.
        LastTargets = TargetList;
    }

    public Sprite GetSprite(int id)
    {
        // 0 Walkable, 1 Nonwalkable, 2 Cars, 3 Left, 4 Right, 5 Up, 6 Down, 7 Target
        switch (id)
        {
            case (int)SlotType.Walkable: return Sprite_Walkable;
            case (int)SlotType.NonWalkable: return Sprite_NonWalkable;
            case (int)SlotType.Car:
                // Tier by one-based level number: 1–9 tier 0, 10–19 tier 1, 20–29 tier 2, 30 and
                // up tier 3. For example, Level index 12 is level 13, which is tier 1; in pack 2
                // that gives Cars[9].
                if ((GameManager.Level + 1) < 10)
                {
                    return Cars[0 + (4 * GameManager.LevelPack)];
                }
                else if ((GameManager.Level + 1) < 20)
                {
                    return Cars[1 + (4 * GameManager.LevelPack)];
                }
                else if ((GameManager.Level + 1) < 30)
                {
                    return Cars[2 + (4 * GameManager.LevelPack)];
                }
                else
                {
                    return Cars[3 + (4 * GameManager.LevelPack)];
                }
            case (int)SlotType.GearLeft: return Sprite_GearLeft;
            case (int)SlotType.GearRight: return Sprite_GearRight;
            case (int)SlotType.GearUp: return Sprite_GearUp;
            case (int)SlotType.GearDown: return Sprite_GearDown;
            case (int)SlotType.Tunel: return Sprite_Target;
            case (int)SlotType.Pipe: return Sprite_Pipe;
            default:
                // Codes not listed fall back to the walkable sprite.
                return Sprite_Walkable;
        }
    }

    public Transform GetSlotTransform(int pos)
    {
        Transform t = Slots.FirstOrDefault(x =>
        {
            // Floor cells are skipped, so on a position shared by a tunnel and a car the car's
            // transform is returned. Gears, cars and pipes can match.
            return x != null
            && x.GetComponent<Slot>().Pos == pos
            && x.GetComponent<Slot>().Type != (int)SlotType.Walkable
            && x.GetComponent<Slot>().Type != (int)SlotType.NonWalkable
            && x.GetComponent<Slot>().Type != (int)SlotType.Tunel;
        });

        if (t == null)
        {
            Debug.Log("BOŞ! " + "pos : " + pos);
        }

        return t;
    }

    public Vector3 GetSlotPosition(int pos)
    {
        // Indexed by board position; an out-of-range pos throws.
        return SlotPositions[pos];
    }

    #endregion
}
