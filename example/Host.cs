// The host's part, which Unity plays in the real game: it creates what lasts across scenes, builds
// the Game scene as the editor laid it out (blank placeholder sprites, named by what they show),
// drives frames, and turns a player's typed commands into taps and button presses.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Board cells are numbered row by row, so cell = row * Width + column; for example, column 2
    /// of row 3 is cell 17.
    /// </summary>
    public const int Width = 5, Height = 5;
    /// <summary>
    /// One simulated frame in seconds; "wait 0.5" rounds 0.5 / (1/60) to 30 frames.
    /// </summary>
    const float Frame = 1f / 60;
    const string Help = "commands: tap <column> <row> | undo | press Hint|Home|Sound|Restart|Level|Rate|NextLevel"
        + " | video [skip] | wait <seconds> | play <pack> <level> | quit";

    static void Main(string[] args)
    {
        Boot();
        // Exactly two arguments are taken as pack and level; any other count starts pack 1, level
        // 1.
        Console.WriteLine(Run("play " + (args.Length == 2 ? string.Join(" ", args) : "1 1")));
        Console.WriteLine(Help);
        // The loop ends at the end of input or on "quit", so "quit" never reaches Run.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            Console.WriteLine(Run(line));
    }

    /// <summary>What lasts across scenes, and the Game scene registered by name.</summary>
    public static void Boot()
    {
        // SoundManager goes on the same object as the AudioSource, because PlaySound plays through
        // the AudioSource beside it.
        SoundManager sound = Add<AudioSource>("SoundManager").gameObject.AddComponent<SoundManager>();
        // These names are what PlaySound looks clips up by; a name not listed here plays nothing.
        sound.Clips = new[] { "ButtonClick", "Hint", "GameOver", "Star1", "Star2", "Star3", "Target" }
            .Select(x => new AudioClip { name = x }).ToArray();
        new GameObject("ADSManager").AddComponent<ADSManager>();
        new GameObject("LevelCreator").AddComponent<LevelCreator>();
        // Only the Game scene is built; SoundManager and LevelCreator mark themselves kept in
        // their Awake, so they outlive each load of it.
        Engine.RegisterScene("Game", BuildGame);
    }

    static void BuildGame()
    {
        // Board's Awake runs as soon as it is added, before the fields below are set; BuildGame
        // runs at the end of a frame, so the scripts' Start only comes in the next frame, when
        // every field is in place.
        Board board = Add<Board>("Board");
        board.Sprite_Walkable = Blank(".");
        board.Sprite_NonWalkable = Blank("#");
        board.Sprite_Target = Blank("O");
        board.Sprite_Pipe = Blank("=");
        board.Sprite_GearLeft = Blank("<");
        board.Sprite_GearRight = Blank(">");
        board.Sprite_GearUp = Blank("^");
        board.Sprite_GearDown = Blank("v");
        // Four car sprites a pack, one for each band of levels.
        board.Cars = "ABCDEFGH".Select(x => Blank(x.ToString())).ToArray();
        for (int i = 0; i < Width * Height; i++)
        {
            SpriteRenderer slot = Add<SpriteRenderer>("Slot" + i, board.transform);
            // Slot i sits at column i % Width and row i / Width, with y negated so that rows go
            // downwards; for example, slot 7 is at (2, -1). Show reverses this mapping.
            slot.transform.localPosition = new Vector3(i % Width, -(i / Width), 0);
            slot.gameObject.AddComponent<Slot>();
            board.Slots.Add(slot.transform);
        }

        // Prefabs: the gear with its Piston child, shown under the gear until pushed out, and the tunnel.
        SpriteRenderer gear = Add<SpriteRenderer>("Gear");
        gear.sprite = Blank("G");
        // Show prints the highest sortingOrder in a cell, so a gear (10) hides its piston (5), and
        // a piston hides a tunnel (1).
        gear.sortingOrder = 10;
        SpriteRenderer piston = Add<SpriteRenderer>("Piston", gear.transform);
        piston.sprite = Blank("+");
        piston.sortingOrder = 5;
        gear.gameObject.AddComponent<Slot>();
        // Instantiate maps references into the copy, so each gear made from this prefab drives its
        // own piston.
        gear.gameObject.AddComponent<GearAction>().Piston = piston.transform;
        board.GearSlotPrefab = gear.gameObject;

        GameManager game = Add<GameManager>("GameManager");
        SpriteRenderer tunnel = Add<SpriteRenderer>("Tunnel");
        tunnel.sprite = Blank("@");
        tunnel.sortingOrder = 1;
        game.TunnelPrefab = tunnel.gameObject;
        game.SoundImage = Add<Image>("SoundButton");
        game.SoundOn = Blank("on");
        game.SoundOff = Blank("off");
        game.HintText = Add<Text>("HintText");
        game.LevelText = Add<Text>("LevelText");
        game.LevelPackText = Add<Text>("LevelPackText");
        game.TimeText = Add<Text>("TimeText");
        game.UndoText = Add<Text>("UndoText");
        game.GameOverPanel = new GameObject("GameOverPanel");
        Transform panel = game.GameOverPanel.transform;
        game.StarOn = Blank("*");
        game.StarOff = Blank("-");
        Image[] stars = Enumerable.Range(1, 3).Select(x => Add<Image>("Star" + x, panel)).ToArray();
        foreach (Image star in stars)
            star.gameObject.AddComponent<ParticleSystem>();
        (game.Star1, game.Star2, game.Star3) = (stars[0], stars[1], stars[2]);
        (game.btn1, game.btn2, game.btn3) = (Add<Button>("Home", panel), Add<Button>("Restart", panel), Add<Button>("Level", panel));
        game.NextLevelButton = Add<Button>("NextLevel", panel).gameObject;
        game.RateButton = Add<Button>("Rate", panel).gameObject;

        GenericDialogSystem dialogs = Add<GenericDialogSystem>("GenericDialogSystem");
        dialogs.Dialogs = new[] { "EarnHintsDialog", "CongratsDialog" }.Select(x => Add<Button>(x, dialogs.transform).gameObject).ToArray();
        // Dialogs start hidden; the video command only works while EarnHintsDialog is shown.
        foreach (GameObject dialog in dialogs.Dialogs)
            dialog.SetActive(false);
    }

    /// <summary>
    /// The name is all a sprite has, and it is what Show prints for a cell.
    /// </summary>
    static Sprite Blank(string name) => new Sprite { name = name };

    /// <summary>
    /// A null parent makes a root object; root objects that are not kept are destroyed on the next
    /// scene load, and their children go with them.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj.AddComponent<T>();
    }

    /// <summary>Carries out one typed command, runs the frames it needs and returns what the scene shows.</summary>
    public static string Run(string command)
    {
        // A blank line gives a null verb, which matches no case and returns Help.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = words.FirstOrDefault();
        if (new[] { "tap", "undo", "press", "video" }.Contains(verb) && GameManager.instance == null)
            return "there is no board here: play <pack> <level>";
        switch (verb)
        {
            case "tap":
                // words[1] is the column and words[2] the row, so "tap 3 1" gives 1 * 5 + 3 = 8.
                int cell = int.Parse(words[2]) * Width + int.Parse(words[1]);
                // Gears are matched by their current Slot.Pos, which is updated as they are
                // pushed; a cell holding no gear does nothing.
                Board.instance.AllGears.FirstOrDefault(x => x.GetComponent<Slot>().Pos == cell)?.OnClick();
                break;
            case "undo":
                GameManager.instance.OnClickUndo();
                break;
            case "press":
                GameManager.instance.OnClickBtn(words[1]);
                break;
            case "video":
                // The EarnHintsDialog's button.
                if (!GenericDialogSystem.instance.Dialogs.Any(x => x.name == "EarnHintsDialog" && x.activeSelf) || !ADSManager.instance.IsVideoReady())
                    return "no video to watch";
                // This is set before the ad is shown, because the ad stub reports whatever
                // nextResult holds.
                Advertisement.nextResult = words.Contains("skip") ? ShowResult.Skipped : ShowResult.Finished;
                ADSManager.instance.ShowRewardedAd();
                break;
            case "wait":
                // Runs exactly that many frames; Settle then runs more while anything is still
                // pending.
                for (int i = (int)Math.Round(double.Parse(words[1]) / Frame); i > 0; i--)
                    Engine.Step(Frame);
                break;
            case "play":
                // Stands in for the menu scenes, which set the pack and level and load the Game scene.
                GameManager.LevelPack = int.Parse(words[1]) - 1;
                GameManager.Level = int.Parse(words[2]) - 1;
                // The load only happens at the end of a frame, which Settle runs below.
                SceneManager.LoadScene("Game");
                break;
            default:
                return Help;
        }
        Settle();
        return Show();
    }

    /// <summary>Runs frames until nothing is left to happen without the player.</summary>
    public static void Settle()
    {
        // At least one frame always runs, so a pending load or a new Start is never skipped. Busy
        // ignores InvokeRepeating timers, so a running clock does not keep this loop going.
        do Engine.Step(Frame);
        while (Engine.Busy);
    }

    /// <summary>The board from the slot objects' sprites and positions, the texts, the panel and the dialog.</summary>
    public static string Show()
    {
        var s = new StringBuilder("scene " + SceneManager.GetActiveScene().name + "\n");
        GameManager game = GameManager.instance;
        // Before any board exists, only the scene name is shown.
        if (game == null) return s.ToString();
        Color c = game.TimeText.color;
        s.AppendLine($"{game.LevelPackText.text} | {game.LevelText.text} | {game.HintText.text} | {game.UndoText.text} | "
            + $"{game.TimeText.text} {(c == Color.white ? "white" : c == Color.yellow ? "yellow" : "red")} | sound {game.SoundImage.sprite.name}");

        var top = new SpriteRenderer[Width * Height];
        // Renderers with no sprite or with zero alpha are skipped. This takes the board object,
        // its slots and anything parented under the board.
        foreach (SpriteRenderer r in Board.instance.GetComponentsInChildren<SpriteRenderer>().Where(x => x.sprite != null && x.color.a > 0))
        {
            // The board stays at the origin, so rounding the world position undoes the layout; for
            // example, (2, -1) becomes column 2, row 1.
            int col = (int)Math.Round(r.transform.position.x), row = (int)Math.Round(-r.transform.position.y);
            // Because of >=, a later renderer with an equal sortingOrder replaces the earlier one.
            if (col >= 0 && col < Width && row >= 0 && row < Height && (top[row * Width + col] == null || r.sortingOrder >= top[row * Width + col].sortingOrder))
                top[row * Width + col] = r;
        }
        s.AppendLine("   " + string.Join(" ", Enumerable.Range(0, Width)));
        for (int row = 0; row < Height; row++)
            s.AppendLine(row + "  " + string.Join(" ", top.Skip(row * Width).Take(Width).Select(x =>
                x == null ? "." : x.GetComponent<GearAction>() is GearAction g ? "<>^v"[(int)g.gearDirection].ToString() : x.sprite.name)));

        if (game.GameOverPanel.activeSelf)
            s.AppendLine("panel: stars " + game.Star1.sprite.name + game.Star2.sprite.name + game.Star3.sprite.name
                + " | Home | Restart | Level" + (game.NextLevelButton.activeSelf ? " | NextLevel" : "") + (game.RateButton.activeSelf ? " | Rate" : ""));
        foreach (GameObject dialog in GenericDialogSystem.instance.Dialogs.Where(x => x.activeSelf))
            s.AppendLine("dialog: " + dialog.name);
        return s.ToString();
    }
}
