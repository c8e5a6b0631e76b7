using UnityEngine;

// Puts the player back at the last checkpoint (or wherever respawnPoint starts).
public class RespawnManager : MonoBehaviour
{
    public static RespawnManager Instance { get; private set; }

    public Transform respawnPoint;

    void Awake()
    {
        Instance = this;
    }

    public void RespawnPlayer(GameObject player)
    {
        player.transform.position = respawnPoint.position;

        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb != null)
            rb.linearVelocity = Vector2.zero;
    }
}
