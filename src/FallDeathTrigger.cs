/*
 * Hands any Player-tagged collider entering this trigger to RespawnManager.RespawnPlayer.
 */
using UnityEngine;

public class FallDeathTrigger : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            RespawnManager.Instance.RespawnPlayer(other.gameObject);
        }
    }
}
