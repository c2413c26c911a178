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

    public void UpdateOutText(string mesanje) { OutText.text = mesanje;}

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            gameObject.SetActive(false);
        }
    }
}
