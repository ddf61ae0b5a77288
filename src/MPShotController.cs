/*
 * Moves a shot each frame by the firing ship's velocity in world space plus its own speed along
 * its facing. The server also publishes the shot's position and rotation and removes it after
 * lifetime. Clients snap to the server's pose whenever Position changes.
 */
using UnityEngine;
using Unity.Netcode;

public class MPShotController : NetworkBehaviour
{
    /**This class controls the missles (shots) in the multiplayer version of the game
     */

    //netcode variables
    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<int> Owner = new NetworkVariable<int>();

    private Rigidbody2D rigidBody;

    public float mapXSize;
    public float mapYSize;
    public float speed;
    public float lifetime;

    // Start is called before the first frame update
    void Start()
    {
        if (Options.initialized)
        {
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];
        }
        if (NetworkManager.Singleton.IsServer)
        {
            //if server object
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            // Only the server destroys the shot, after lifetime seconds.
            Destroy(this.gameObject, lifetime);
        }
        else
        {
            //if client object
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
        }

        Position.OnValueChanged += valueChanged;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: an inherited velocity of (2, 0), speed 10, facing up and deltaTime 0.1 move the
        // shot by (0.2, 0) and then by (0, 1).
        transform.Translate(new Vector3(Velocity.Value.x, Velocity.Value.y, 0) * Time.deltaTime, Space.World);
        transform.Translate(Vector3.up * speed * Time.deltaTime);

        if (NetworkManager.Singleton.IsServer)
        {
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
        }
    }

    /// <summary>
    /// Only Position has a callback, so the rotation is refreshed together with the position, using
    /// the current variable values.
    /// </summary>
    private void valueChanged(Vector3 oldValue, Vector3 newValue)
    {
        transform.position = Position.Value;
        transform.rotation = Quaternion.Euler(Rotation.Value);
    }
}
