using UnityEngine;

// Anything PlayerInteractor can offer and use: Prompt fills "Press E to {0}".
public interface IInteractable
{
    string Prompt { get; }
    void Interact(GameObject interactor);
}
