/*
 * Networked player ship in which the owner has authority over movement: the owning client reads
 * input, moves and clamps the ship locally, and sends its pose to the server by RPC each frame.
 * The server stores that pose in network variables, and the other clients copy those variables
 * every frame. The server alone assigns player ids from a shared counter, gives a timed spawn
 * shield, spawns shots and debug asteroids on request, and on hits resets the ship and score. It
 * pushes that reset to the owner with a client RPC, because the owner never reads the pose
 * variables. Change callbacks keep the name label, shield, object name and score text in step.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;
using UnityEngine.UI;

public class MPShipController : NetworkBehaviour
{
    private Rigidbody2D rb;

    //netcode variables
    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<FixedString64Bytes> PlayerName = new NetworkVariable<FixedString64Bytes>();
    public NetworkVariable<int> PlayerId = new NetworkVariable<int>();
    public NetworkVariable<int> PlayerScore = new NetworkVariable<int>();
    public NetworkVariable<bool> ShieldEnabled = new NetworkVariable<bool>();

    //prefabs to spawn
    public GameObject MPShot;
    /// <summary>
    /// Found in Start as the second child of the ship, so the prefab needs at least two children.
    /// </summary>
    private GameObject shield;
    public float rotateSpeed = 10;
    public float thrust = 1;
    public float boostThrust = 1;

    //ui
    public Text playerNameText;
    public Text playerScoreText;

    //debug
    public GameObject tempAsteroid;

    public float fireDelay;
    /// <summary>
    /// Time after which the next shot is allowed; it starts at 0, so the first press fires.
    /// </summary>
    private float nextFire;

    /// <summary>
    /// Used as full half-extents for clamping and respawn, and halved for the corner spawn points.
    /// </summary>
    public float mapXSize;
    public float mapYSize;

    // Start is called before the first frame update
    void Start()
    {
        if (Options.initialized)
        {
            mapXSize = Options.Multiplayer["mapXSize"];
            mapYSize = Options.Multiplayer["mapYSize"];
        }
        else
        {
            //server probably started, set the game mode to multiplayer
            Options.gameMode = Options.gameModes.Multiplayer;
        }
        //get references
        rb = this.GetComponent<Rigidbody2D>();
        shield = this.transform.GetChild(1).gameObject;
        if (IsOwner)
        {
            //camera follow
            Camera.main.GetComponent<CameraController>().myShip = this.gameObject;
            //send name to server to be broadcast back  to everyone
            SubmitNameServerRpc(Options.Menu["playerName"]);
            // The owner sets its own label directly instead of waiting for the name to come back
            // from the server.
            playerNameText.text = Options.Menu["playerName"];
            //score
            playerScoreText = GameObject.Find("Score").GetComponent<Text>();

            //set canvas camera
            GetComponentInChildren<Canvas>().worldCamera = Camera.main;

            // spawnLocation comes from the menu button. Values 0 to 3 pick a corner at half the
            // map size: with mapXSize 20 and mapYSize 10, value 1 places the ship at (10, 5, 0).
            // Any other value keeps the prefab position.
            float spawnLocation = Options.Multiplayer["spawnLocation"];
            if(spawnLocation == 0)
            { //top-left
                transform.position = new Vector3(-mapXSize/2, mapYSize/2, 0);
            }
            else if(spawnLocation == 1)
            { //top-right
                transform.position = new Vector3(mapXSize / 2, mapYSize / 2, 0);
            }
            else if (spawnLocation == 2)
            { //bottom left
                transform.position = new Vector3(-mapXSize / 2, -mapYSize / 2, 0);
            }
            else if (spawnLocation == 3)
            { //bottom right
                transform.position = new Vector3(mapXSize / 2, -mapYSize / 2, 0);
            }
            // Pushes the chosen spawn pose to the server so other clients see it before the first
            // Move.
            SubmitPositionServerRpc(transform.position, transform.rotation, rb.velocity);
        }
        else
        {
            //get name from server
            playerNameText.text = PlayerName.Value.ToString();
        }

        // At this point PlayerId may still be the default 0; playerIdChanged renames the object
        // once the server's id arrives.
        this.name = string.Format("player {0}", PlayerId.Value);
        // MPAsteroid reads this list by a shot's Owner, which is a PlayerId, so scoring relies on
        // the list order matching the order of ids.
        MPController.players.Add(this.gameObject);

        if(NetworkManager.Singleton.IsServer)
        { //if this is the server
          //set the shields to active
            ShieldEnabled.Value = true;
            // Utilities.SetTimeout receives a delay of 5 and a callback that turns the shield flag
            // off; clients see the change through ShieldEnabledChanged.
            StartCoroutine(Utilities.SetTimeout(5, () => ShieldEnabled.Value = false));

            // Ids come from a static counter that MPController.Start resets, so the first ship
            // spawned in a match gets 0 and the next gets 1.
            PlayerId.Value = MPController.playerJoins;
            MPController.playerJoins++;
        }

        // Applies the shield state known now; later changes arrive through the callback subscribed
        // below.
        shield.SetActive(ShieldEnabled.Value);

        PlayerName.OnValueChanged += playerNameChanged;
        ShieldEnabled.OnValueChanged += ShieldEnabledChanged;
        PlayerId.OnValueChanged += playerIdChanged;
        PlayerScore.OnValueChanged += playerScoreChanged;
    }

    // Update is called once per frame
    void Update()
    {
        if (IsOwner)
        {
            Move();

            if (Input.GetKeyDown(KeyCode.Space)) {
                // Shoot when spacebar is pressed
                if (Time.time > nextFire)
                {
                    // Needs both a fresh key press and the end of fireDelay: with fireDelay 0.5, a
                    // shot at time 2 blocks further shots until after 2.5.
                    Shoot();
                    nextFire = Time.time + fireDelay;
                }
            }
            
            if(Input.GetKeyDown(KeyCode.Return))
            { //if enter is pressed
                // Debug spawn: the server creates an asteroid 5 units above the ship.
                SubmitAsteroidServerRpc(new Vector3(transform.position.x, transform.position.y+5f, transform.position.z));
            }

            if (Input.GetKeyDown(KeyCode.M))
            { //if M is pressed
                // This toggle only changes the local object and does not write ShieldEnabled, so
                // other peers are not told.
                shield.SetActive(!shield.activeSelf);
            }
        }
        else
        { //for remote players
            // Remote copies are driven entirely by the replicated values, which overwrite any
            // local physics each frame.
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
            rb.velocity = Velocity.Value;
        }
    }

    private void Move()
    {
        // Horizontal is negated so a positive axis rotates clockwise, at rotateSpeed degrees per
        // second.
        transform.Rotate(new Vector3(0, 0, -Input.GetAxis("Horizontal")) * rotateSpeed * Time.deltaTime);
        // Force points along the ship's local up and scales with Vertical, so reverse input pushes
        // backwards. For example, thrust 1, boostThrust 1, Boost 1 and Vertical 1 give (0, 2)
        // times deltaTime.
        rb.AddRelativeForce(new Vector2(0, thrust + boostThrust*Input.GetAxis("Boost")) * Input.GetAxis("Vertical") * Time.deltaTime);
        // Clamps the ship to ±mapXSize and ±mapYSize and zeroes the velocity on the crossed axis;
        // because this is an else-if chain, only one axis is corrected per frame.
        if (transform.position.x > mapXSize)
        {
            transform.position = new Vector3(mapXSize, transform.position.y, 0);
            rb.velocity = new Vector2(0, rb.velocity.y);
        }
        else if (transform.position.x < -mapXSize)
        {
            transform.position = new Vector3(-mapXSize, transform.position.y, 0);
            rb.velocity = new Vector2(0, rb.velocity.y);
        }
        else if (transform.position.y > mapYSize)
        {
            transform.position = new Vector3(transform.position.x, mapYSize, 0);
            rb.velocity = new Vector2(rb.velocity.x, 0);
        }
        else if (transform.position.y < -mapYSize)
        {
            transform.position = new Vector3(transform.position.x, -mapYSize, 0);
            rb.velocity = new Vector2(rb.velocity.x, 0);
        }

        // Sent every frame, even without input, so the server copy stays current.
        SubmitPositionServerRpc(transform.position, transform.rotation, rb.velocity);
    }

    /// <summary>
    /// Netcode server RPCs by default accept calls only from the owner of this object, so each
    /// client can move only its own ship.
    /// </summary>
    [ServerRpc]
    private void SubmitPositionServerRpc(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        //after being called by the owner, the server calls this function
        Position.Value = position;
        // Stored as Euler angles; readers rebuild the rotation with Quaternion.Euler.
        Rotation.Value = rotation.eulerAngles;
        Velocity.Value = velocity;
    }

    [ServerRpc]
    private void SubmitAsteroidServerRpc(Vector3 position)
    {
        //only the server spawns network objects
        GameObject spawnObj = Instantiate(tempAsteroid, position, Quaternion.identity);
        spawnObj.GetComponent<NetworkObject>().Spawn();
    }

    private void Shoot()
    {
        // The shot appears 5 local units ahead along the ship's up and inherits the ship's
        // velocity.
        SubmitShotServerRpc(transform.TransformPoint(Vector3.up*5), transform.rotation, rb.velocity);
    }

    [ServerRpc]
    private void SubmitShotServerRpc(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        //instantiate and spawn the missle
        GameObject spawnObj = Instantiate(MPShot, position, rotation);
        // The shot is spawned first and then given its velocity and owner; these server writes
        // reach clients as ordinary variable changes.
        spawnObj.GetComponent<NetworkObject>().Spawn();
        //assign the parameters to the missle
        spawnObj.GetComponent<MPShotController>().Velocity.Value = velocity;
        // Owner links the shot back to this ship for MPAsteroid's scoring.
        spawnObj.GetComponent<MPShotController>().Owner.Value = PlayerId.Value;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Hits are handled only on the server. The colliding bullet or asteroid is destroyed, and
        // the ship moves to a random point anywhere inside the map bounds with zero rotation, zero
        // velocity and a score of 0.
        if (NetworkManager.Singleton.IsServer)
        { //server manages respawns
            if (collision.tag == "Bullet" ||
                collision.tag == "Asteroid")
            {
                Destroy(collision.gameObject);
                transform.position = new Vector3(Random.Range(-mapXSize, mapXSize), Random.Range(-mapYSize, mapYSize), 0);
                transform.rotation = Quaternion.identity;
                rb.velocity = Vector3.zero;
                Position.Value = transform.position;
                Rotation.Value = transform.rotation.eulerAngles;
                Velocity.Value = rb.velocity;
                PlayerScore.Value = 0;
                // The owner's Update never reads Position, Rotation or Velocity, so the reset is
                // sent to it directly; otherwise its next Move would send the old pose back.
                RespawnClientRpc(transform.position, transform.rotation, rb.velocity);
            }
        }
    }

    [ServerRpc]
    private void SubmitNameServerRpc(FixedString64Bytes name)
    {
        // Clients cannot write network variables, so the name travels through this RPC and comes
        // back to all peers via playerNameChanged.
        PlayerName.Value = name;
    }

    private void playerNameChanged(FixedString64Bytes lastName, FixedString64Bytes newName)
    {
        playerNameText.text = newName.ToString();
    }

    [ClientRpc]
    private void RespawnClientRpc(Vector3 position, Quaternion rotation, Vector2 velocity)
    {
        transform.position = position;
        transform.rotation = rotation;
        rb.velocity = velocity;
    }

    private void ShieldEnabledChanged(bool oldActive, bool newActive)
    {
        shield.SetActive(newActive);
    }

    private void playerIdChanged(int oldId, int newId)
    {
        this.name = string.Format("player {0}", newId);
    }

    /// <summary>
    /// playerScoreText is looked up only for the owner in Start; on other peers it is whatever the
    /// inspector assigned.
    /// </summary>
    private void playerScoreChanged(int oldScore, int newScore)
    {
        playerScoreText.text = string.Format("Score: {0}", newScore);
    }
}
