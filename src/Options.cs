using System.Collections.Generic;

/// <summary>
/// Settings shared across scenes: what the menu holds and the multiplayer map.
/// </summary>
public static class Options
{
    public enum gameModes { Singleplayer, Multiplayer };

    public static bool initialized;
    public static gameModes gameMode;
    // serverIP, serverPort, hostPort, playerName, isHost; empty until the menu fills it.
    public static Dictionary<string, string> Menu = new Dictionary<string, string>();
    // numStars, mapXSize, mapYSize, spawnLocation.
    public static Dictionary<string, float> Multiplayer = new Dictionary<string, float>();

    public static void Initialize()
    {
        Multiplayer["numStars"] = 200;
        Multiplayer["mapXSize"] = 50;
        Multiplayer["mapYSize"] = 50;
        initialized = true;
    }
}
