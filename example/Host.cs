// The host's part, what the engine and the scene files would do: builds the scenes, steps frames,
// feeds touches and presses, and prints the screen. Clips and sprites are blank placeholders.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Lean.Touch;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Seconds per simulated frame. Each Step advances Time.time by this much, so Wait(1.5f) runs
    /// 75 frames and a 15-frame drag lasts 0.3 s.
    /// </summary>
    public const float Frame = 0.02f;

    public static void Main()
    {
        // With the invariant culture, float.Parse on command arguments and the "0.00" formats in
        // the printed state use a dot as the decimal separator.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Start();
        // Each input line runs as one command and its reply is printed, until standard input ends.
        string line;
        while ((line = Console.ReadLine()) != null) Console.WriteLine(Command(line));
    }

    public static void Start()
    {
        Begin();
        // Steps the loading scene until Engine.scene is no longer 0, or stops after 2999 frames.
        // Every 50th frame prints a snapshot of the loading screen. Another 75 frames run before
        // the first screen of the new scene is printed.
        for (int frame = 1; Engine.scene == 0 && frame < 3000; frame++)
        {
            if (frame % 50 == 0) Console.WriteLine(LoadingScreenShows());
            Engine.Step(Frame);
        }
        Wait(1.5f);
        Console.WriteLine(Screen());
    }

    public static void Begin()
    {
        // The build callback has to be set before the first Step, because that Step activates the
        // queued load and calls it. LoadScene only queues scene 0. After Begin, the loading
        // scene's components have had Awake and OnEnable, and their Start calls run on the next
        // Step.
        Engine.buildScene = Build;
        SceneManager.LoadScene(0);
        Engine.Step(Frame);
    }

    public static void Wait(float seconds)
    {
        // Seconds become a rounded frame count: 0.5 s is 25 steps, and 0.005 s gives none.
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--) Engine.Step(Frame);
    }

    public static string Command(string line)
    {
        // Splitting drops empty entries, so repeated spaces between arguments do no harm. A blank
        // line selects "" and falls through to the unknown-command error.
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parse failures, missing arguments and off-board points come back as an error line
        // instead of ending the input loop. Any other exception still leaves Command.
        try
        {
            switch (a.Length > 0 ? a[0] : "")
            {
                // drag takes x1 y1 x2 y2 and moves over 15 frames. tap is a one-frame drag that
                // starts and ends on the same point.
                case "drag": Drag(Point(a, 1), Point(a, 3), 15); break;
                case "tap": Drag(Point(a, 1), Point(a, 1), 1); break;
                case "hold":
                case "release":
                    // hold and release send a pointer down or up to the first active
                    // PressHoldButton's object through the event system. On hold, the event system
                    // also makes that object the selected one.
                    Object.FindObjectOfType<EventSystem>().Press(Object.FindObjectOfType<PressHoldButton>().gameObject, a[0] == "hold");
                    Wait(0.5f);
                    break;
                case "qr":
                    // The text is the trimmed line minus its first two characters, so inner spaces
                    // survive: "qr  a b" encodes "a b". The reply adds a character picture of the
                    // texture on the display image's sprite.
                    Object.FindObjectOfType<QRCodeEncodeController>().Encode(line.Trim().Substring(2).Trim());
                    return Screen() + QRImage(Object.FindObjectOfType<QRCodeDisplay>().image.sprite.texture);
                case "wait": Wait(float.Parse(a[1])); break;
                default: return "error: unknown command '" + line.Trim() + "'";
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            return "error: " + e.Message;
        }
        return Screen();
    }

    /// <summary>
    /// Reads the two arguments at index i as a point in screen units. The camera at z -10 passes x
    /// and y straight through, so cell x,y sits at (x, y). A point more than half a cell outside
    /// the grid is refused: on the 4x4 board, x and y must lie in -0.5..3.5.
    /// </summary>
    static Vector2 Point(string[] a, int i)
    {
        Vector2 p = new Vector2(float.Parse(a[i]), float.Parse(a[i + 1]));
        FlowLine[] cells = Object.FindObjectsOfType<FlowLine>();
        if (p.x < -0.5f || p.y < -0.5f || p.x > cells.Max(c => c.x) + 0.5f || p.y > cells.Max(c => c.y) + 0.5f) throw new ArgumentException($"{a[i]} {a[i + 1]} is off the board");
        return p;
    }

    /// <summary>
    /// The finger is pressed, and so selects what lies under from, before any frame runs. Then
    /// frame i moves it i/frames of the way, ending exactly on to. For example, (0,0) to (3,0) in
    /// 15 frames moves 0.2 per frame and reaches 3 on frame 15. Release then sends OnSelectUp, and
    /// 25 more frames pass before the screen is printed.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to, int frames)
    {
        LeanFinger finger = LeanTouch.Press(from);
        for (int i = 1; i <= frames; i++)
        {
            finger.ScreenPosition = new Vector2(from.x + (to.x - from.x) * i / frames, from.y + (to.y - from.y) * i / frames);
            Engine.Step(Frame);
        }
        LeanTouch.Release(finger);
        Wait(0.5f);
    }

    public static string Screen()
    {
        // The scene number leads, then one line per cell in creation order, one per active Image,
        // and finally the selected object.
        StringBuilder s = new StringBuilder($"scene {Engine.scene}\n");
        foreach (FlowLine c in Object.FindObjectsOfType<FlowLine>())
        {
            // The link column names the cell GetFlowTo returns, or "-" when it returns null.
            FlowLine to = c.GetFlowTo();
            s.Append($"cell {c.x},{c.y}: ");
            // A cell whose flow text is fully transparent prints only "hidden". Otherwise the line
            // shows its flow text, its goal text ("met" when that text is empty), the link, the
            // background colour, and "highlighted" when the highlighter's alpha exceeds 0.5.
            if (c.flow.color.a == 0f) s.Append("hidden\n");
            else s.Append($"{c.flow.text} goal {(c.goalFlowText.text == "" ? "met" : c.goalFlowText.text)} link {(to ? to.x + "," + to.y : "-")} colour {Hex(c.background.color)}{(c.highlighter.color.a > 0.5f ? " highlighted" : "")}\n");
        }
        // Every active Image is listed, not only the buttons. "with a QR code" marks any that has
        // a sprite.
        foreach (Image i in Object.FindObjectsOfType<Image>()) s.Append($"{i.name}: {Hex(i.color)}{(i.sprite ? " with a QR code" : "")}\n");
        GameObject selected = Object.FindObjectOfType<EventSystem>().currentSelectedGameObject;
        return s.Append("selected: " + (selected ? selected.name : "-")).ToString();
    }

    /// <summary>
    /// Prints the loading scene's animated values: the fade group's alpha, the text alpha, the
    /// title's world y and x scale, and each dot's colour in creation order. Dot 2 is read from its
    /// Image and the others from their SpriteRenderer, matching how Build gave them one or the
    /// other.
    /// </summary>
    static string LoadingScreenShows()
    {
        LoadingScreen screen = Object.FindObjectOfType<LoadingScreen>();
        Transform title = screen.title.transform;
        string dots = string.Concat(Object.FindObjectsOfType<LoadingTweenFlow>().Select(d => d.useImage ? d.GetComponent<Image>().color : d.GetComponent<SpriteRenderer>().color).Select(Hex));
        return $"scene 0: fade {screen.fadeImage.alpha:0.00}, text {Object.FindObjectOfType<TextMeshProUGUI>().color.a:0.00}, title y {title.position.y:0} scale {title.localScale.x:0.00}, dots {dots}";
    }

    // A character for each 4x4 pixels of two half-rows.
    static string QRImage(Texture2D texture)
    {
        StringBuilder s = new StringBuilder("\n");
        // The sampled rows run y = 254, 246, ..., 6, giving 32 lines of text, top of the picture
        // first because texture rows count upwards. Columns x = 2, 6, ..., 254 give 64 characters.
        // A pixel counts as dark when its red is below 0.5.
        for (int y = 254; y > 0; y -= 8)
        {
            for (int x = 2; x < 256; x += 4)
            {
                bool top = texture.GetPixel(x, y).r < 0.5f, bottom = texture.GetPixel(x, y - 4).r < 0.5f;
                s.Append(top ? (bottom ? '█' : '▀') : (bottom ? '▄' : ' '));
            }
            s.Append('\n');
        }
        return s.ToString();
    }

    /// <summary>
    /// Each of r, g, b and a is multiplied by 255, rounded and written as two hex digits: (0.2,
    /// 0.6, 1, 1) gives #3399FFFF.
    /// </summary>
    static string Hex(Color c) => "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => ((int)Math.Round(f * 255)).ToString("X2")));

    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    /// <summary>
    /// Makes a new GameObject for each component, named and parented as given, and AddComponent
    /// copies the name onto the component. During Build, the Awake and OnEnable calls wait until
    /// the whole scene exists, so fields set after Add are in place when they run.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject o = new GameObject(name);
        o.transform.parent = parent;
        return o.AddComponent<T>();
    }

    /// <summary>
    /// Engine calls this when a load activates. Scene 0 gets the loading screen, and any other
    /// index gets a board.
    /// </summary>
    static void Build(int scene)
    {
        if (scene == 0)
        {
            Add<Canvas>("canvas").scaleFactor = 2f;
            LoadingScreen screen = Add<LoadingScreen>("loading screen");
            screen.fadeImage = Add<CanvasGroup>("fade");
            screen.title = new GameObject("title");
            screen.title.AddComponent<RectTransform>().position = new Vector3(0f, 240f, 0f);
            MoveScaleOnReady move = screen.title.AddComponent<MoveScaleOnReady>();
            move.endYPosition = 300f;
            move.endScale = 0.6f;
            Add<TextMeshProUGUI>("loading text").gameObject.AddComponent<LeaveOnReady>();
            for (int i = 0; i < 3; i++)
            {
                LoadingTweenFlow dot = Add<LoadingTweenFlow>("dot " + i);
                // Only dot 2 uses an Image, and dots 0 and 1 use SpriteRenderers. Their initial
                // delays are 0, 0.5 and 1 s.
                dot.useImage = i == 2;
                if (dot.useImage) dot.gameObject.AddComponent<Image>(); else dot.gameObject.AddComponent<SpriteRenderer>();
                dot.initialDelay = 0.5f * i;
                dot.alternateColor = new Color(0.2f, 0.6f, 1f);
            }
            // The two clips are 3 s and 2 s long. AudioSource.Play uses a clip's length to decide
            // when isPlaying turns false.
            Add<AudioSource>("music").gameObject.AddComponent<Music>().musics = new[] { Clip("theme a", 3f), Clip("theme b", 2f) };
            Add<MultiTouch>("multi touch").enableMultiTouch = false;
            return;
        }
        // 1 is the game, 2 the tutorial's smaller board.
        Add<Camera>("camera").transform.position = new Vector3(0f, 0f, -10f);
        Add<LeanSelect>("lean select");
        Add<AudioSource>("sound effects").gameObject.AddComponent<SoundEffects>().tones = Enumerable.Range(0, 8).Select(i => Clip("tone " + i, 0.3f)).ToArray();
        Setup setup = Add<Setup>("setup");
        setup.gradient = new Gradient { start = new Color(0.2f, 0.6f, 1f), end = new Color(1f, 0.4f, 0.2f) };
        setup.offCoinColor = new Color(0.5f, 0.5f, 0.5f);
        setup.onTextColor = Color.white;
        setup.offTextColor = new Color(0.8f, 0.8f, 0.8f);
        setup.goalColor = new Color(1f, 0.9f, 0.3f);
        setup.highlightedColor = new Color(1f, 1f, 0.6f);
        // Disabled cells are named by the index Setup assigns in FindObjectsOfType order, which is
        // creation order here. Index 5 on the 4-wide board is cell 1,1.
        if (scene == 1) setup.disabledCells.Add(5);
        // Scene 2 builds 6 cells three wide (x 0..2, y 0..1), and every other scene builds 16
        // cells four wide. Cell i goes to x = i mod width, y = i div width.
        for (int i = 0; i < (scene == 2 ? 6 : 16); i++) Cell(i % (scene == 2 ? 3 : 4), i / (scene == 2 ? 3 : 4));
        Add<EventSystem>("event system");
        Image next = Add<Image>("next button");
        next.gameObject.AddComponent<Button>().colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(1f, 0.8f, 0.2f) };
        next.gameObject.AddComponent<HighlightButton>().highlightOnWin = true;
        // The hint button shares the board's Setup and uses the off-coin colour as its inactive
        // colour. The hold and release commands press it.
        PressHoldButton hint = Add<Image>("hint button").gameObject.AddComponent<PressHoldButton>();
        hint.setup = setup;
        hint.inactiveColor = setup.offCoinColor;
        hint.gameObject.AddComponent<RemoveHighlightOnUp>();
        QRCodeDisplay qr = Add<QRCodeDisplay>("qr code");
        qr.image = qr.gameObject.AddComponent<Image>();
        qr.controller = qr.gameObject.AddComponent<QRCodeEncodeController>();
    }

    // As its prefab holds it, 0.8 wide: a drop between cells is on nothing.
    static void Cell(int x, int y)
    {
        FlowLine cell = Add<FlowLine>($"cell {x},{y}");
        cell.transform.position = new Vector3(x, y, 0f);
        // Raycast compares a point with half this local scale, 0.4, so a point 0.5 from a centre
        // misses. The children's renderers carry no collider and don't widen the box.
        cell.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        cell.x = x;
        cell.y = y;
        cell.line = cell.gameObject.AddComponent<LineRenderer>();
        cell.gameObject.AddComponent<PolygonCollider2D>();
        cell.gameObject.AddComponent<LeanSelectable>();
        cell.underline = Add<LineRenderer>("underline", cell.transform);
        cell.background = Add<SpriteRenderer>("background", cell.transform);
        cell.highlighter = Add<SpriteRenderer>("highlighter", cell.transform);
        cell.background.transform.localScale = cell.highlighter.transform.localScale = Vector3.one * 0.35f;
        cell.knob = Add<SpriteRenderer>("knob", cell.transform);
        cell.flow = Add<TextMeshPro>("flow", cell.transform);
        cell.goalFlowText = Add<TextMeshPro>("goal", cell.transform);
        cell.goalFlowText.transform.localPosition = new Vector3(0.3f, 0.3f, 0f);
    }
}
