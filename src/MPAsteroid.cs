/*
 * Server-driven asteroid: on the server it gets a random push and spin, copies its transform and
 * physics state into network variables every frame, and on a bullet hit loses health, credits the
 * shooter, splits into smaller asteroids and removes itself. Clients copy those variables once in
 * Start and then follow the change callbacks, so their motion comes from the server's values. The
 * server and client paths share only the network variables.
 */
using UnityEngine;
using Unity.Netcode;

public class MPAsteroid : NetworkBehaviour
{
    private Rigidbody2D rb;
    public GameObject asteroid;

    /// <summary>
    /// The enum order matters: size is cast to int for scale and health, and decremented to pick
    /// the size of the pieces.
    /// </summary>
    public enum Size { Small, Medium, Big, Chungus };
    public Size size;
    public int numSplit;
    public float minPush;
    public float maxPush;
    public float minTorque;
    public float maxTorque;

    public NetworkVariable<Vector3> Position = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector3> Rotation = new NetworkVariable<Vector3>();
    public NetworkVariable<Vector2> Velocity = new NetworkVariable<Vector2>();
    public NetworkVariable<float> AngularVelocity = new NetworkVariable<float>();
    public NetworkVariable<int> Health = new NetworkVariable<int>();

    // Start is called before the first frame update
    void Start()
    {
        rb = this.GetComponent<Rigidbody2D>();
        // Scale is 1/(3-size): Small gives 1/3, Medium 1/2 and Big 1.
        this.transform.localScale = new Vector3(1f/(3-(int)size), 1f/(3-(int)size), 1f);
        if (NetworkManager.Singleton.IsServer)
        { //server
            rb.AddForce(new Vector2(Random.Range(minPush, maxPush), Random.Range(minPush, maxPush)));
            rb.AddTorque(Random.Range(minTorque, maxTorque));
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            Velocity.Value = rb.velocity;
            AngularVelocity.Value = rb.angularVelocity;
            // Health is size+1, so a Small asteroid dies on the first bullet and a Big one on the
            // third.
            Health.Value = (int)size+1;
        }
        else
        { //client
            // Reads the replicated state once so an asteroid that already exists starts at its
            // current pose, then tracks further changes through the callbacks below.
            transform.position = Position.Value;
            transform.rotation = Quaternion.Euler(Rotation.Value);
            rb.velocity = Velocity.Value;
            rb.angularVelocity = AngularVelocity.Value;
            Position.OnValueChanged += onPositionChanged;
            Rotation.OnValueChanged += onRotationChanged;
            Velocity.OnValueChanged += onVelocityChanged;
            AngularVelocity.OnValueChanged += onAngularVelocityChanged;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (NetworkManager.Singleton.IsServer)
        { //server
            Position.Value = transform.position;
            Rotation.Value = transform.rotation.eulerAngles;
            Velocity.Value = rb.velocity;
            AngularVelocity.Value = rb.angularVelocity;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (NetworkManager.Singleton.IsServer)
        { //server
            if (collision.gameObject.tag == "Bullet")
            {
                Health.Value--;
                if (Health.Value <= 0)
                {
                    // The bullet's Owner holds the shooter's PlayerId, which is used here as an
                    // index into MPController.players.
                    MPController.players[collision.gameObject.GetComponent<MPShotController>().Owner.Value]
                        .GetComponent<MPShipController>().PlayerScore.Value += 1;
                    if (size > Size.Small)
                    {
                        //spawn smaller asteroids
                        for (int i = 0; i < numSplit; i++)
                        {
                            // With int arguments Random.Range excludes the max, so each offset is
                            // -1 or 0.
                            GameObject spawnObj = Instantiate(asteroid, new Vector3(transform.position.x + Random.Range(-1, 1), transform.position.y + Random.Range(-1, 1), transform.position.z), Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
                            // Size is set before Spawn, so the piece's Start sees the smaller size
                            // when it sets scale and health.
                            spawnObj.GetComponent<MPAsteroid>().size = size - 1;
                            spawnObj.GetComponent<NetworkObject>().Spawn();
                        }
                    }
                    if(size == Size.Big)
                    { //Big asteroids respawn
                        // A destroyed Big asteroid is replaced by a new Big one at the origin.
                        GameObject spawnObj = Instantiate(asteroid, Vector3.zero, Quaternion.identity);
                        spawnObj.GetComponent<MPAsteroid>().size = size;
                        spawnObj.GetComponent<NetworkObject>().Spawn();
                    }

                    Destroy(this.gameObject);
                }
                // The bullet is removed on every hit, whether or not the asteroid survived it.
                Destroy(collision.gameObject);
            }
        }
    }

    /// <summary>
    /// Client callbacks: each one applies the new server value straight to the transform or the
    /// body.
    /// </summary>
    private void onPositionChanged(Vector3 oldPos, Vector3 newPos)
    {
        transform.position = newPos;
    }

    private void onRotationChanged(Vector3 oldRot, Vector3 newRot)
    {
        transform.rotation = Quaternion.Euler(newRot);
    }

    private void onVelocityChanged(Vector2 oldVel, Vector2 newVel)
    {
        rb.velocity = newVel;
    }

    private void onAngularVelocityChanged(float oldVel, float newVel)
    {
        rb.angularVelocity = newVel;
    }
}
