/*
 * Shows message on banner when the player enters, then destroys itself so that later entries don't
 * repeat it.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    public TutorialBanner banner;
    public string message;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            banner.Show(message);
            Destroy(gameObject);
        }
    }
}
