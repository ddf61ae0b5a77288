/*
 * Each test starts from a fresh engine and cleared static settings, captures console output and
 * errors, and then drives the game as the host program does. Boot and Play press the menu buttons
 * and run frames, Press sets a key for one frame, and Spawn instantiates and network-spawns a
 * prefab. Results are read back from FindObjectsOfType, NetworkManager.Singleton, named objects
 * and the captured text. All of this leans on statics, which is why the assembly turns off
 * parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;
using Xunit;
using Object = UnityEngine.Object;
using Size = MPAsteroid.Size;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's jobs, played through the example's scenes and prefabs on the engine stand-in.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so these writers hold only that test's text.
    /// </summary>
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();

    public GameTests()
    {
        // Reset leaves Options and MPController's statics alone, so they are cleared here;
        // initialized goes back to false so that a test can see Boot set it.
        Engine.Reset();
        Options.initialized = false;
        Options.gameMode = default;
        Options.Menu.Clear();
        Options.Multiplayer.Clear();
        MPController.players.Clear();
        MPController.playerJoins = 0;
        Scenes.Register();
        Console.SetOut(output);
        Console.SetError(errors);
    }

    static T[] All<T>() => Object.FindObjectsOfType<T>();

    static MenuClickScript Boot()
    {
        SceneManager.LoadScene("Boot");
        // Three frames, as Program runs, let Boot be built and route on; the result is null when
        // that route skips the menu, as a headless boot does.
        Engine.Run(3);
        return All<MenuClickScript>().FirstOrDefault();
    }

    // Hosts on hostPort, or else connects to 127.0.0.1 and serverPort, as " Ann " at the corner.
    static MPShipController Play(string hostPort = "7777", string serverPort = null, int corner = 0)
    {
        var menu = Boot();
        menu.playerName.text = " Ann ";
        menu.hostPort.text = hostPort;
        menu.serverIP.text = "127.0.0.1";
        menu.serverPort.text = serverPort;
        if (hostPort != null) menu.Host();
        else menu.Connect();
        menu.Multiplayer(corner);
        // The game scene loads at the end of the first of these frames, and the rest let the
        // network start; in a fresh scene the first MPShipController is then the local ship.
        Engine.Run(3);
        return All<MPShipController>().FirstOrDefault();
    }

    static void Press(KeyCode key, int frames)
    {
        // Engine clears keys after each frame, so the key counts only in the first frame.
        // Press(KeyCode.Space, 31) fires once and then lets 30 more frames, or 0.5 s, pass.
        Input.keys.Add(key);
        Engine.Run(frames);
    }

    static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        var spawned = Object.Instantiate(prefab, position, Quaternion.identity);
        // Ownership goes to client 0, so on a client, whose id is 1, the object belongs to a
        // remote peer.
        spawned.GetComponent<NetworkObject>().Spawn();
        return spawned;
    }

    static Text ScoreText() => GameObject.Find("Score").GetComponent<Text>();
    static UNetTransport Transport() => NetworkManager.Singleton.GetComponent<UNetTransport>();

    [Fact]
    public void BootInitializesOptionsAndOpensTheMenu()
    {
        Assert.NotNull(Boot());
        Assert.True(Options.initialized);
        Assert.Equal("Menu", SceneManager.loadedScene);
    }

    [Fact]
    public void HeadlessBootStartsOnlyADedicatedServerWithItsStars()
    {
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        // A Null device sends Boot straight to a dedicated server with no menu and only Server
        // Started printed; its 200 stars match numStars from Options.Initialize.
        Assert.Null(Boot());
        Assert.Equal(("MultiplayerGame", true, false), (SceneManager.loadedScene, NetworkManager.Singleton.IsServer, NetworkManager.Singleton.IsClient));
        Assert.Equal(("Server Started\n", ""), (output.ToString(), errors.ToString()));
        Assert.Equal(200, All<MPController>()[0].transform.childCount);
    }

    [Fact]
    public void MenuFieldsShowWhatOptionsHoldAndStayBlankOnFirstRun()
    {
        string[] Fields(MenuClickScript menu) => new[] { menu.serverIP.text, menu.serverPort.text, menu.hostPort.text, menu.playerName.text };
        // Options.Menu is empty on the first boot, so every field is blank; the second boot shows
        // the values put into Options between the two.
        Assert.Equal(new[] { "", "", "", "" }, Fields(Boot()));
        Options.Menu["serverIP"] = "127.0.0.1";
        Options.Menu["serverPort"] = "7778";
        Options.Menu["hostPort"] = "7777";
        Options.Menu["playerName"] = "Ann";
        Assert.Equal(new[] { "127.0.0.1", "7778", "7777", "Ann" }, Fields(Boot()));
    }

    [Fact]
    public void HostStoresTheTrimmedPortAndFlagsHostMode()
    {
        var menu = Boot();
        menu.hostPort.text = " 7777 ";
        menu.Host();
        Assert.Equal("7777", Options.Menu["hostPort"]);
        Assert.True(Options.Menu.ContainsKey("isHost"));
    }

    [Fact]
    public void ConnectStoresTheTrimmedServerAndClearsHostMode()
    {
        var menu = Boot();
        menu.Host();
        menu.serverIP.text = " 127.0.0.1 ";
        menu.serverPort.text = " 7778 ";
        menu.Connect();
        Assert.Equal(("127.0.0.1", "7778"), (Options.Menu["serverIP"], Options.Menu["serverPort"]));
        Assert.False(Options.Menu.ContainsKey("isHost"));
    }

    [Fact]
    public void MultiplayerStoresNameAndCornerAndLoadsTheGame()
    {
        var menu = Boot();
        menu.playerName.text = " Ann ";
        menu.Multiplayer(2);
        // One frame lets the scene load take effect; corner 2 is stored as the float 2 under
        // spawnLocation.
        Engine.Run(1);
        Assert.Equal(Options.gameModes.Multiplayer, Options.gameMode);
        Assert.Equal(("Ann", 2f), (Options.Menu["playerName"], Options.Multiplayer["spawnLocation"]));
        Assert.Equal("MultiplayerGame", SceneManager.loadedScene);
    }

    [Fact]
    public void SingleplayerLoadsItsScene()
    {
        Boot().Singleplayer();
        // Scenes has no builder for SingleplayerGame, so the name becomes the loaded scene but
        // nothing is built.
        Engine.Run(1);
        Assert.Equal((Options.gameModes.Singleplayer, "SingleplayerGame"), (Options.gameMode, SceneManager.loadedScene));
    }

    [Fact]
    public void QuitPrintsAndQuits()
    {
        Boot().QuitGame();
        Assert.Equal("QUIT\n", output.ToString());
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void HostStartsOnItsPortWithAnAsteroidAtTheOriginAndStarsOverTheMap()
    {
        // The padded port is trimmed and read as 7777, and the address stays at the transport's
        // default. The farthest of the 200 stars reaches between 40 and 50 on an axis of a map
        // sized 50.
        Play(" 7777 ");
        Assert.True(NetworkManager.Singleton.IsServer && NetworkManager.Singleton.IsClient);
        Assert.Equal(("127.0.0.1", 7777), (Transport().ConnectAddress, Transport().ConnectPort));
        var asteroid = All<MPAsteroid>().Single();
        Assert.Equal(Size.Big, asteroid.size);
        Assert.InRange(Math.Abs(asteroid.transform.position.x) + Math.Abs(asteroid.transform.position.y), 0, 0.1);
        var stars = Enumerable.Range(0, 200).Select(All<MPController>()[0].transform.GetChild).ToList();
        Assert.InRange(stars.Max(star => Math.Max(Math.Abs(star.position.x), Math.Abs(star.position.y))), 40, 50);
        Assert.All(stars, star => Assert.InRange(star.localScale.x, 0.05f, 0.2f));
    }

    [Theory]
    [InlineData("", null)]
    [InlineData(null, "x")]
    public void AnEmptyOrNonNumericPortStopsTheStart(string hostPort, string serverPort)
    {
        // An empty host port goes to Host and a non-numeric server port goes to Connect; either
        // way the parse error reaches the captured errors and neither side starts.
        Play(hostPort, serverPort);
        Assert.Contains("FormatException", errors.ToString());
        Assert.False(NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void ShipSpawnsAtItsCornerNamedFollowedAndShielded()
    {
        // Corner 1 is (25, 25), and the name is trimmed. The shield is still up 290 frames later
        // (4.8 s) and down 20 frames after that (5.2 s).
        var ship = Play(corner: 1);
        Assert.Equal(new Vector3(25, 25, 0), ship.transform.position);
        Assert.Equal(("Ann", "Ann", "player 0"), (ship.playerNameText.text, ship.PlayerName.Value.ToString(), ship.name));
        Assert.Same(ship.gameObject, Camera.main.GetComponent<CameraController>().myShip);
        Assert.Same(ScoreText(), ship.playerScoreText);
        Assert.Same(ship.gameObject, MPController.players.Single());
        var shield = ship.transform.GetChild(1).gameObject;
        Engine.Run(290);
        Assert.True(shield.activeSelf);
        Engine.Run(20);
        Assert.False(shield.activeSelf);
    }

    [Theory]
    [InlineData(0, -25, 25)]
    [InlineData(1, 25, 25)]
    [InlineData(2, -25, -25)]
    [InlineData(3, 25, -25)]
    [InlineData(4, 0, 0)]
    public void EachCornerPlacesTheShipAndOthersLeaveIt(int corner, float x, float y)
    {
        // Corners 0 to 3 are the four points at 25 either way on each axis, and corner 4 leaves
        // the ship at the origin; every case joins as a client.
        Assert.Equal(new Vector3(x, y, 0), Play(null, "7778", corner).transform.position);
    }

    [Fact]
    public void HorizontalTurnsVerticalThrustsAndBoostAdds()
    {
        var ship = Play();
        // A rotateSpeed of 180 for 0.5 s turns the ship 90 degrees clockwise, stored wrapped as
        // 270. Turning up by 270 gives (1, 0), so the following thrust shows in velocity.x.
        Input.axes["Horizontal"] = 1;
        Engine.Run(30);
        Assert.Equal(270, ship.transform.rotation.eulerAngles.z, 2);
        Input.axes.Clear();
        Input.axes["Vertical"] = 1;
        Engine.Run(30);
        float plain = ship.GetComponent<Rigidbody2D>().velocity.x;
        Assert.True(plain > 0);
        // With Boost, the 600 of boostThrust adds to the 600 of thrust, so 30 more frames add
        // twice the first gain, giving 3 times plain.
        Input.axes["Boost"] = 1;
        Engine.Run(30);
        Assert.Equal(3 * plain, ship.GetComponent<Rigidbody2D>().velocity.x, 3);
        Assert.Equal(ship.transform.position, ship.Position.Value);
    }

    [Fact]
    public void TheMapClampsEachAxisAndStopsThatWay()
    {
        var ship = Play();
        foreach (var side in new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0) })
        {
            // From 60 out along each axis, one frame ends at 50, the map size, with that velocity
            // zeroed.
            ship.transform.position = side * 60;
            ship.GetComponent<Rigidbody2D>().velocity = side;
            Engine.Run(1);
            Assert.Equal(side * 50, ship.transform.position);
            Assert.Equal(new Vector2(0, 0), ship.GetComponent<Rigidbody2D>().velocity);
        }
    }

    [Fact]
    public void SpaceFiresAShotAheadThatFliesAndExpires()
    {
        var ship = Play();
        ship.PlayerId.Value = 2;
        ship.GetComponent<Rigidbody2D>().velocity = new Vector2(3, 0);
        Press(KeyCode.Space, 1);
        var shot = All<MPShotController>().Single();
        var start = shot.transform.position;
        Assert.Equal(ship.transform.position + new Vector3(0, 5, 0), start);
        Assert.Equal(2, shot.Owner.Value);
        Engine.Run(30);
        // Thirty frames are 0.5 s: a speed of 20 gives 10 along y, and the 1.5 along x is the
        // ship's 3 units per second carried by the shot. After 130 frames in all, the 2 s lifetime
        // has passed.
        Assert.Equal(start.x + 1.5f, shot.transform.position.x, 3);
        Assert.Equal(start.y + 10, shot.transform.position.y, 3);
        Engine.Run(100);
        Assert.Empty(All<MPShotController>());
    }

    [Fact]
    public void SpaceWithinTheFireDelayFiresNothing()
    {
        Play();
        // The second press comes 10 frames (0.17 s) after the first, inside the 0.5 s delay; the
        // third comes 31 frames (0.52 s) later and fires.
        Press(KeyCode.Space, 10);
        Press(KeyCode.Space, 21);
        Assert.Single(All<MPShotController>());
        Press(KeyCode.Space, 1);
        Assert.Equal(2, All<MPShotController>().Length);
    }

    [Fact]
    public void ThreeHitsOnABigAsteroidScoreAndSplitIt()
    {
        Play(null, "7778"); // an earlier match as a client leaves its ship in the list
        Play(corner: 1);
        // Return adds an asteroid 5 above the ship at (25, 25), and each Space then waits 31
        // frames for its shot to hit, taking 1 of the 3 health.
        Press(KeyCode.Return, 2);
        var target = All<MPAsteroid>().Last();
        Assert.Equal((3, 1f), (target.Health.Value, target.transform.localScale.x));
        Assert.NotEqual(0, target.GetComponent<Rigidbody2D>().angularVelocity);
        Press(KeyCode.Space, 31);
        Assert.Equal(2, target.Health.Value);
        Assert.Empty(All<MPShotController>());
        Press(KeyCode.Space, 31);
        Press(KeyCode.Space, 31);
        Assert.Equal("Score: 1", ScoreText().text);
        var asteroids = All<MPAsteroid>();
        // After the third hit, two Mediums of health 2 and scale 0.5 replace the big one, and a
        // new Big near x 0 comes last in the list.
        Assert.Equal(new[] { Size.Big, Size.Medium, Size.Medium, Size.Big }, asteroids.Select(a => a.size));
        Assert.Equal((2, 0.5f), (asteroids[1].Health.Value, asteroids[1].transform.localScale.x));
        Assert.InRange(asteroids[3].transform.position.x, -1, 1);
    }

    [Fact]
    public void ASmallAsteroidDiesInOneHitAndAMediumOneSplitsWithoutReplacement()
    {
        var ship = Play(corner: 1);
        foreach (var size in new[] { Size.Small, Size.Medium })
        {
            var asteroid = Object.Instantiate(Scenes.Asteroid, new Vector3(25, 30, 0), Quaternion.identity);
            asteroid.GetComponent<MPAsteroid>().size = size;
            asteroid.GetComponent<NetworkObject>().Spawn();
            // Each asteroid takes one more hit than its size number, so one for Small and two for
            // Medium. The Medium splits into two Smalls with no new Big, and the two kills score
            // 2.
            for (int hit = 0; hit <= (int)size; hit++) Press(KeyCode.Space, 31);
        }
        Assert.Equal(new[] { Size.Big, Size.Small, Size.Small }, All<MPAsteroid>().Select(a => a.size));
        Assert.Equal(2, ship.PlayerScore.Value);
    }

    [Fact]
    public void AnAsteroidOnTheShipIsDestroyedAndTheShipRespawnsWithoutScore()
    {
        var ship = Play(corner: 1);
        ship.PlayerScore.Value = 4;
        ship.GetComponent<Rigidbody2D>().velocity = new Vector2(1, 1);
        Spawn(Scenes.Asteroid, ship.transform.position);
        // Two frames let the contact land and its destroy and respawn apply; the ship must leave
        // its corner, stop, publish its new position and lose its score of 4.
        Engine.Run(2);
        Assert.Single(All<MPAsteroid>());
        Assert.NotEqual(new Vector3(25, 25, 0), ship.transform.position);
        Assert.Equal(new Vector2(0, 0), ship.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(ship.transform.position, ship.Position.Value);
        Assert.Equal("Score: 0", ScoreText().text);
    }

    [Fact]
    public void ScoreAndNameChangesShowOnTheirTexts()
    {
        var ship = Play();
        // NetworkVariable fires OnValueChanged as soon as Value changes, so the texts update
        // without running a frame.
        ship.PlayerScore.Value = 7;
        ship.PlayerName.Value = "Bob";
        Assert.Equal(("Score: 7", "Bob"), (ScoreText().text, ship.playerNameText.text));
    }

    [Fact]
    public void ARemoteShipsScoreAndNameFollowTheirNetworkValues()
    {
        Play();
        // Owned by client 5, this ship is remote: its score goes to its own text, while the shared
        // Score text stays empty.
        var remote = Object.Instantiate(Scenes.Ship, Vector3.zero, Quaternion.identity).GetComponent<MPShipController>();
        remote.GetComponent<NetworkObject>().SpawnWithOwnership(5);
        remote.PlayerName.Value = "Bob";
        Engine.Run(1);
        Assert.Equal("Bob", remote.playerNameText.text);
        remote.PlayerScore.Value = 2;
        remote.PlayerName.Value = "Cy";
        Assert.Equal(("Score: 2", "Cy", ""), (remote.playerScoreText.text, remote.playerNameText.text, ScoreText().text));
    }

    [Fact]
    public void ReturnSpawnsAnAsteroidAboveAndMTogglesTheShield()
    {
        var ship = Play();
        Press(KeyCode.Return, 1);
        Assert.Equal(new Vector3(-25, 30, 0), All<MPAsteroid>()[1].transform.position);
        var shield = ship.transform.GetChild(1).gameObject;
        Press(KeyCode.M, 1);
        Assert.False(shield.activeSelf);
        Press(KeyCode.M, 1);
        Assert.True(shield.activeSelf);
    }

    [Fact]
    public void AClientAtTheServerAddressFollowsItsShipsAsteroidsAndShots()
    {
        // Joined as client 1, the local ship is owned; the three objects spawned after it are
        // owned by 0, so they are remote and follow their network values.
        Assert.True(Play(null, " 7778 ").IsOwner);
        Assert.Equal(("client\n", "127.0.0.1", 7778), (output.ToString(), Transport().ConnectAddress, Transport().ConnectPort));
        Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer);
        var ship = Spawn(Scenes.Ship, Vector3.zero).GetComponent<MPShipController>();
        var asteroid = Spawn(Scenes.Asteroid, Vector3.zero).GetComponent<MPAsteroid>();
        var shot = Spawn(Scenes.Shot, Vector3.zero).GetComponent<MPShotController>();
        asteroid.Position.Value = new Vector3(4, 5, 0);
        asteroid.Velocity.Value = new Vector2(1, 0);
        Engine.Run(1);
        // The asteroid takes its Position at once, and its Velocity of 1 then moves it 1/60 in the
        // one frame.
        Assert.Equal(4 + 1 / 60f, asteroid.transform.position.x, 4);
        ship.Position.Value = new Vector3(7, 8, 0);
        ship.Rotation.Value = new Vector3(0, 0, 90);
        asteroid.Position.Value = new Vector3(-4, -5, 0);
        shot.Position.Value = new Vector3(1, 2, 0);
        // Asteroid and shot positions apply as soon as they are set, while the ship's position and
        // rotation wait for the next frame.
        Assert.Equal((new Vector3(-4, -5, 0), new Vector3(1, 2, 0)), (asteroid.transform.position, shot.transform.position));
        Engine.Run(1);
        Assert.Equal((new Vector3(7, 8, 0), 90f), (ship.transform.position, ship.transform.rotation.eulerAngles.z));
    }

    [Fact]
    public void TheCameraKeepsOverTheShip()
    {
        var ship = Play();
        Input.axes["Vertical"] = 1;
        Engine.Run(30);
        Assert.NotEqual(25, ship.transform.position.y);
        Assert.Equal(new Vector3(ship.transform.position.x, ship.transform.position.y, -10), Camera.main.transform.position);
    }
}
