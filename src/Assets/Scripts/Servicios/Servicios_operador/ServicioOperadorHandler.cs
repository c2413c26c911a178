/*
 * Keeps a work order's service assignments in operadoresActuales and shows them as paged
 * Fila_ServicioOperador rows with operator name, state and estimated time. Adding, removing or
 * assigning an operator edits that list, tells OTHandler there are unsaved changes, and re-renders
 * through ActualizarLista, which clears old rows, rebuilds the pager and draws the current page; a
 * state change only edits the entry. Each rendered row holds its own OperadorServicio object and a
 * per-page InstanciaId, and DataManager.Instance.InstanciaOperador picks which row an edit
 * targets. GetOperarios hands out the list only when every entry has an operator.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class ServicioOperadorHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 50;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    [Header("Totales")]
    [Space]
    [SerializeField] private TMP_Text TiempoTotalEstimado;
    [SerializeField] private TMP_Text CantidadTotalServicios;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Message built by ValidarOperadores and finished by GetOperarios before it is raised on the
    /// Modal event.
    /// </summary>
    string warning;
    public Transform ItemsTransform;

    /// <summary>
    /// Rows of the current page only, in display order; ActualizarPagina clears and refills it.
    /// </summary>
    public List<Fila_ServicioOperador> Filas = new List<Fila_ServicioOperador>();

    public Fila_ServicioOperador filaServicioOperador;

    /// <summary>
    /// Working list of assignments; after PopulateOperadores it is the list object passed in, so
    /// edits and ClearList act on that same list.
    /// </summary>
    public List<OperadorServicio> operadoresActuales = new List<OperadorServicio>();
    public OperadorServicio OperadorSeleccionado = new OperadorServicio();

    public Button CambiarSupervisor;
    public OTHandler OTHandler;

    private int totalTiempo;
    /// <summary>
    /// Numbers the rendered rows from 1 within a page and is reset before each render, so
    /// InstanciaId values repeat across pages.
    /// </summary>
    private int instanciaCounter = 0;
    private int cantidadTotalServicios;

    public void AsignarOperarioAServicio(int idColaborador, int idServicio)
    {
        // Finds the row for this service and for the instance chosen in DataManager; the same
        // service can appear in several rows, so the service id alone is not enough.
        Fila_ServicioOperador filaEspecifica = ItemsTransform.GetComponentsInChildren<Fila_ServicioOperador>()
                                                .FirstOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador);

        if (filaEspecifica != null)
        {
            // The entry must be the very object the row displays, which ties the change to that
            // row rather than to the first entry with the same service id.
            OperadorServicio operadorExistente = operadoresActuales.FirstOrDefault(o => o.IdServicio == idServicio && o == filaEspecifica._operadorServicio);

            if (operadorExistente != null)
            {
                operadorExistente.IdOperador = idColaborador;
                OTHandler.CambiosSinGuardar();
                ActualizarLista();
            }
            else
            {
                Modal.Raise("Servicio no encontrado");
            }
        }
        else
        {
            Modal.Raise("Instancia específica no encontrada");
        }
    }


    public void ActualizarEstadoServicio(int idServicio, int estado)
    {
        // Looks the row up through Filas and edits its entry in place; no re-render is done, only
        // the entry object changes.
        OperadorServicio operadorExistente = Filas.FirstOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador)?._operadorServicio;

        if (operadorExistente != null)
        {
            operadorExistente.IdEstadoServicio = estado;
        }
        else
        {
            Modal.Raise("Servicio no encontrado");
        }
        OTHandler.CambiosSinGuardar();
    }

    public void AgregarItemOperadorServicio(int id)
    {
        Debug.Log("AgregarOperadorServicio");
        OperadorServicio operadorServicio = new OperadorServicio();
        var servicioPadre = DataManager.Instance.ObtenerServicioPorId(id);

        // A null Id and a null operator mark a new, unassigned entry. State 1 maps to dropdown
        // option 0 in ActualizarPagina, and the price and name are copied from the service when it
        // is added.
        operadorServicio.Id = null;
        operadorServicio.IdOperador = null;
        operadorServicio.IdServicio = id;
        operadorServicio.IdEstadoServicio = 1;
        operadorServicio.ValorServicio = servicioPadre.Precio;
        operadorServicio.NombreServicio = servicioPadre.Nombre;

        // Appended at the end, so the new entry is the last item in the list and in the paging
        // order.
        operadoresActuales.Add(operadorServicio);
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    public void RemoverOperadorServicio(int id)
    {
        Debug.Log("RemoverOperadorServicio : " + id);
        // Removes the last entry for that service; if there is none, LastOrDefault yields null and
        // Remove leaves the list unchanged.
        operadoresActuales.Remove(operadoresActuales.LastOrDefault(o => o.IdServicio == id));
        ActualizarLista();
        OTHandler.CambiosSinGuardar();
    }

    public void RemoverTodosLosOperadoresDelServicio(int idServicio)
    {
        operadoresActuales.RemoveAll(o => o.IdServicio == idServicio);
        ActualizarLista();
        OTHandler.CambiosSinGuardar();
    }

    public void SolicitarListaDeOperadores(int idOT)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerOperadoresPorOrdenDeTrabajo(idOT);
    }

    public void ActualizarListaOperadores()
    {
        // With no assignments, nothing is rendered and the task is completed at once; otherwise
        // ActualizarPagina completes it after drawing.
        if (DataManager.Instance.operadoresConsultados.Count > 0)
        {
            PopulateOperadores(DataManager.Instance.operadoresConsultados);
        }
        else
        {
            OTHandler.CompletarTarea();
        }
    }

    public void PopulateOperadores(List<OperadorServicio> operadores)
    {
        // Keeps the caller's list by reference rather than copying it.
        operadoresActuales = operadores;
        ActualizarLista();
    }
    public void ActualizarLista()
    {
        LimpiarListaOperadores();
        ListarItems();
    }
    public void LimpiarListaOperadores()
    {
        // Child 0 stays. Destruction is deferred to the end of the frame, so the loop bound does
        // not shrink and every later child is destroyed.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }
    public void ListarItems()
    {
        // The pager is rebuilt from the current count on every list change.
        InicializarPaginacion(operadoresActuales.Count);
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            // An empty list also resets the totals and clears both the list and the rows.
            LimpiarOperarios();
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            ActualizarTextoPaginacion();
            return;
        }
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            LimpiarOperarios();
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicial = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        instanciaCounter = 0;
        Filas.Clear();

        for (int i = indiceInicial; i < indiceFinal; i++)
        {
            var os = operadoresActuales[i];
            var filaServicio = Instantiate(filaServicioOperador, ItemsTransform);

            PopularDatosItem(filaServicio, os);
            // States are 1-based and dropdown options are 0-based, so state 1 selects option 0 and
            // state 4 selects option 3; IdEstadoServicio must have a value, or .Value throws.
            filaServicio.EstadoServicio.value = os.IdEstadoServicio.Value - 1;
            filaServicio.EstadoServicio.RefreshShownValue();

            // Striping follows the absolute index i, not the row's position on the page.
            if (i % 2 == 0)
                filaServicio.Background.color = evenColor;
            else
                filaServicio.Background.color = oddColor;

            Filas.Add(filaServicio);
        }
        ActualizarTextoPaginacion();
        // The totals cover every entry in operadoresActuales, not only the page shown.
        CalcularTotalesCarro();
        // A result of -1 skips the check; states 3 and 4 disable editing on the rows just drawn.
        var estadoOT = OTHandler.IdEstadoOT();
        if (estadoOT != -1)
        {
            if (estadoOT == 4 || estadoOT == 3)
            {
                DeshabilitarEdicion();
            }
        }
        // Runs after every render that reaches this point, including page changes.
        OTHandler.CompletarTarea();
    }

    private void PopularDatosItem(Fila_ServicioOperador f, OperadorServicio os)
    {
        var servicioPadre = DataManager.Instance.ObtenerServicioPorId(os.IdServicio);

        f.SetId(servicioPadre.Id);
        // Pre-increment gives 1 to the first row after the counter reset in ActualizarPagina.
        f.InstanciaId = ++instanciaCounter;
        f.Codigo.text = os.IdServicio.ToString();

        if (os.IdOperador.HasValue)
        {
            f.NombreOperario.text = DataManager.Instance.ObtenerNombreColaboradorPorId(os.IdOperador.Value);
            f.NombreOperario.color = Color.blue;
        }
        else
        {
            f.NombreOperario.text = $"Sin Operador Asignado!";
            f.NombreOperario.color = Color.red;
        }

        f.Nombre.text = servicioPadre.Nombre;
        // The row keeps the entry object itself, which AsignarOperarioAServicio and
        // ActualizarEstadoServicio later edit.
        f._operadorServicio = os;
        f.TiempoEstimado.text = ConvertirMinutosAHoras(servicioPadre.Minutos);
    }

    public void CalcularTotalesCarro()
    {
        // Each entry counts once even when several share a service: two entries for a 45-minute
        // service give 2 services and 90 minutes, shown as 1 Hora 30 min.
        totalTiempo = 0;
        cantidadTotalServicios = 0;

        foreach (var opServicio in operadoresActuales)
        {
            var servicio = DataManager.Instance.ObtenerServicioPorId(opServicio.IdServicio);

            totalTiempo += servicio.Minutos;
            cantidadTotalServicios++;
        }
        CantidadTotalServicios.text = $"{cantidadTotalServicios}";
        TiempoTotalEstimado.text = $"{ConvertirMinutosAHoras(totalTiempo)}";
    }
    /// <summary>
    /// Recomputes the totals, which also updates both labels, before returning the minutes.
    /// </summary>
    public int GetTotalEstimado()
    {
        CalcularTotalesCarro();
        return totalTiempo;
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void LimpiarOperarios()
    {
        ClearList();
        LimpiarTotales();
        LimpiarListaOperadores();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void LimpiarTotales()
    {
        totalTiempo = 0;
        cantidadTotalServicios = 0;
        TiempoTotalEstimado.text = $"";
        CantidadTotalServicios.text = $"";
    }
    public void ClearList()
    {
        operadoresActuales.Clear();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }
    public string ConvertirMinutosAHoras(int minutos)
    {
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        string formatoTiempo = "";

        if (horas > 0)
        {
            formatoTiempo += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }
        if (minutosRestantes > 0)
        {
            if (horas > 0)
            {
                formatoTiempo += " ";
            }
            formatoTiempo += $"{minutosRestantes} min";
        }

        return string.IsNullOrEmpty(formatoTiempo) ? "0 min" : formatoTiempo;
    }
    public bool ValidarOperadores()
    {
        bool areValid = true;
        // Default message, replaced by the operator message when an entry lacks an operator.
        warning = "Revisar los siguientes valores : ";

        // An empty list counts as valid; the loop returns false at the first entry whose
        // IdOperador is null.
        if (operadoresActuales.Count > 0)
        {
            foreach (var os in operadoresActuales)
            {
                if (!os.IdOperador.HasValue)
                {
                    warning = "Debe asignar un operador por servicio : ";
                    areValid = false;
                    return areValid;
                }
            }
        }
        return areValid;
    }
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    public void SiguientePagina()
    {
        paginacion?.SiguientePagina();
        // Rows are cleared here because ActualizarPagina only adds rows and would otherwise stack
        // the new page under the old one.
        LimpiarListaOperadores();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion?.PaginaAnterior();
        LimpiarListaOperadores();
        ActualizarPagina();
    }
    public List<OperadorServicio> GetOperarios()
    {
        if (ValidarOperadores())
        {
            return operadoresActuales;
        }
        else
        {
            // For example, "Debe asignar un operador por servicio : " loses its trailing space,
            // colon and space and becomes "Debe asignar un operador por servicio."
            warning = warning.TrimEnd(',', ' ', ':') + "."; // Trim the last comma or colon and add a period
            Modal.Raise(warning);
            // Callers receive null when validation fails and must check for it.
            return null;
        }
    }
    public void FinalizarServicios()
    {
        foreach (var opServicio in operadoresActuales)
        {
            // State 4 appears as dropdown option 3 after the re-render.
            opServicio.IdEstadoServicio = 4;
        }
        ActualizarLista();
    }
    public void DeshabilitarEdicion()
    {
        // Only rows of the current page are disabled; rows drawn later are disabled only if
        // ActualizarPagina finds state 3 or 4 again.
        foreach (var fila in Filas)
        {
            fila.DesabilitarEdicion();
        }
        CambiarSupervisor.interactable = false;
    }
    public void HabilitarEdicion()
    {
        // Only the CambiarSupervisor button is re-enabled; rows are not touched here.
        CambiarSupervisor.interactable = true;
    }
}
