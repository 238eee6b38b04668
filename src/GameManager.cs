/*
 * Runs the play scene's UI and flow around the Board. This covers a clock that colors the timer
 * and later decides the star rating, a bounded undo history of board snapshots, the timed
 * end-of-level sequence and the button handlers. The static Level, LevelPack and IsHint fields
 * carry the selection and hint mode across scene loads, and Board reads them in its Start. OnMoved
 * snapshots Board state for OnClickUndo to restore. GameOver starts a chain of delayed calls: a
 * tunnel animation, then the results panel, then stars saved to PlayerPrefs per pack and level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Zero-based index of the level within the current pack.
    /// </summary>
    public static int Level = 0;
    public static GameManager instance;
    public static int LevelPack = 0;
    /// <summary>
    /// Set before reloading the Game scene to replay the solution. While set, moves are not
    /// recorded, undo and buttons are blocked, and the result is one star.
    /// </summary>
    public static bool IsHint;

    public Image SoundImage;
    public Sprite SoundOn, SoundOff;
    public Text HintText;
    public Text LevelText, LevelPackText;
    public Text TimeText;

    public GameObject TunnelPrefab;

    [Header("Game Over")]
    public GameObject GameOverPanel;
    public Sprite StarOn, StarOff;
    public Image Star1, Star2, Star3;
    public Button btn1, btn2, btn3;
    public GameObject NextLevelButton;
    public GameObject RateButton;
    /// <summary>
    /// Stops the clock and blocks move recording and undo.
    /// </summary>
    private bool isGameOver;

    [Header("Undo")]
    public Text UndoText;
    /// <summary>
    /// Holds at most five snapshots, newest last.
    /// </summary>
    public List<UndoDataClass> UndoHistory = new List<UndoDataClass>();
    /// <summary>
    /// Kept equal to the UndoHistory count and shown on the undo button.
    /// </summary>
    public int MoveCount;

    #region MAIN
    private float _time;
    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        MoveCount = 0;
        UndoText.text = "UNDO (0)";

        // A stored value of 0, which is also the default, means sound on; 1 mutes through the
        // global listener volume.
        if (PlayerPrefs.GetInt("sound", 0) == 0)
        {
            SoundImage.sprite = SoundOn;
            AudioListener.volume = 1;
        }
        else
        {
            SoundImage.sprite = SoundOff;
            AudioListener.volume = 0;

        }

        HintText.text = "Solve (" + PlayerPrefs.GetInt("Hints", 0) + ")";
        LevelText.text = "Level " + (Level + 1).ToString();
        LevelPackText.text = "Level Pack " + (LevelPack + 1).ToString();

        GameOverPanel.SetActive(false);
    }

    void Update()
    {
        if (!isGameOver)
        {
            // Accumulates only until game over, so the value left afterwards is the solve time
            // that StarEvents rates.
            _time = _time + Time.deltaTime;
            // For example, 125.7 s gives minute 2 and second 5, displayed as "02:05".
            int minute = (int)(_time / 60);
            int second = (int)(_time - minute * 60);
            TimeText.text = minute.ToString("00") + ":" + second.ToString("00");
        }

        // Thresholds match the star rating: up to 45 s is white and three stars, up to 90 s is
        // yellow and two, and anything longer is red and one.
        if (_time > 0 && _time <= 45)
            TimeText.color = Color.white;
        else if (_time > 45 && _time <= 90)
            TimeText.color = Color.yellow;
        else
            TimeText.color = Color.red;

    }
    #endregion

    #region UNDO

    public void OnMoved(int gearID)
    {
        if (isGameOver || IsHint) return;

        MoveCount++;
        UndoText.text = "UNDO (" + MoveCount + ")";

        UndoDataClass undo = new UndoDataClass();
        undo.GearID = gearID;
        // Only the clicked gear's on-state is saved; undo restores just that gear's toggle.
        undo.IsGearOn = Board.instance.AllGears[gearID].isOn;

        undo.LiveBoard = new Level();
        undo.LiveBoard.foldout = Board.instance.LiveBoard.foldout;
        undo.LiveBoard.pack = Board.instance.LiveBoard.pack;


        // Every list is copied element by element so later board changes cannot alter the
        // snapshot.
        undo.LiveBoard.Solution = new List<int>();
        for (int i = 0; i < Board.instance.LiveBoard.Solution.Count; i++)
            undo.LiveBoard.Solution.Add(Board.instance.LiveBoard.Solution[i]);

        undo.LiveBoard.Slots = new List<int>();
        for (int i = 0; i < Board.instance.LiveBoard.Slots.Count; i++)
            undo.LiveBoard.Slots.Add(Board.instance.LiveBoard.Slots[i]);

        undo.Targets = new List<TargetClass>();
        for (int i = 0; i < Board.instance.Targets.Count; i++)
            undo.Targets.Add(new TargetClass
            {
                FirstPos = Board.instance.Targets[i].FirstPos,
            });

        undo.LastTargets = new List<TargetClass>();
        for (int i = 0; i < Board.instance.LastTargets.Count; i++)
            undo.LastTargets.Add(new TargetClass
            {
                FirstPos = Board.instance.LastTargets[i].FirstPos,
            });

        // Cars are found by Slot.Type and stored with their world position and board Pos.
        List<Transform> cars = Board.instance.Slots.Where(x => x != null && x.GetComponent<Slot>().Type == (int)SlotType.Car).ToList();

        undo.AllGearsAndCarsPositions = new List<TransformDataClass>();

        for (int i = 0; i < cars.Count; i++)
            undo.AllGearsAndCarsPositions.Add(new TransformDataClass
            {
                transform = cars[i].transform,
                position = cars[i].transform.position,
                pos = cars[i].GetComponent<Slot>().Pos,
            });

        // Gear entries also keep the piston position so undo can put it back through ForceMove.
        for (int i = 0; i < Board.instance.AllGears.Count; i++)
            undo.AllGearsAndCarsPositions.Add(new TransformDataClass
            {
                transform = Board.instance.AllGears[i].transform,
                position = Board.instance.AllGears[i].transform.position,
                pos = Board.instance.AllGears[i].transform.GetComponent<Slot>().Pos,
                gearPosition = Board.instance.AllGears[i].Piston.position,
            });


        UndoHistory.Add(undo);
        // On the sixth entry the oldest is dropped, and MoveCount goes from 6 back to 5 to stay
        // equal to the count.
        if (UndoHistory.Count > 5)
        {
            UndoHistory.RemoveAt(0);
            MoveCount--;
            UndoText.text = "UNDO (" + MoveCount + ")";
        }
    }

    public void OnClickUndo()
    {
        // Undo is refused while GearAction.IsWork is set, which GameOver also sets.
        if (isGameOver || GearAction.IsWork || IsHint) return;

        if (UndoHistory.Count > 0)
        {
            // The newest snapshot is restored and then removed, so repeated undos step back in
            // order.
            UndoDataClass lastUndo = UndoHistory[UndoHistory.Count - 1];

            // New lists are built from the snapshot rather than assigned, so the board and the
            // stored history never share a list.
            Board.instance.LiveBoard = new Level();
            Board.instance.LiveBoard.foldout = lastUndo.LiveBoard.foldout;
            Board.instance.LiveBoard.pack = lastUndo.LiveBoard.pack;


            Board.instance.LiveBoard.Solution = new List<int>();
            for (int i = 0; i < lastUndo.LiveBoard.Solution.Count; i++)
                Board.instance.LiveBoard.Solution.Add(lastUndo.LiveBoard.Solution[i]);

            Board.instance.LiveBoard.Slots = new List<int>();
            for (int i = 0; i < lastUndo.LiveBoard.Slots.Count; i++)
                Board.instance.LiveBoard.Slots.Add(lastUndo.LiveBoard.Slots[i]);

            Board.instance.Targets = new List<TargetClass>();
            for (int i = 0; i < lastUndo.Targets.Count; i++)
                Board.instance.Targets.Add(new TargetClass
                {
                    FirstPos = lastUndo.Targets[i].FirstPos,
                });

            Board.instance.LastTargets = new List<TargetClass>();
            for (int i = 0; i < lastUndo.LastTargets.Count; i++)
                Board.instance.LastTargets.Add(new TargetClass
                {
                    FirstPos = lastUndo.LastTargets[i].FirstPos,
                });

            // Only the gear recorded in the snapshot has its isOn reset; other gears keep their
            // current value.
            Board.instance.AllGears[lastUndo.GearID].isOn = lastUndo.IsGearOn;


            for (int i = 0; i < lastUndo.AllGearsAndCarsPositions.Count; i++)
            {
                // Each car and gear returns to its saved world position and board Pos; gears also
                // get their pistons moved.
                lastUndo.AllGearsAndCarsPositions[i].transform.position = lastUndo.AllGearsAndCarsPositions[i].position;
                lastUndo.AllGearsAndCarsPositions[i].transform.GetComponent<Slot>().Pos = lastUndo.AllGearsAndCarsPositions[i].pos;
                if (lastUndo.AllGearsAndCarsPositions[i].transform.GetComponent<GearAction>())
                {
                    GearAction ga = lastUndo.AllGearsAndCarsPositions[i].transform.GetComponent<GearAction>();
                    ga.ForceMove(lastUndo.AllGearsAndCarsPositions[i].gearPosition);
                }
            }



            UndoHistory.Remove(lastUndo);

            MoveCount--;
            UndoText.text = "UNDO (" + MoveCount + ")";
        }

    }

    #endregion

    #region GAME OVER

    public void GameOver()
    {
        isGameOver = true;
        // Setting IsWork here also blocks undo; the end sequence follows through delayed calls at
        // 0.15 s and then 1.2 s.
        GearAction.IsWork = true;
        SoundManager.instance.PlaySound("GameOver");
        Invoke("m_GameOver1", 0.15f);
    }

    void m_GameOver1()
    {
        List<Transform> cars = Board.instance.Slots.Where(x => x != null && x.GetComponent<Slot>().Type == (int)SlotType.Car).ToList();
        List<Transform> tunnels = Board.instance.Slots.Where(x => x != null && x.GetComponent<Slot>().Type == (int)SlotType.Tunel).ToList();

        List<Transform> foundTunnels = new List<Transform>();
        List<Transform> foundCars = new List<Transform>();

        for (int i = 0; i < cars.Count; i++)
        {
            for (int k = 0; k < tunnels.Count; k++)
            {
                // A car counts as arrived when its slot Pos equals a tunnel's Pos.
                if (cars[i].GetComponent<Slot>().Pos == tunnels[k].GetComponent<Slot>().Pos)
                {
                    // Each tunnel and car is added at most once, even when several pairs match.
                    if (!foundTunnels.Contains(tunnels[k]))
                        foundTunnels.Add(tunnels[k]);

                    if (!foundCars.Contains(cars[i]))
                        foundCars.Add(cars[i]);
                }
            }
        }



        for (int i = 0; i < foundTunnels.Count; i++)
        {
            GameObject tunnel = Instantiate(TunnelPrefab);
            // The tunnel prefab is parented to the tunnel cell, and its local transform is reset
            // so it sits exactly on that cell.
            tunnel.transform.SetParent(foundTunnels[i]);
            tunnel.transform.localPosition = Vector3.zero;
            tunnel.transform.localRotation = Quaternion.Euler(Vector3.zero);
            tunnel.transform.localScale = Vector3.one;
        }

        for (int i = 0; i < foundCars.Count; i++)
        {
            StartCoroutine(TunnelEffect(foundCars[i]));
        }

        Invoke("m_GameOver2", 1.2f);
    }

    IEnumerator TunnelEffect(Transform _car)
    {
        float timeToMove = 0.8f;
        Vector3 currentScale = _car.localScale;
        float t = 0f;
        SpriteRenderer _sprite = _car.GetComponent<SpriteRenderer>();

        // t goes from 0 to 1 over 0.8 s, and Lerp clamps it, so the final scale is zero. Alpha
        // follows the x scale, so a car at scale 1 fades from opaque to clear as it shrinks.
        while (t < 1)
        {
            t += Time.deltaTime / timeToMove;
            _car.localScale = Vector3.Lerp(currentScale, Vector3.zero, t);
            Color c = _sprite.color;
            c.a = _car.localScale.x;
            _sprite.color = c;
            yield return null;
        }
    }

    void m_GameOver2()
    {
        // The last pack at level index 39 or above has no next level, so Rate replaces Next; with
        // three packs, that means LevelPack 2.
        if (LevelCreator.instance.LevelPacks.Count - 1 <= LevelPack && Level >= 39)
        {
            NextLevelButton.SetActive(false);
            RateButton.SetActive(true);
        }
        else
        {
            NextLevelButton.SetActive(true);
            RateButton.SetActive(false);
        }

        // Stars are reset and buttons disabled until StarEvents finishes revealing them.
        Star1.sprite = StarOff;
        Star2.sprite = StarOff;
        Star3.sprite = StarOff;

        btn1.interactable = false;
        btn2.interactable = false;
        btn3.interactable = false;

        GameOverPanel.SetActive(true);

        StartCoroutine(StarEvents());
    }


    IEnumerator StarEvents()
    {
        float wait_time = 0.5f;
        // A hint solve is set to 200 s, which falls in the one-star branch.
        if (IsHint)
            _time = 200;

        if (_time > 0 && _time <= 45)
        {
            // The key is "pack_level"; for example, pack 1 level 4 gives "1_4". SetInt overwrites
            // any earlier rating for that level.
            PlayerPrefs.SetInt(LevelPack.ToString() + "_" + Level.ToString(), 3);

            yield return new WaitForSeconds(wait_time);
            Star1.sprite = StarOn;
            Star1.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star1");

            yield return new WaitForSeconds(wait_time);
            Star2.sprite = StarOn;
            Star2.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star2");

            yield return new WaitForSeconds(wait_time);
            Star3.sprite = StarOn;
            Star3.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star3");

        }
        else if (_time > 45 && _time <= 90)
        {
            PlayerPrefs.SetInt(LevelPack.ToString() + "_" + Level.ToString(), 2);

            yield return new WaitForSeconds(wait_time);
            Star1.sprite = StarOn;
            Star1.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star1");

            yield return new WaitForSeconds(wait_time);
            Star2.sprite = StarOn;
            Star2.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star2");
        }
        else
        {
            PlayerPrefs.SetInt(LevelPack.ToString() + "_" + Level.ToString(), 1);

            yield return new WaitForSeconds(wait_time);
            Star1.sprite = StarOn;
            Star1.GetComponent<ParticleSystem>().Play();
            SoundManager.instance.PlaySound("Star1");
        }

        // Hint mode ends once the result has been shown.
        IsHint = false;
        yield return new WaitForSeconds(wait_time / 3);
        btn1.interactable = true;
        btn2.interactable = true;
        btn3.interactable = true;
    }
    #endregion
    #region EVENTS
    public void OnClickBtn(string _event)
    {

        // Every press first asks ADSManager for an interstitial, which shows only when its timer
        // allows; in hint mode, the press then does nothing else.
        if (ADSManager.instance != null)
            ADSManager.instance.ShowInterstitialAds();

        if (IsHint)
            return;

        switch (_event)
        {
            case "Hint":
                // Spends one hint and reloads Game with IsHint set, so Board replays the solution.
                if (PlayerPrefs.GetInt("Hints") > 0)
                {
                    PlayerPrefs.SetInt("Hints", PlayerPrefs.GetInt("Hints") - 1);
                    SoundManager.instance.PlaySound("Hint");
                    IsHint = true;
                    SceneManager.LoadScene("Game");
                }
                else
                    GenericDialogSystem.instance.ShowDialog("EarnHintsDialog");
                break;
            case "Home":
                SceneManager.LoadScene("Menu");
                SoundManager.instance.PlaySound("ButtonClick");
                IsHint = false;
                break;
            case "Sound":
                SoundManager.instance.PlaySound("ButtonClick");
                if (PlayerPrefs.GetInt("sound", 0) == 0)
                {
                    PlayerPrefs.SetInt("sound", 1);
                    SoundImage.sprite = SoundOff;
                    AudioListener.volume = 0;
                }
                else
                {
                    PlayerPrefs.SetInt("sound", 0);
                    SoundImage.sprite = SoundOn;
                    AudioListener.volume = 1;
                }
                break;
            case "Restart":
                SoundManager.instance.PlaySound("ButtonClick");
                SceneManager.LoadScene("Game");
                IsHint = false;
                break;
            case "Level":
                SoundManager.instance.PlaySound("ButtonClick");
                SceneManager.LoadScene("SelectLevel");
                IsHint = false;
                break;
            case "Rate":
                MainMenuManager.Rate();
                break;
            case "NextLevel":
                SoundManager.instance.PlaySound("ButtonClick");
                List<Level> levels = LevelCreator.instance.Levels.Where(xv => xv.pack == LevelPack).ToList();
                // Advances within the pack if another level exists there; otherwise returns to
                // pack selection.
                if (GameManager.Level + 1 < levels.Count)
                {
                    GameManager.Level++;
                    SceneManager.LoadScene("Game");
                }
                else
                    SceneManager.LoadScene("SelectPack");
                IsHint = false;
                break;
        }
    }
    #endregion
}
