/*
 * Modal message panel. Enabling it raises OffCargaScreen, UpdateOutText sets the message, and
 * pressing Return hides the panel again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModalHandler : MonoBehaviour
{
    public GameEventSO OffCargaScreen;
    [SerializeField] private TMP_Text OutText;

    private void OnEnable()
    {
        OffCargaScreen.Raise();
        Debug.Log("Modal Activada");
    }

    public void UpdateOutText(string mensaje) { OutText.text = mensaje;}

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            gameObject.SetActive(false);
        }
    }
}
