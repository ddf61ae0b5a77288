using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

/// <summary>
/// Boot scene: initializes options once, then routes to the multiplayer scene on a headless build
/// or to the menu otherwise.
/// </summary>
public class Init : MonoBehaviour
{
    public string menuSceneName;
    public string multiplayerSceneName;

    // Start is called before the first frame update
    void Start()
    {
        Options.Initialize();

        // A Null graphics device means no renderer, so the game skips the menu and goes straight
        // to the server scene.
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            //check for null device type - on headless mode
            SceneManager.LoadScene(multiplayerSceneName);
        }
        else
        {
            SceneManager.LoadScene(menuSceneName);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
