using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;

/// <summary>
/// Scene controller: starts networking from the menu options and scatters background stars.
/// </summary>
public class MPController : MonoBehaviour
{
    /// <summary>
    /// Static, so ships add themselves in Start; Start here empties it for each match.
    /// </summary>
    public static List<GameObject> players = new List<GameObject>();

    public float numStars;
    public float mapXSize;
    public float mapYSize;
    public GameObject star;
    public static int playerJoins;
    public GameObject tempAsteroid;

    public float maxSize;
    public float minSize;

    // Start is called before the first frame update
    void Start()
    {
        // Ids index this list, so both start over with each match.
        players.Clear();
        playerJoins = 0;
        if (Options.initialized)
        {
            numStars = Options.Multiplayer["numStars"];
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];
            // Headless builds start a dedicated server only; the host and client branch is for players.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            { //check for null device type - on headless mode
                NetworkManager.Singleton.StartServer();
                print("Server Started");
            }

            // The presence of the key alone selects host mode; otherwise the stored IP and port
            // are used as a client.
            else if (Options.Menu.ContainsKey("isHost"))
            { //check if local ip, aka host
                print("host");
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectAddress = "127.0.0.1";
                // int.Parse throws on an empty or non-numeric port field.
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectPort = int.Parse(Options.Menu["hostPort"]);
                NetworkManager.Singleton.StartHost();

                // Only the host seeds the first asteroid; a headless server spawns none here.
                GameObject spawnObj = Instantiate(tempAsteroid, Vector3.zero, Quaternion.identity);
                spawnObj.GetComponent<NetworkObject>().Spawn();
            }
            else
            {
                print("client");
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectAddress = Options.Menu["serverIP"];
                NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectPort = int.Parse(Options.Menu["serverPort"]);

                NetworkManager.Singleton.StartClient();
            }
        }
        else
        {
            Options.Initialize();
        }


        // Stars are parented to this object and spread over the whole ±mapXSize, ±mapYSize area.
        for (int i = 0; i < numStars; i++)
        {
            float starSize = Random.Range(minSize, maxSize);

            GameObject spawnObj = Instantiate(star, new Vector3(Random.Range(-mapXSize, mapXSize), Random.Range(-mapYSize, mapYSize), 0), Quaternion.identity, transform);
            spawnObj.transform.localScale = Vector3.one * starSize;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
