/*
 * Builds in code the four prefabs and the builders for the Boot, Menu and MultiplayerGame scenes.
 * Register creates the prefabs, wires their fields to each other and pulls them out of the running
 * scene. It then stores one builder per scene name in SceneManager.scenes, and Engine calls that
 * builder when a LoadScene takes effect at a frame's end. Register must run before the first
 * LoadScene, and the scene builders reach the prefabs through the static fields.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;

/// <summary>
/// The scenes and prefabs as the editor would build them, registered by name with SceneManager.
/// </summary>
public static class Scenes
{
    public static GameObject Ship, Shot, Asteroid, Star;

    public static void Register()
    {
        Star = new GameObject("Star");

        Shot = new GameObject("Shot") { tag = "Bullet" };
        var shot = Shot.AddComponent<MPShotController>();
        shot.speed = 20;
        shot.lifetime = 2;
        Shot.AddComponent<NetworkObject>();
        Shot.AddComponent<Collider2D>().radius = 0.5f;

        Asteroid = new GameObject("Asteroid") { tag = "Asteroid" };
        var asteroid = Asteroid.AddComponent<MPAsteroid>();
        // Clone points references into the original at the clone, so each asteroid instance's
        // field refers to that instance itself, not to the prefab.
        asteroid.asteroid = Asteroid;
        asteroid.size = MPAsteroid.Size.Big;
        asteroid.numSplit = 2;
        asteroid.minPush = -60;
        asteroid.maxPush = 60;
        asteroid.minTorque = -90;
        asteroid.maxTorque = 90;
        Asteroid.AddComponent<Rigidbody2D>();
        Asteroid.AddComponent<NetworkObject>();
        Asteroid.AddComponent<Collider2D>().radius = 2;

        Ship = new GameObject("Ship");
        var ship = Ship.AddComponent<MPShipController>();
        // The shot and asteroid prefabs lie outside the ship's hierarchy, so every ship clone
        // keeps pointing at the prefabs themselves.
        ship.MPShot = Shot;
        ship.tempAsteroid = Asteroid;
        ship.rotateSpeed = 180;
        ship.thrust = 600;
        ship.boostThrust = 600;
        ship.fireDelay = 0.5f;
        Ship.AddComponent<Rigidbody2D>();
        Ship.AddComponent<NetworkObject>();
        var hull = Ship.AddComponent<Collider2D>();
        // With the hull a trigger, Engine.Physics sends the ship and whatever touches it
        // OnTriggerEnter2D rather than OnCollisionEnter2D.
        hull.isTrigger = true;
        hull.radius = 1;
        // Call order fixes the child indices: Canvas is child 0 and Shield is child 1, and
        // Program.Report and the tests reach the shield by GetChild(1).
        var canvas = Child(Ship, "Canvas");
        canvas.AddComponent<Canvas>();
        ship.playerNameText = Child(canvas, "Name").AddComponent<Text>();
        ship.playerScoreText = Child(canvas, "PlayerScore").AddComponent<Text>();
        Child(Ship, "Shield");

        // Every new GameObject joins the running scene, so without this the prefabs would get
        // Start and Update and take part in collisions.
        foreach (var prefab in new[] { Star, Shot, Asteroid, Ship }) Engine.Prefab(prefab);

        SceneManager.scenes["Boot"] = () =>
        {
            var init = new GameObject("Init").AddComponent<Init>();
            init.menuSceneName = "Menu";
            init.multiplayerSceneName = "MultiplayerGame";
        };
        SceneManager.scenes["Menu"] = () =>
        {
            var menu = new GameObject("Menu").AddComponent<MenuClickScript>();
            menu.serverIP = new GameObject("ServerIP").AddComponent<InputField>();
            menu.serverPort = new GameObject("ServerPort").AddComponent<InputField>();
            menu.hostPort = new GameObject("HostPort").AddComponent<InputField>();
            menu.playerName = new GameObject("PlayerName").AddComponent<InputField>();
        };
        SceneManager.scenes["MultiplayerGame"] = () =>
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>();
            new GameObject("Score").AddComponent<Text>();
            var network = new GameObject("NetworkManager");
            network.AddComponent<UNetTransport>();
            // NetworkManager clones this prefab for the local player when a host or client starts.
            network.AddComponent<NetworkManager>().PlayerPrefab = Ship;
            var controller = new GameObject("MPController").AddComponent<MPController>();
            controller.star = Star;
            controller.tempAsteroid = Asteroid;
            controller.minSize = 0.05f;
            controller.maxSize = 0.2f;
        };
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
