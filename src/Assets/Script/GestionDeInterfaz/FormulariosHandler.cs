/*
 * Manages the form panels that are children of this object. BringToFront makes a form the last
 * sibling so it draws above the others. CerrarFormulario hides a form and also hides this parent
 * once no other child form is still active.
 */
using UnityEngine;

public class FormulariosHandler : MonoBehaviour
{
    public void BringToFront(GameObject objectToMove)
    {
        if (objectToMove != null)
        {
            objectToMove.transform.SetAsLastSibling();
        }
    }

    public void CerrarFormulario(GameObject formularioToClose)
    {
        if (formularioToClose == null)
            return;

        formularioToClose.SetActive(false);

        // Check if any other form in "Formularios" is active
        bool anotherActive = false;
        foreach (Transform t in transform)
        {
            if (t.gameObject != formularioToClose && t.gameObject.activeSelf)
            {
                anotherActive = true;
                break;
            }
        }

        // If none is active, deactivate the parent
        if (!anotherActive)
        {
            gameObject.SetActive(false);
        }
    }
}
