/*
 * Shows the branch's work orders as a paged, filterable table. Enabling the panel asks
 * ApiController for all orders of DataManager's current branch. ActualizarListaOrdenes then takes
 * DataManager.Instance.ordenesConsultadas as the full set, and ListarOrdenes rebuilds paging from
 * page 1 and draws the current page as instantiated rows. AplicarFiltros narrows the full set into
 * ordenesActuales, LimpiarFiltros restores it, and the page buttons move through ordenesActuales.
 * Each redraw removes every row under ColumnTransform except its first child, the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;
public class ListasOTHandler : MonoBehaviour
{
    /// <summary>
    /// Status line above the table: an empty-list message when there is nothing to show, or a
    /// single dot while rows are shown.
    /// </summary>
    [SerializeField] private TMP_Text OutText_OTs;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;  // Texto que muestra la página actual
    [SerializeField] private TMP_Text TotalPaginasText;  // Texto que muestra el total de páginas
    /// <summary>
    /// Written only when paging is rebuilt, so it shows the size of the current filtered list, not
    /// of the full set.
    /// </summary>
    [SerializeField] private TMP_Text totalElementosText;  // Texto que muestra el total de elementos

    [SerializeField] private Button botonPaginaSiguiente; // Botón para la página siguiente
    [SerializeField] private Button botonPaginaAnterior;

    /// <summary>
    /// Row backgrounds alternate between these two by the order's index in the whole list, not by
    /// the row's position on the page.
    /// </summary>
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Rows per page passed to each new Paginacion; a change takes effect at the next
    /// ListarOrdenes.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10; // Número de elementos por página



    
    /// <summary>
    /// Row prefab cloned once for each visible order, under ColumnTransform.
    /// </summary>
    public FilaOrdenTrabajo filaOrden;
    /// <summary>
    /// Parent of the rows; its child at index 0 is kept as the header by LimpiarLista.
    /// </summary>
    public Transform ColumnTransform;



    /// <summary>
    /// Null until the first ListarOrdenes call, and replaced on every listing, which puts the view
    /// back on page 1.
    /// </summary>
    private Paginacion paginacion; // Clase de paginación
    /// <summary>
    /// The list being paged and drawn: the full set, a filtered list, or a copy restored by
    /// LimpiarFiltros.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesActuales = new List<OrdenDeTrabajo>();
    /// <summary>
    /// Full set from the last API response; filters always start from here, so a new search does
    /// not narrow the previous result.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesRegistradas = new List<OrdenDeTrabajo>();

    public GameEventSO OnCargaScreen;

    [Header("Campos de Busqueda")]
    [Space]
    public TMP_InputField NumeroOT_Input;
    public TMP_InputField Rut_Input;
    public TMP_InputField Solicitante_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField CodigoInterno_Input;
    public TMP_InputField Patente_Input;
    public TMP_InputField Marca_Input;
    public TMP_InputField Year_Input;
    public TMP_InputField Version_Input;
    public TMP_InputField Modelo_Input;
    public TMP_InputField Motor_Input;
    public TMP_InputField FAire_Input;
    public TMP_InputField FAceite_Input;
    public TMP_InputField FCabina_Input;
    public TMP_InputField FComb_Input;

    /// <summary>
    /// Every text cell of a row takes the colour matching its status code in GetColorPorEstado;
    /// codes outside 1 to 4 use colorDefault.
    /// </summary>
    [Header("Colores por Estado")]

    [SerializeField] private Color colorSinIniciar = Color.yellow;
    [SerializeField] private Color colorEnProceso = Color.green;
    [SerializeField] private Color colorCerrado = Color.red;
    [SerializeField] private Color colorCancelado = Color.magenta;
    [SerializeField] private Color colorDefault = Color.white;


    // Suscribirse a eventos
    void OnEnable()
    {
        // SolicitarTodasOTs itself draws nothing; the table changes only when
        // ActualizarListaOrdenes runs.
        SolicitarTodasOTs();
        OnCargaScreen.Raise(); // Llama el para mostrar la pantalla de espera.
        // Listeners added here are removed in OnDisable; without that, each re-enable would add
        // another one and a single click would move several pages.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    // Desuscribirse de eventos al desactivar el objeto
    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    void Update()
    {
        // Buscar al presionar Enter
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
        // Limpiar filtros al presionar Delete
        if (Input.GetKeyDown(KeyCode.Delete) && !GetComponentsInChildren<TMP_InputField>().Any(f => f.isFocused))
        {
            LimpiarFiltros();
        }
    }

    public void SolicitarTodasOTs()
    {
        // All three requests use the branch DataManager holds as sucursalActual, so it must be set
        // before this panel is enabled.
        ApiController.Instance.ObtenerTodasLasOrdenes(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarOTsDia()
    {
        ApiController.Instance.ObtenerOrdenesDiaActual(DataManager.Instance.sucursalActual.id);
    }

    public void SolicitarOTsSemana()
    {
        ApiController.Instance.ObtenerOrdenesSemanaActual(DataManager.Instance.sucursalActual.id);
    }

    // Método que se ejecuta cuando la respuesta de la API se recibe
    public void ActualizarListaOrdenes()
    {
        // Both fields and DataManager.Instance.ordenesConsultadas now point to one list object;
        // AplicarFiltros and LimpiarFiltros later replace ordenesActuales with new lists rather
        // than changing this one.
        ordenesRegistradas = DataManager.Instance.ordenesConsultadas;
        ordenesActuales = ordenesRegistradas;
        ListarOrdenes();
    }
    public void ListarOrdenes()
    {
        LimpiarLista();
        // Paging is rebuilt for the current list size before anything is drawn, so
        // ActualizarPagina reads the new page count and starts at page 1.
        InicializarPaginacion(ordenesActuales.Count);

        if (ordenesActuales.Count == 0)
        {
            OutText_OTs.text = "No hay Ordenes registradas este dia.";
            // ActualizarPagina returns early on an empty list without touching the buttons or page
            // texts, so both are set here.
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            ActualizarTextoPaginacion();
            return;
        }

        ActualizarPagina();
    }
    public void ActualizarPagina()// iterador al presionar botones
    {
        LimpiarLista();

        // Also reached through the page buttons; with no orders there is no page to draw, so the
        // paging state is left as it is.
        if (ordenesActuales.Count == 0)
        {
            OutText_OTs.text = "0 Oodebes encontradas.";
            return; // No hay órdenes para mostrar
        }
        // Replaces any empty-list message left from an earlier listing.
        OutText_OTs.text = ".";


        // E.g. on the first of three pages, Anterior is disabled and Siguiente is enabled.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Rows drawn run from inicio up to but not including final, both positions in
        // ordenesActuales.
        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();

        for (int i = inicio; i < final; i++)
        {
            var orden = ordenesActuales[i];
            FilaOrdenTrabajo fila = Instantiate(filaOrden, ColumnTransform);

            // The number in the first column counts across pages: with i = 10 the row shows 11.
            int pos = i + 1;

            PopularDatosOrden(pos, fila, orden);

            // Uses the parity of the overall index, so when elementosPorPagina is even every page
            // starts with evenColor.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }

        }

        ActualizarTextoPaginacion();  // Actualiza el texto de paginación
    }

    private void PopularDatosOrden(int pos, FilaOrdenTrabajo f, OrdenDeTrabajo o)
    {
        // One colour per row, taken from the status code and applied to every text cell below.
        Color color = GetColorPorEstado(o.IdEstadoOT);
        f.Numero.text = pos.ToString();
        f.Numero.color = color;

        // Shows the order's last modification date as day-month-year.
        f.Fecha.text = o.FechaModificacion.ToString("dd-MM-yyyy");
        f.Fecha.color = color;

        f.NumeroOT.text = o.NumeroOrden.ToString();
        f.NumeroOT.color = color;

        f.Patente.text = o.Patente;
        f.Patente.color = color;

        f.Modelo.text = o.Modelo;
        f.Modelo.color = color;

        f.Cliente.text = o.RutCliente;
        f.Cliente.color = color;

        f.Solicitante.text = o.Solicitante;
        f.Solicitante.color = color;

        // The supervisor is stored as an id and resolved to a name through DataManager for each
        // row.
        f.Supervisor.text = DataManager.Instance.ObtenerNombreColaboradorPorId(o.IdSupervisor);
        f.Supervisor.color = color;

        f.Estado.text = ConvertirEstadoOT(o.IdEstadoOT);
        f.Estado.color = color;

        f.Aviso.text = ConvertirEstadoNotificacion(o.IdEstadoNotificacionOT);
        f.Aviso.color = color;

        // Stores the order's id on the row; the row's texts hold only display values.
        f.SetId(o.Id);
    }

    private void ActualizarTextoPaginacion()// Actualiza Los textos de la paginacion
    {
        // The total element count is written in InicializarPaginacion, not here.
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();

    }
    public void LimpiarLista()
    {
        // Asegurarse de no eliminar los hijos con índice 0 (encabezado)
        if (ColumnTransform.childCount > 1)
        {
            // Iterar sobre los hijos de ListContent y destruirlos, pero dejar el índice 0
            for (int i = 1; i < ColumnTransform.childCount; i++) // Empieza desde el índice 1
            {
                // Destroy takes effect at the end of the frame, so childCount does not shrink
                // during the loop and each index from 1 up still names an old row.
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }

    // Métodos para la paginación
    public void SiguientePagina()
    {
        // paginacion is null before the first listing; the ?. then skips the page change.
        paginacion?.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion?.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)//actualiza la cantidad
    {
        // Starts at page 1, so any new listing or filter returns the view to the first page.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public string ConvertirEstadoOT(int idEstado)
    {
        // Codes 1 to 4 match those in GetColorPorEstado; a new status needs a case in both.
        switch (idEstado)
        {
            case 1:
                return "Sin Iniciar";
            case 2:
                return "En Proceso";
            case 3:
                return "Cerrado";
            case 4:
                return "Cancelado";
            default:
                return "No Espesificado";
        }
    }

    public string ConvertirEstadoNotificacion(int? idEstadoNotificacion)
    {
        // A null notification state falls to the default text, as does any code outside 1 to 4.
        switch (idEstadoNotificacion)
        {
            case 1:
                return "Cliente no avisado";
            case 2:
                return "Cliente avisado vehículo listo";
            case 3:
                return "Cliente no responde";
            case 4:
                return "Cliente avisado y vehículo recibido";
            default:
                return "No especificado";
        }
    }

    private Color GetColorPorEstado(int idEstado)
    {
        switch (idEstado)
        {
            case 1:
                return colorSinIniciar;
            case 2:
                return colorEnProceso;
            case 3:
                return colorCerrado;
            case 4:
                return colorCancelado;
            default:
                return colorDefault;
        }
    }

    public void AplicarFiltros()
    {
        // Each field is trimmed, so input of only spaces counts as empty and adds no condition.
        string numFiltro = NumeroOT_Input.text.Trim();
        string rutFiltro = Rut_Input.text.Trim();
        string solicitanteFiltro = Solicitante_Input.text.Trim();
        string descripcionFiltro = Descripcion_Input.text.Trim();
        string codigoInternoFiltro = CodigoInterno_Input.text.Trim();
        string patenteFiltro = Patente_Input.text.Trim();
        string marcaFiltro = Marca_Input.text.Trim();
        string yearFiltro = Year_Input.text.Trim();
        string versionFiltro = Version_Input.text.Trim();
        string modeloFiltro = Modelo_Input.text.Trim();
        string motorFiltro = Motor_Input.text.Trim();
        string faireFiltro = FAire_Input.text.Trim();
        string faceiteFiltro = FAceite_Input.text.Trim();
        string fcabinaFiltro = FCabina_Input.text.Trim();
        string fcombFiltro = FComb_Input.text.Trim();

        // Inicializa la lista completa
        var ordenesFiltradas = ordenesRegistradas.AsEnumerable();

        // Filtrar por Número de Orden
        if (!string.IsNullOrEmpty(numFiltro))
        {
            // Non-numeric input such as 12a is ignored rather than matching nothing; a parsed
            // number must equal NumeroOrden exactly.
            if (int.TryParse(numFiltro, out int numOT))
            {
                // Where is deferred: conditions are only chained here, and all of them run
                // together in the single ToList at the end.
                ordenesFiltradas = ordenesFiltradas.Where(o => o.NumeroOrden == numOT );
            }
        }

        // Filtrar por RUT del Cliente
        if (!string.IsNullOrEmpty(rutFiltro))
        {
            // Text filters match case-insensitively as substrings; orders whose field is null or
            // empty are excluded while the filter is set.
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.RutCliente) && o.RutCliente.ToLower().Contains(rutFiltro.ToLower()));
        }

        // Filtrar por Solicitante
        if (!string.IsNullOrEmpty(solicitanteFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Solicitante) && o.Solicitante.ToLower().Contains(solicitanteFiltro.ToLower()));
        }

        // Filtrar por Descripción de Ítem
        if (!string.IsNullOrEmpty(descripcionFiltro))
        {
            // An order passes if any item in its Carro has a matching description; orders without
            // a Carro are excluded.
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                o.Carro != null && o.Carro.Items.Any(i =>
                    i.Descripcion.ToLower().Contains(descripcionFiltro.ToLower())));
        }

        // Filtrar por Código Interno de Ítem
        if (!string.IsNullOrEmpty(codigoInternoFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                o.Carro != null && o.Carro.Items.Any(i =>
                    i.CodigoInterno.ToLower().Contains(codigoInternoFiltro.ToLower())));
        }

        // Filtrar por Patente
        if (!string.IsNullOrEmpty(patenteFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Patente) && o.Patente.ToLower().Contains(patenteFiltro.ToLower()));
        }

        // Filtrar por Marca
        if (!string.IsNullOrEmpty(marcaFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Marca) && o.Marca.ToLower().Contains(marcaFiltro.ToLower()));
        }

        // Filtrar por Año
        if (!string.IsNullOrEmpty(yearFiltro))
        {
            // The year is matched as text, so 20 matches both 2015 and 1920; orders with no year
            // are excluded.
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                o.Year.HasValue && o.Year.Value.ToString().Contains(yearFiltro));
        }

        // Filtrar por Versión
        if (!string.IsNullOrEmpty(versionFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Version) && o.Version.ToLower().Contains(versionFiltro.ToLower()));
        }

        // Filtrar por Modelo
        if (!string.IsNullOrEmpty(modeloFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Modelo) && o.Modelo.ToLower().Contains(modeloFiltro.ToLower()));
        }

        // Filtrar por Motor
        if (!string.IsNullOrEmpty(motorFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Motor) && o.Motor.ToLower().Contains(motorFiltro.ToLower()));
        }

        // Filtrar por FiltroAire
        if (!string.IsNullOrEmpty(faireFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Faire) && o.Faire.ToLower().Contains(faireFiltro.ToLower()));
        }

        // Filtrar por FiltroAceite
        if (!string.IsNullOrEmpty(faceiteFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.Faceite) && o.Faceite.ToLower().Contains(faceiteFiltro.ToLower()));
        }

        // Filtrar por FiltroCabina
        if (!string.IsNullOrEmpty(fcabinaFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.FCabina) && o.FCabina.ToLower().Contains(fcabinaFiltro.ToLower()));
        }

        // Filtrar por FiltroCombustible
        if (!string.IsNullOrEmpty(fcombFiltro))
        {
            ordenesFiltradas = ordenesFiltradas.Where(o =>
                !string.IsNullOrEmpty(o.FComb) && o.FComb.ToLower().Contains(fcombFiltro.ToLower()));
        }

        // Actualiza la lista actual y refresca la paginación
        ordenesActuales = ordenesFiltradas.ToList();
        // ListarOrdenes resets to page 1 and shows the empty-list message when nothing matches.
        ListarOrdenes();
    }

    public void LimpiarFiltros()
    {
        // Clearing the fields alone does not restore the table; ordenesActuales is rebuilt below.
        NumeroOT_Input.text = "";
        Rut_Input.text = "";
        Solicitante_Input.text = "";
        Descripcion_Input.text = "";
        CodigoInterno_Input.text = "";
        Patente_Input.text = "";
        Marca_Input.text = "";
        Year_Input.text = "";
        Version_Input.text = "";
        Modelo_Input.text = "";
        Motor_Input.text = "";
        FAire_Input.text = "";
        FAceite_Input.text = "";
        FCabina_Input.text = "";
        FComb_Input.text = "";

        // A copy of the full set, so ordenesActuales no longer shares its list object with
        // ordenesRegistradas.
        ordenesActuales = new List<OrdenDeTrabajo>(ordenesRegistradas);
        ListarOrdenes();
    }
}
