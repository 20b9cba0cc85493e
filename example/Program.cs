// The host's part, and no more: the loader loads the plug-in, then the game plays a session read
// from a text file, one verb a line (README.md lists the verbs). Everything it drives is a
// stand-in from stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.Stats;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace StageDebrief.Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 when the argument count is wrong and 0 otherwise. A line that fails to play
        /// does not change the exit code, because Session.Play reports and skips it. The whole file
        /// is read before any plug-in loads, so an unreadable path throws here and nothing is
        /// started.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                System.Console.Error.WriteLine("usage: dotnet run --project example -- SESSION_FILE");
                return 2;
            }
            string[] lines = File.ReadAllLines(args[0]);
            // Loads the plug-ins from the StageDebrief assembly before the first verb is played.
            // Their components therefore exist before anything the session registers, creates or
            // starts.
            PluginLoader.LoadPlugins(Assembly.Load("StageDebrief"));
            var session = new Session();
            for (int i = 0; i < lines.Length; i++)
            {
                session.Play(i + 1, lines[i]);
            }
            return 0;
        }
    }

    /// <summary>Plays the session's verbs against the stand-ins, as the game and the player would.</summary>
    internal sealed class Session
    {
        /// <summary>
        /// "wait" turns seconds into frames at this rate, and each frame advances 1/30 s. For
        /// example, "wait 1.5" gives Math.Round(45) = 45 frames.
        /// </summary>
        private const int FramesPerSecond = 30;

        /// <summary>
        /// Keyed by the name written in the file. "leave" removes the entry, so any later verb
        /// naming that player throws KeyNotFoundException and its line is skipped.
        /// </summary>
        private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        /// <summary>
        /// Dictionary.Add throws on a repeated name, which skips that line. AddItem registers with
        /// ItemCatalog before this Add runs, so the catalog still gains a second def while this map
        /// keeps the first. The same holds for equipment.
        /// </summary>
        private readonly Dictionary<string, ItemDef> items = new Dictionary<string, ItemDef>();
        private readonly Dictionary<string, EquipmentDef> equipment = new Dictionary<string, EquipmentDef>();
        /// <summary>
        /// Objects made by "spawn" and "barrel", in creation order. "use" and "remove" take a
        /// 1-based number into this list, which is the number Spawn prints. Removed objects stay in
        /// the list, so later numbers never shift.
        /// </summary>
        private readonly List<GameObject> spawned = new List<GameObject>();
        /// <summary>
        /// Stays Invalid until a "difficulty" line. "run" reads it when it creates the Run, so a
        /// difficulty takes effect only if it comes before "run".
        /// </summary>
        private DifficultyIndex difficulty = DifficultyIndex.Invalid;

        private sealed class Player
        {
            public GameObject Root;
            public CharacterMaster Master;
            public StatSheet Stats;
        }

        /// <summary>
        /// Drops everything from the first '#' on, then splits on whitespace (a null separator
        /// array). An empty or comment-only line does nothing and is not reported.
        /// </summary>
        public void Play(int number, string line)
        {
            int comment = line.IndexOf('#');
            string[] words = (comment >= 0 ? line.Substring(0, comment) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            try
            {
                if (!Do(words))
                {
                    Say($"line {number}: unknown verb, skipped: {line.Trim()}");
                }
            }
            catch (Exception e)
            {
                Say($"line {number}: cannot play, skipped: {line.Trim()} ({e.GetType().Name})");
            }
        }

        /// <summary>
        /// Returns false only when the first word matches no verb, and matching is case-sensitive.
        /// Every other failure shows up as an exception caught in Play.
        /// </summary>
        private bool Do(string[] w)
        {
            switch (w[0])
            {
                case "stats":
                    for (int i = 1; i < w.Length; i++)
                    {
                        StatDef.Register(w[i]);
                    }
                    return true;
                case "item":
                    AddItem(w[1], w[2], Rest(w, 3));
                    return true;
                case "equipment":
                    // The display text is every word after the name. For example, "equipment fuel
                    // Fuel Array" registers token EQUIPMENT_FUEL_NAME with the text "Fuel Array".
                    var equipmentDef = new EquipmentDef { name = w[1], nameToken = Token("EQUIPMENT", w[1], "NAME", Rest(w, 2)) };
                    EquipmentCatalog.Register(equipmentDef);
                    equipment.Add(w[1], equipmentDef);
                    return true;
                case "scene":
                    AddScene(w[1], (SceneType)Enum.Parse(typeof(SceneType), w[2], true), Rest(w, 3));
                    return true;
                case "difficulty":
                    // The text starts at w[1], so the name is also the first word of the text. For
                    // example, "difficulty Hard Mode" gives token DIFFICULTY_HARD_NAME with the
                    // text "Hard Mode". A later "difficulty" line replaces the stored index.
                    difficulty = DifficultyCatalog.Register(new DifficultyDef { nameToken = Token("DIFFICULTY", w[1], "NAME", Rest(w, 1)) });
                    return true;
                case "player":
                case "remote":
                    AddPlayer(w[1], Rest(w, 2), w[0] == "player");
                    return true;
                case "run":
                    // The run object survives scene loads. NetworkServer.active is set before the
                    // Run component is added, and then one frame is played so the run gets an
                    // update before the next line.
                    var runObject = new GameObject("Run");
                    UnityEngine.Object.DontDestroyOnLoad(runObject);
                    NetworkServer.active = true;
                    runObject.AddComponent<Run>().selectedDifficulty = difficulty;
                    Frames(1);
                    return true;
                case "load":
                    // An unknown scene name gives null from Find, which is turned into
                    // KeyNotFoundException, and the line is skipped.
                    SceneCatalog.LoadScene(SceneCatalog.Find(w[1]) ?? throw new KeyNotFoundException(w[1]));
                    return true;
                case "spawn":
                    // The syntax is "spawn TOKEN X Z [kind]". The fifth word sets at most one of
                    // drone, shrine or goldshrine; any other fifth word sets none of them.
                    PurchaseInteraction purchase = Spawn(w[1], w[2], w[3]).AddComponent<PurchaseInteraction>();
                    purchase.displayNameToken = w[1];
                    purchase.isDrone = w.Length > 4 && w[4] == "drone";
                    purchase.isShrine = w.Length > 4 && w[4] == "shrine";
                    purchase.isGoldShrine = w.Length > 4 && w[4] == "goldshrine";
                    return true;
                case "barrel":
                    Spawn("BARREL", w[1], w[2]).AddComponent<BarrelInteraction>();
                    return true;
                case "use":
                    // The number is 1-based, so "use 1" picks spawned[0]. An object with a
                    // PurchaseInteraction is marked bought. Anything else is treated as a barrel,
                    // so an object with neither component throws and its line is skipped.
                    GameObject used = spawned[int.Parse(w[1]) - 1];
                    if (used.GetComponent<PurchaseInteraction>() is PurchaseInteraction bought)
                    {
                        bought.available = false;
                    }
                    else
                    {
                        used.GetComponent<BarrelInteraction>().Networkopened = true;
                    }
                    return true;
                case "remove":
                    UnityEngine.Object.Destroy(spawned[int.Parse(w[1]) - 1]);
                    return true;
                case "give":
                    // The count is the fourth word only when enough words remain once a trailing
                    // "temp" is allowed for. "give a x" gives 1; "give a x 3" gives 3; "give a x
                    // temp" has length 4, 4 > 4 is false, so 1; "give a x 3 temp" has length 5 >
                    // 4, so 3.
                    bool temp = w[w.Length - 1] == "temp";
                    int count = w.Length > (temp ? 4 : 3) ? int.Parse(w[3]) : 1;
                    players[w[1]].Master.inventory.GiveItem(items[w[2]].itemIndex, count, temp);
                    return true;
                case "equip":
                    players[w[1]].Master.inventory.SetEquipment(equipment[w[2]].equipmentIndex);
                    return true;
                case "stat":
                    // The stat must already be registered by a "stats" line, or the line throws
                    // KeyNotFoundException. The value is parsed by double.Parse in the current
                    // culture and added to the player's sheet.
                    players[w[1]].Stats.Add(StatDef.Find(w[2]) ?? throw new KeyNotFoundException(w[2]), double.Parse(w[3]));
                    return true;
                case "money":
                    // Sets the money to the given amount rather than adding to it.
                    players[w[1]].Master.money = uint.Parse(w[2]);
                    return true;
                case "leave":
                    // Only the root is destroyed; the body object made in AddPlayer stays.
                    // Dropping the entry lets a later "player" or "remote" line reuse the name.
                    UnityEngine.Object.Destroy(players[w[1]].Root);
                    players.Remove(w[1]);
                    return true;
                case "teleporter":
                    // The state name is matched case-insensitively. TeleporterInteraction.instance
                    // must exist, which normally means a scene is loaded, or the line throws.
                    TeleporterInteraction.instance.activationState =
                        (TeleporterInteraction.ActivationState)Enum.Parse(typeof(TeleporterInteraction.ActivationState), w[1], true);
                    return true;
                case "exit":
                    new GameObject("SceneExitController").AddComponent<SceneExitController>().Begin();
                    return true;
                case "advance":
                    // Sets the stage advance time to one second past the run's current stopwatch.
                    Stage.instance.Network_stageAdvanceTime = Run.instance.GetRunStopwatch() + 1f;
                    return true;
                case "gameover":
                    Run.instance.EndGame(new GameEndingDef());
                    return true;
                case "quit":
                    UnityEngine.Object.Destroy(Run.instance.gameObject);
                    return true;
                case "wait":
                    // Seconds are rounded to whole frames, so "wait 0.01" gives 0.3, which rounds
                    // to 0 and plays no frame. A negative time also plays none.
                    Frames((int)Math.Round(float.Parse(w[1]) * FramesPerSecond));
                    return true;
                case "key":
                    // The key is pressed and then one frame is played, so code that runs during
                    // that frame sees the key go down.
                    Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    Frames(1);
                    return true;
                case "click":
                    Click(w[1]);
                    return true;
                case "console":
                    // Choice throws FormatException for any word other than "open" or "closed", so
                    // the line is skipped.
                    ConsoleWindow.SetShown(Choice(w[1], "open", "closed"));
                    return true;
                case "pause":
                    // A time scale of 0 pauses and 1 resumes.
                    Time.timeScale = Choice(w[1], "on", "off") ? 0f : 1f;
                    return true;
                case "cmd":
                    // Only the second word is passed as the command name; any further words are
                    // ignored.
                    CommandConsole.Submit(w[1]);
                    return true;
                case "screen":
                    System.Console.WriteLine("[Screen]\n" + ScreenPrinter.Print());
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The tier "hidden" forces NoTier and marks the item hidden. Any other tier word is parsed
        /// case-insensitively as an ItemTier name. The icon is a blank 64×64 sprite covering the
        /// whole texture, pivoted at its centre, at 100 pixels per unit.
        /// </summary>
        private void AddItem(string name, string tier, string text)
        {
            bool hidden = tier == "hidden";
            var def = new ItemDef
            {
                name = name,
                nameToken = Token("ITEM", name, "NAME", text),
                hidden = hidden,
                tier = hidden ? ItemTier.NoTier : (ItemTier)Enum.Parse(typeof(ItemTier), tier, true),
                icon = Sprite.Create(Blank("icon_" + name, 64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f, 0,
                    SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, 0f))
            };
            ItemCatalog.Register(def);
            items.Add(name, def);
        }

        /// <summary>Stage scenes get a blank preview, served by reference; other scenes have none.</summary>
        private static void AddScene(string name, SceneType type, string text)
        {
            // The text splits on '|' into a title and an optional subtitle. For example, "Old
            // Field | First Stage" gives the title "Old Field" and the subtitle "First Stage";
            // with no '|' the subtitle token stays null.
            string[] parts = text.Split('|');
            var def = new SceneDef
            {
                name = name,
                cachedName = name,
                sceneType = type,
                nameToken = Token("MAP", name, "TITLE", parts[0].Trim()),
                subtitleToken = parts.Length > 1 ? Token("MAP", name, "SUBTITLE", parts[1].Trim()) : null
            };
            if (type == SceneType.Stage)
            {
                // The texture is registered under this key, and the reference uses the same key so
                // it can find the texture.
                string key = "scenes/" + name + "/preview";
                Addressables.Register(key, Blank("preview_" + name, 320, 180));
                def.previewTextureReference = new AssetReference(key);
            }
            SceneCatalog.Register(def);
        }

        private void AddPlayer(string name, string survivor, bool local)
        {
            // The body is made inactive and kept across scene loads. It serves only as the
            // master's bodyPrefab.
            var body = new GameObject(name + "Body");
            body.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(body);
            body.AddComponent<CharacterBody>().displayName = survivor;

            var root = new GameObject("Player " + name);
            UnityEngine.Object.DontDestroyOnLoad(root);
            var master = root.AddComponent<CharacterMaster>();
            master.inventory = root.AddComponent<Inventory>();
            master.bodyPrefab = body;
            var user = root.AddComponent<NetworkUser>();
            user.userName = name;
            // Only "player" lines mark the user as local; "remote" lines do not.
            if (local)
            {
                user.MarkLocal();
            }
            var controller = root.AddComponent<PlayerCharacterMasterController>();
            controller.master = master;
            controller.networkUser = user;
            // Keeps the PlayerStatsComponent's currentStats sheet as it is now, and later "stat"
            // verbs add to that sheet.
            players.Add(name, new Player { Root = root, Master = master, Stats = root.AddComponent<PlayerStatsComponent>().currentStats });
        }

        /// <summary>
        /// The y coordinate is always 0. If x or z fails to parse, the object is already created
        /// but is never added to the list or numbered. The printed number equals the list count, so
        /// the first spawn is #1.
        /// </summary>
        private GameObject Spawn(string token, string x, string z)
        {
            var go = new GameObject(token);
            go.transform.position = new Vector3(float.Parse(x), 0f, float.Parse(z));
            spawned.Add(go);
            Say($"#{spawned.Count} {token} at ({x}, {z})");
            return go;
        }

        /// <summary>Clicks the first active object of that name under a canvas.</summary>
        private static void Click(string name)
        {
            // Canvases are searched in the order FindObjectsOfType returns them, and the first
            // match wins.
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                GameObject target = FindActive(canvas.transform, name);
                if (target)
                {
                    Button button = target.GetComponent<Button>();
                    // Prints "did nothing" when the target has no Button or when Click returns
                    // false.
                    Say(button && button.Click() ? $"clicked {name}" : $"click on {name} did nothing");
                    return;
                }
            }
            Say($"nothing named {name} on screen");
        }

        private static GameObject FindActive(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject child = parent.GetChild(i).gameObject;
                // Depth-first search: a child is checked before its own children. An inactive
                // child and everything below it are skipped.
                GameObject found = !child.activeInHierarchy ? null : child.name == name ? child : FindActive(child.transform, name);
                if (found)
                {
                    return found;
                }
            }
            return null;
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame(1f / FramesPerSecond);
            }
        }

        /// <summary>Missing art: a blank picture of that size.</summary>
        private static Texture2D Blank(string name, int width, int height)
        {
            // A blank RGBA32 texture without mipmaps.
            return new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
        }

        /// <summary>Makes a language token for the text and returns it.</summary>
        private static string Token(string kind, string name, string part, string text)
        {
            // For example, Token("ITEM", "syringe", "NAME", text) gives "ITEM_SYRINGE_NAME".
            // Setting the same token again replaces its text.
            string token = kind + "_" + name.ToUpperInvariant() + "_" + part;
            Language.SetString(token, text);
            return token;
        }

        private static bool Choice(string word, string yes, string no)
        {
            // Words must match exactly and case-sensitively; any other word throws
            // FormatException.
            return word == yes ? true : word == no ? false : throw new FormatException(word);
        }

        private static string Rest(string[] words, int from)
        {
            // Joins the words from the given index onward. Math.Max keeps the count at 0 when no
            // words remain, so Rest(w, 3) on a three-word line gives an empty string.
            return string.Join(" ", words, from, Math.Max(0, words.Length - from));
        }

        private static void Say(string text)
        {
            System.Console.WriteLine("[Session] " + text);
        }
    }
}
