/*
 * Menu button handlers that store field values in the shared Options dictionaries and load a game
 * scene. Connect or Host must run before Multiplayer, because MPController.Start reads isHost, the
 * ports and the server address from Options.Menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuClickScript : MonoBehaviour
{
    public InputField serverIP;
    public InputField serverPort;
    public InputField hostPort;
    public InputField playerName;

    public void Start()
    {
        // Refills the fields from earlier choices when the menu is shown again.
        serverIP.text = Options.Menu.ContainsKey("serverIP") ? Options.Menu["serverIP"] : "";
        serverPort.text = Options.Menu.ContainsKey("serverPort") ? Options.Menu["serverPort"] : "";
        hostPort.text = Options.Menu.ContainsKey("hostPort") ? Options.Menu["hostPort"] : "";
        playerName.text = Options.Menu.ContainsKey("playerName") ? Options.Menu["playerName"] : "";
    }

    public void Singleplayer()
    {
        Options.gameMode = Options.gameModes.Singleplayer;
        SceneManager.LoadScene("SingleplayerGame");
    }

    public void Multiplayer(int spawnLocation)
    {
        Options.gameMode = Options.gameModes.Multiplayer;
        Options.Menu["playerName"] = playerName.text.Trim();
        // The button's number picks the corner that MPShipController.Start uses.
        Options.Multiplayer["spawnLocation"] = spawnLocation;
        SceneManager.LoadScene("MultiplayerGame");
    }

    public void Connect()
    {
        Options.Menu["serverIP"] = serverIP.text.Trim();
        Options.Menu["serverPort"] = serverPort.text.Trim();
        // Removing isHost makes this run a client.
        Options.Menu.Remove("isHost");
    }

    public void Host()
    {
        Options.Menu["hostPort"] = hostPort.text.Trim();
        // Only the key's presence marks hosting; MPController checks ContainsKey, so the value is
        // unused.
        Options.Menu["isHost"] = "";
    }

    public void QuitGame()
    {
        print("QUIT");
        Application.Quit();
    }
}
