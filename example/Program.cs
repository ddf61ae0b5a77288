// Plays the host's part: loads the boot scene, clicks the menu as the options say, then runs the
// frames that each line of standard input asks for and prints what the game shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
string name = null, hostPort = null, serverIP = null, serverPort = null;
int corner = 0;
bool singleplayer = false, quit = false;
// An option that takes a value reads it with ++i, and --connect reads two, the address and then
// the port. An option given last without its value makes args[++i] throw, and an unknown option
// exits with 2 before any scene exists.
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--name": name = args[++i]; break;
        case "--host": hostPort = args[++i]; break;
        case "--connect": serverIP = args[++i]; serverPort = args[++i]; break;
        case "--corner": corner = int.Parse(args[++i]); break;
        case "--singleplayer": singleplayer = true; break;
        case "--quit": quit = true; break;
        case "-nographics": SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null; break;
        default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
    }
}

// Register must come first, because LoadScene only records the name, and Boot is built at the end
// of the first frame that Engine.Run runs.
Scenes.Register();
SceneManager.LoadScene("Boot");
Engine.Run(3); // Boot is built, Init routes on, and the next scene starts.
// No menu is found when Boot routes past it, as a headless boot does, and then no button is
// pressed.
var menu = UnityEngine.Object.FindObjectsOfType<MenuClickScript>().FirstOrDefault();
if (menu != null)
{
    Console.WriteLine($"menu: serverIP=\"{menu.serverIP.text}\" serverPort=\"{menu.serverPort.text}\" hostPort=\"{menu.hostPort.text}\" playerName=\"{menu.playerName.text}\"");
    menu.playerName.text = name ?? menu.playerName.text;
    menu.hostPort.text = hostPort ?? menu.hostPort.text;
    menu.serverIP.text = serverIP ?? menu.serverIP.text;
    menu.serverPort.text = serverPort ?? menu.serverPort.text;
    // Singleplayer wins over --quit, and both win over the network options. With both --host and
    // --connect, Connect runs last, and the tests show it clearing the host flag that Host set.
    if (singleplayer) menu.Singleplayer();
    else if (quit) menu.QuitGame();
    else
    {
        if (hostPort != null) menu.Host();
        if (serverIP != null) menu.Connect();
        menu.Multiplayer(corner);
    }
}

string line;
// A line is a frame count followed by axis=value words or KeyCode names. For example, 30
// Vertical=1 Space holds Vertical for 30 frames but presses Space in the first frame only, because
// Engine clears keys after each frame.
while (!Application.hasQuit && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Input.axes.Clear();
    foreach (var word in words.Skip(1))
    {
        var axis = word.Split('=');
        if (axis.Length == 2) Input.axes[axis[0]] = float.Parse(axis[1]);
        else Input.keys.Add(Enum.Parse<KeyCode>(word));
    }
    Engine.Run(int.Parse(words[0]));
    Report();
}
return 0;

static void Report()
{
    var network = NetworkManager.Singleton;
    var transport = network?.GetComponent<UNetTransport>();
    string mode = network == null || !(network.IsServer || network.IsClient) ? "none" : network.IsServer ? (network.IsClient ? "host" : "server") : "client";
    // Stars are counted as the children of every MPController, where the star field hangs.
    int stars = UnityEngine.Object.FindObjectsOfType<MPController>().Sum(c => c.transform.childCount);
    string camera = Camera.main == null ? "-" : Xy(Camera.main.transform.position);
    Console.WriteLine($"--- t={Time.time:F2} scene={SceneManager.loadedScene} net={mode} {transport?.ConnectAddress}:{transport?.ConnectPort} stars={stars} camera={camera}");
    foreach (var ship in UnityEngine.Object.FindObjectsOfType<MPShipController>())
    {
        // Child 1 is the Shield, after the Canvas at 0, as Scenes builds the ship.
        string shield = ship.transform.GetChild(1).gameObject.activeSelf ? "on" : "off";
        Console.WriteLine($"ship {ship.name} name=\"{ship.playerNameText.text}\" pos={Xy(ship.transform.position)} rot={ship.transform.rotation.eulerAngles.z:F1} score=\"{ship.playerScoreText.text}\" shield={shield}");
    }
    foreach (var asteroid in UnityEngine.Object.FindObjectsOfType<MPAsteroid>())
        Console.WriteLine($"asteroid {asteroid.size} hp={asteroid.Health.Value} pos={Xy(asteroid.transform.position)}");
    Console.WriteLine($"shots={UnityEngine.Object.FindObjectsOfType<MPShotController>().Length}");
}

static string Xy(Vector3 v) => $"({v.x:F2}, {v.y:F2})";
