/*
 * When an object tagged Spider hits this collider, moves the assigned branch to the gap
 * transform's position and flips its vertical scale.
 */
using UnityEngine;

public class TreePuzzle : MonoBehaviour
{
    [SerializeField] private GameObject branch;
    [SerializeField] private Transform gapPosition;

    void Start()
    {
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        Debug.Log("Collision detected with: " + other.gameObject.name);

        if (other.gameObject.CompareTag("Spider"))
        {
            branch.transform.position = gapPosition.position;

            // Negating y on every hit means a second spider collision flips the branch back while
            // it stays at the gap.
            Vector3 flippedScale = branch.transform.localScale;
            flippedScale.y *= -1;
            branch.transform.localScale = flippedScale;
        }
    }
}
