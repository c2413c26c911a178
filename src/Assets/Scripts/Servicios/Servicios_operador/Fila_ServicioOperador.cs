/*
 * Row of a service assigned to an operator. Its buttons raise id events for choosing an operator
 * or removing the service. The dropdown is listened to only while the row is enabled, and it sends
 * state changes straight to Handler. Both choosing an operator and changing the state first store
 * InstanciaId in DataManager.Instance.InstanciaOperador.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Fila_ServicioOperador : MonoBehaviour
{
    public TMP_Text Codigo;
    public TMP_Text Nombre;
    public TMP_Text NombreOperario;
    public TMP_Text TiempoEstimado;
    public TMP_Dropdown EstadoServicio;
    public Button BotonOperador;
    public Button BotonQuitar;
    [SerializeField] public Image Background;

    public ServicioOperadorHandler Handler;

    [SerializeField] private GameEventIntSO SeleccionarOperador;
    [SerializeField] private GameEventIntSO QuitarServicio;

    public int idServicio;
    public int InstanciaId;
    public OperadorServicio _operadorServicio;

    void OnEnable()
    {
        EstadoServicio.onValueChanged.AddListener(CambiarEstado);
    }

    void OnDisable()
    {
        EstadoServicio.onValueChanged.RemoveListener(CambiarEstado);
    }

    public void SetId(int _id)
    {
        idServicio = _id;
    }

    // Elegir operador para esta fila: la instancia queda en DataManager para AsignarOperarioAServicio.
    public void ElegirOperador()
    {
        DataManager.Instance.InstanciaOperador = InstanciaId;
        SeleccionarOperador.Raise(idServicio);
    }

    public void Quitar()
    {
        QuitarServicio.Raise(idServicio);
    }

    // Opciones del dropdown en el orden de los estados: índice 0 = estado 1.
    private void CambiarEstado(int indice)
    {
        // Nothing is sent when there is no OperadorServicio yet or the picked state equals the
        // stored one. With IdEstadoServicio 2, picking index 1 does nothing and picking index 3
        // sends state 4.
        if (_operadorServicio != null && _operadorServicio.IdEstadoServicio != indice + 1)
        {
            DataManager.Instance.InstanciaOperador = InstanciaId;
            Handler.ActualizarEstadoServicio(idServicio, indice + 1);
        }
    }

    public void DesabilitarEdicion()
    {
        EstadoServicio.interactable = false;
        BotonOperador.interactable = false;
        BotonQuitar.interactable = false;
    }
}
