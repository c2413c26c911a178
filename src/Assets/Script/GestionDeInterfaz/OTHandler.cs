/*
 * Loads the work order picked in the list in two steps. CargarOT takes the order's summary from
 * DataManager.ordenesConsultadas, clears DataManager.OTActual, shows the loading screen and asks
 * ApiController for the full order. MostrarOT then reads both objects from DataManager, fills the
 * header texts and has ServicioOperador request the order's operators. The loading screen closes
 * only after two CompletarTarea calls, and MostrarOT makes just one of them.
 */
using System.Linq;
using TMPro;
using UnityEngine;

// Orden de trabajo elegida en la lista: la carga completa y sus servicios con operadores.
public class OTHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    public ServicioOperadorHandler ServicioOperador;

    [SerializeField] private TMP_Text NumeroOTText;
    [SerializeField] private TMP_Text PatenteText;
    [SerializeField] private TMP_Text ClienteText;
    [SerializeField] private TMP_Text AvisoCambiosText;

    private int tareasPendientes;

    public void CargarOT(int idOT)
    {
        DataManager.Instance.ordenConsultada = DataManager.Instance.ordenesConsultadas.FirstOrDefault(o => o.Id == idOT);
        // Cleared so that IdEstadoOT returns -1 until the new order arrives.
        DataManager.Instance.OTActual = null;
        // Two loads must finish before OffCargaScreen is raised, and MostrarOT completes only one.
        tareasPendientes = 2;
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerOrdenDeTrabajoPorId(idOT);
    }

    // Responde a la OT recibida: la muestra y pide sus operadores.
    public void MostrarOT()
    {
        AltaOrdenDeTrabajoViewModel ot = DataManager.Instance.OTActual;
        OrdenDeTrabajo orden = DataManager.Instance.ordenConsultada;

        NumeroOTText.text = "N° OT : " + orden.NumeroOrden;
        PatenteText.text = "Patente : " + ot.PatenteVehiculo;
        ClienteText.text = "Cliente : " + ot.RutCliente + " " + ot.NombreCliente;
        AvisoCambiosText.text = "";

        CompletarTarea();
        ServicioOperador.HabilitarEdicion();
        ServicioOperador.SolicitarListaDeOperadores(orden.Id);
    }

    public void CambiosSinGuardar()
    {
        AvisoCambiosText.text = "Cambios sin guardar";
    }

    public void CompletarTarea()
    {
        // Calls that arrive after the counter reaches zero are ignored, so the screen closes only
        // once per load.
        if (tareasPendientes <= 0) return;
        tareasPendientes--;
        if (tareasPendientes == 0) OffCargaScreen.Raise();
    }

    public int IdEstadoOT()
    {
        // -1 means that no full order is loaded.
        return DataManager.Instance.OTActual != null ? DataManager.Instance.OTActual.IdEstadoOT : -1;
    }
}
