// The start's scene, built in code as Unity's loader would: the objects of the one scene with their
// serialized fields set, then Awake and Start. Do plays the input a command names; Screen prints
// what a player would see.
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace HexGame.Example
{
    /// <summary>
    /// Builds the scene from code, then offers commands, frames and a text view of the screen. A
    /// Scene is ready to use only once its constructor has run Awake and Start.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Must equal the number of levels given to Levels below; Program accepts 1 to this value
        /// and the constructor indexes the list with level - 1.
        /// </summary>
        public const int LevelCount = 2;

        public const string Usage = "usage: select yellow|red|blue|none, click X Y, touch X Y, left, right, up, down, " +
                                    "place, menu, save, reset";

        /// <summary>The board's cells, x first, then y, the order of a level's tile list.</summary>
        public static readonly Vector3Int[] Board = { new(0, 0, 0), new(0, 1, 0), new(1, 0, 0), new(1, 1, 0) };

        /// <summary>The six corners of a board hex around its centre.</summary>
        private static readonly Vector3[] Corners =
        {
            new(0, 0.5f, 0), new(-0.5f, 0.25f, 0), new(-0.5f, -0.25f, 0),
            new(0, -0.5f, 0), new(0.5f, -0.25f, 0), new(0.5f, 0.25f, 0)
        };

        /// <summary>
        /// The index equals the AntennaTypes value (none 0, yellow 1, red 2, blue 3). Do relies on
        /// this when it casts a colour word's position to AntennaTypes.
        /// </summary>
        private static readonly string[] Colours = { "none", "yellow", "red", "blue" };

        /// <summary>
        /// Screen shows Map as the player's tiles and Helper as the target tiles, both hexagonal.
        /// Antennas is a rectangle grid whose cell points fall on the hex corners.
        /// </summary>
        public readonly Tilemap Map, Helper, Antennas;
        public readonly MapViewer Viewer;
        public readonly Placement Placement;
        public readonly Player Player;
        public readonly AntennaSelector Selector;
        /// <summary>
        /// The viewer receives this as saveMapToSO; Save prints its tile list after the viewer
        /// saves into it.
        /// </summary>
        public readonly MapTileDataSO SaveAsset = new();
        public readonly GameObject Overlay, Menu, CompletedDialog, FinishDialog, RetryDialog;
        /// <summary>
        /// Parents for the labels of Map and Helper; Label finds a cell's label among their
        /// children by position.
        /// </summary>
        private readonly Transform m_labels = new GameObject("Labels").transform;
        private readonly Transform m_helperLabels = new GameObject("HelperLabels").transform;
        private readonly TMP_Text m_time;

        public Scene(int level)
        {
            // The engine's lists are static, so they are cleared before any component is added.
            // Otherwise the previous scene's behaviours would also get this scene's Awake, Start
            // and Update, which matters because each test builds a new Scene.
            Engine.Reset();
            Camera.main = Add<Camera>("Camera");
            // Size 1.5 over 300 pixels makes one pixel 0.01 world units around the camera's (0.5,
            // 0.5), so pixel (0, 0) is world (-1, -1).
            Camera.main.orthographicSize = 1.5f;
            Camera.main.pixelWidth = Camera.main.pixelHeight = 300;
            Camera.main.transform.position = new Vector3(0.5f, 0.5f, -10);
            // Fresh devices for each scene; Do writes the pointer position into them before
            // calling placement.
            Mouse.current = new Mouse();
            Touchscreen.current = new Touchscreen();

            // Eight result tiles, named by the index in three binary digits: i = 5 gives
            // "Tile101". Tile000 starts on every board cell.
            var results = Enumerable.Range(0, 8)
                .Select(i => new Tile { name = "Tile" + Convert.ToString(i, 2).PadLeft(3, '0') }).ToArray();
            // The index equals the AntennaTypes value, so antennas[0] is the background; the same
            // list serves as the selector's tiles and the player's m_Tiles.
            var antennas = new[] { "Background", "AntennaYellow", "AntennaRed", "AntennaBlue" }
                .Select(name => new Tile { name = name }).ToList();
            Map = Add<Tilemap>("Map");
            Map.cellLayout = GridLayout.CellLayout.Hexagon;
            Helper = Add<Tilemap>("Helper");
            Helper.cellLayout = GridLayout.CellLayout.Hexagon;
            Antennas = Add<Tilemap>("Antennas");
            // Rectangle is the default layout. With cell size (0.5, 0.25), floor maps each corner
            // point to the cell whose lower-left point it is.
            Antennas.cellSize = new Vector3(0.5f, 0.25f, 0);
            // Covers every corner of every board hex with the background, and a shared corner is
            // written more than once with the same tile. Hex (0,0) plus (0.5, 0.25), hex (1,0) at
            // (1, 0) plus (-0.5, 0.25), and hex (0,1) at (0.5, 0.75) plus (0, -0.5) all give cell
            // (1, 1).
            foreach (var cell in Board)
            {
                Map.SetTile(cell, results[0]);
                foreach (var corner in Corners)
                {
                    Antennas.SetTile(Antennas.WorldToCell(Map.CellToWorld(cell) + corner), antennas[0]);
                }
            }

            // Kept out of the scene's hierarchy; the viewer receives it as m_TextPrefab, and
            // Instantiate copies its TMP_Text into each clone.
            var prefab = new GameObject("Label");
            prefab.AddComponent<TMP_Text>();
            m_time = Add<TMP_Text>("PlayTime");
            var counter = Load(Add<Counter>("Counter"), ("m_TimeText", m_time));
            Selector = Load(Add<AntennaSelector>("AntennaSelector"), ("m_BackgroundTile", antennas[0]),
                ("m_YellowTile", antennas[1]), ("m_RedTile", antennas[2]), ("m_BlueTile", antennas[3]));
            Overlay = Inactive("Overlay");
            Overlay.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
            Menu = Inactive("Menu");
            CompletedDialog = Inactive("CompletedDialog");
            FinishDialog = Inactive("FinishDialog");
            RetryDialog = Inactive("RetryDialog");
            // Levels is a ScriptableObject, not a component, so the engine never calls it. Level 1
            // has one yellow antenna, targeting (0,0), (0,1) and (1,0). Level 2 adds one red,
            // targeting (0,1), (1,0) and (1,1).
            var levels = Load(new Levels(), ("m_CurrentLevelIndex", level - 1), ("m_Levels", new List<MapTileDataSO>
            {
                Level(1, 0, (1, 0), (1, 0), (1, 0), (0, 0)),
                Level(1, 1, (1, 0), (1, 1), (1, 1), (0, 1))
            }));

            Viewer = Add<MapViewer>("MapViewer");
            Viewer.m_MapViewerTilemap = Map;
            Viewer.m_MapHelperTilemap = Helper;
            Viewer.counter = counter;
            Load(Viewer, ("m_TileTextRoot", m_labels), ("m_TileHelperTextRoot", m_helperLabels),
                ("m_TextPrefab", prefab), ("antennaSelector", Selector), ("saveMapToSO", SaveAsset),
                ("levels", levels), ("overlayPanel", Overlay), ("fisishDialog", FinishDialog),
                ("completedDialog", CompletedDialog), ("retryDialog", RetryDialog),
                ("animal", Add<Animator>("Animal")), ("winParticleSystem", Add<ParticleSystem>("WinParticles")),
                ("winSFX", Add<AudioSource>("WinSound")), ("finishSFX", Add<AudioSource>("FinishSound")),
                ("failSFX", Add<AudioSource>("FailSound")));
            // Fills the viewer fields m_Tile000 to m_Tile111, each from the matching tile's name.
            foreach (var tile in results)
            {
                Load(Viewer, ("m_" + tile.name, tile));
            }

            Placement = Load(Add<Placement>("Placement"), ("m_PlacementTilemap", Antennas),
                ("m_AntennaSelector", Selector), ("m_MapViewer", Viewer), ("backgroundTilemap", Map),
                ("menuOverlay", Menu), ("sfx", Add<AudioSource>("ClickSound")), ("counter", counter));
            Player = Load(Add<Player>("Marker"), ("m_TileMap", Antennas), ("m_MapViewer", Viewer),
                ("m_Tiles", antennas));
            // World (0.5, 0.25) is Antennas cell (1, 1), the corner shared by hexes (0,0), (1,0)
            // and (0,1).
            Player.transform.position = new Vector3(0.5f, 0.25f, 0);

            // Comes last so that Awake and Start see every field set above. Behaviours are called
            // in the order they were added: Counter, AntennaSelector, MapViewer, Placement,
            // Player.
            Engine.Start();
        }

        /// <summary>Plays one command; false, and nothing changed, for an unknown one or a bad argument.</summary>
        public bool Do(string command)
        {
            // Runs of spaces count as one separator, so "click  150 125" gives three words.
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var performed = new InputAction.CallbackContext { performed = true };
            // Built on each call, so the lambdas reach this scene's components. None of them runs
            // frames; the caller does that with Run.
            var actions = new Dictionary<string, Action>
            {
                ["left"] = () => Player.MoveLeft(performed),
                ["right"] = () => Player.MoveRight(performed),
                ["up"] = () => Player.MoveUp(performed),
                ["down"] = () => Player.MoveDown(performed),
                ["place"] = () => Player.Place(performed),
                ["menu"] = () => Menu.SetActive(!Menu.activeSelf),
                ["save"] = Save,
                ["reset"] = () =>
                {
                    Viewer.ResetData();
                    Placement.ResetData();
                    Player.ResetData();
                }
            };
            // A known word with extra words, or "select" alone, falls through the later checks to
            // false.
            if (words.Length == 1 && actions.TryGetValue(words[0], out var action))
            {
                action();
            }
            else if (words.Length == 2 && words[0] == "select" && Colours.Contains(words[1]))
            {
                Selector.SelectedAntennaType = (AntennaTypes)Array.IndexOf(Colours, words[1]);
            }
            else if (words.Length == 3 && words[0] is "click" or "touch" && int.TryParse(words[1], out int x) &&
                     int.TryParse(words[2], out int y))
            {
                // Pixels count from (0, 0) at the bottom left; the camera turns them into world
                // points.
                UnityEngine.InputSystem.Pointer pointer = words[0] == "click" ? Mouse.current : Touchscreen.current;
                pointer.position.value = new Vector2(x, y);
                if (pointer is Mouse)
                {
                    Placement.PlaceWithMouse();
                }
                else
                {
                    Placement.PlaceWithTouch();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private void Save()
        {
            // SaveLevel writes into SaveAsset, which is the viewer's saveMapToSO.
            Viewer.SaveLevel();
            foreach (var tile in SaveAsset.tile)
            {
                Console.WriteLine($"saved {tile.cellCoords}: yellow {tile.yellowTiles}, red {tile.redTiles}, " +
                                  $"blue {tile.blueTiles}");
            }
        }

        /// <summary>Runs frames at 60 a second for the given game time.</summary>
        public void Run(float seconds = 1)
        {
            // Runs seconds × 60 frames, rounded: 1 gives 60 frames, 0.4 gives 24 and 0.2 gives 12.
            // Each frame moves the engine clock by 1/60, so waits on game time resume after the
            // matching number of frames.
            for (int frame = 0; frame < Math.Round(seconds * 60); frame++)
            {
                Engine.Frame(1 / 60f);
            }
        }

        /// <summary>The screen as text; what was played or triggered is shown once.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            foreach (var cell in Board)
            {
                // A missing tile or label prints as an empty name or as "".
                screen.AppendLine($"{cell}: player {Map.GetTile(cell)?.name} \"{Label(m_labels, cell)}\", " +
                                  $"target {Helper.GetTile(cell)?.name} \"{Label(m_helperLabels, cell)}\"");
            }

            var marker = Player.transform.position;
            screen.AppendLine($"stock: yellow {Selector.AntennaYellowCount}, red {Selector.AntennaRedCount}, " +
                              $"blue {Selector.AntennaBlueCount}; selected {Selector.SelectedAntennaType}");
            screen.AppendLine($"play time: {m_time.text}");
            screen.AppendLine($"marker: ({marker.x}, {marker.y}), cell {Antennas.WorldToCell(marker)}");
            // Shows the sounds, particles and triggers recorded since the last Screen; the Clear
            // below makes each appear once.
            screen.AppendLine("played: " + string.Join(", ", Engine.Events));
            screen.AppendLine("open: " + string.Join(", ", new[] { Overlay, Menu, CompletedDialog, FinishDialog, RetryDialog }
                .Where(panel => panel.activeSelf).Select(panel => panel.name)));
            Engine.Events.Clear();
            return screen.ToString();
        }

        /// <summary>The text of the label that stands on the cell.</summary>
        private string Label(Transform root, Vector3Int cell)
        {
            // Goes through the root's children and takes the first whose position lies in the cell
            // by Map's nearest-centre rule. Gives null when no child does.
            return root.FirstOrDefault(label => Map.WorldToCell(label.position) == cell)?.gameObject
                .GetComponentInChildren<TMP_Text>().text;
        }

        /// <summary>
        /// The i-th pair becomes the target of Board[i], so more than four pairs would throw on
        /// Board[i]. Blue stock and blue targets stay 0.
        /// </summary>
        private static MapTileDataSO Level(int yellowAntennas, int redAntennas, params (int yellow, int red)[] tiles)
        {
            return new MapTileDataSO
            {
                yellowAntennas = yellowAntennas,
                redAntennas = redAntennas,
                tile = tiles.Select((tile, i) => new TileDataSO
                    { yellowTiles = tile.yellow, redTiles = tile.red, cellCoords = Board[i] }).ToList()
            };
        }

        /// <summary>
        /// The object's first component is its Transform, then T; a MonoBehaviour is registered
        /// with the engine at once.
        /// </summary>
        private static T Add<T>(string name) where T : Component, new()
        {
            return new GameObject(name).AddComponent<T>();
        }

        private static GameObject Inactive(string name)
        {
            var panel = new GameObject(name);
            panel.SetActive(false);
            return panel;
        }

        /// <summary>Sets serialized fields by name, as Unity's scene loader does.</summary>
        public static T Load<T>(T target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields)
            {
                target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
                    .SetValue(target, value);
            }

            return target;
        }
    }
}
