/*
 * Opens a key-locked gate when the player bumps into its solid collider. Each collision with a
 * Player-tagged object compares PlayerControl.CheckKeys() to requiredKeys. With too few, the
 * locked clip plays and a hint goes to the optional banner. With enough, the first bump plays the
 * open clip, sets the Animator's isOpen bool and fires PlayAnim. A later bump, once isOpen is set,
 * disables the gate's collider.
 */
using UnityEngine;

public class GateOpen : MonoBehaviour
{
    [SerializeField] private int requiredKeys;
    [SerializeField, Range(0f, 1f)] private float openVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float openPitch = 1f;
    [SerializeField, Range(0f, 1f)] private float lockedVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float lockedPitch = 1f;
    [SerializeField] private AudioClip openSound;
    [SerializeField] private AudioClip lockedSound;
    public TutorialBanner banner;

    /// <summary>
    /// Stays null when there is no Animator, and then having enough keys does nothing.
    /// </summary>
    private Animator gateAnim;

    void Awake()
    {
        gateAnim = GetComponent<Animator>();
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
     
    }

    
    void OnCollisionEnter2D(Collision2D collision)
    {
        Debug.Log("Collision detected with: " + collision.gameObject.name);

        if (collision.gameObject.CompareTag("Player"))
        {
            Debug.Log("Checking keys");
            if (collision.gameObject.GetComponent<PlayerControl>().CheckKeys() >= requiredKeys)
            {
                if (gateAnim != null)
                {
                    // Opening takes two collisions: the first starts the animation, the next
                    // removes the collider.
                    if (gateAnim.GetBool("isOpen"))
                    {
                        gameObject.GetComponent<Collider2D>().enabled = false;
                    }
                    else if (!gateAnim.GetBool("isOpen"))
                    {
                        SFXManager.Instance.PlaySFX(openSound, openVolume, openPitch);
                        gateAnim.SetBool("isOpen", true);
                        gateAnim.SetTrigger("PlayAnim");
                        banner?.Show("Nicely done, kid! Let's get outta this place!");

                    }
                }
            }
            else
            {
                SFXManager.Instance.PlaySFX(lockedSound, lockedVolume, lockedPitch);
                Debug.Log("Not enough keys to open the gate.");
                banner?.Show("Looks like it is locked... Maybe there's a key somewhere?");

            }
        }
    }
}
