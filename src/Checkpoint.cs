using UnityEngine;

public class Checkpoint : MonoBehaviour
{

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            gameObject.GetComponent<Animator>().SetTrigger("Checkpoint");
            RespawnManager.Instance.respawnPoint = transform;
        }
    }
}
