/*
 * Shows the services catalogue as a paged, filterable table, and lets the user pick a plaza and
 * branch to reload it. OnEnable requests the current branch's services, fills the plaza dropdown,
 * selects the current plaza and branch, and hooks up the buttons and search fields.
 * ListarServicios takes DataManager.Instance.servicios as ServiciosRegistrados and makes a working
 * copy in ServiciosActuales; AplicarFiltros and LimpiarFiltros replace only the working copy.
 * Every list change rebuilds the Paginacion, and ActualizarPagina then destroys the old rows and
 * instantiates one FilaServicio per item on the current page.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ServiciosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Source list for filtering; after ListarServicios it is the same list object as
    /// DataManager.Instance.servicios, not a copy.
    /// </summary>
    private List<Servicio> ServiciosRegistrados = new List<Servicio>();
    /// <summary>
    /// Filtered subset that paging and row rendering read; it is always assigned a new list, so
    /// filtering never changes ServiciosRegistrados.
    /// </summary>
    private List<Servicio> ServiciosActuales = new List<Servicio>();
    [SerializeField] private int elementosPorPagina = 10;

    /// <summary>
    /// Maps a type id to its type name and is rebuilt in OnEnable from
    /// DataManager.Instance.tiposServicios; only MatchesTipoServicio reads it, and a repeated id
    /// overwrites the earlier name instead of throwing.
    /// </summary>
    private Dictionary<int, string> tipoServicioNombres = new Dictionary<int, string>();
    public Color oddColor;
    public Color evenColor;
    public FilaServicio filaServicio;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;
    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    [Header("Inputs Busqueda")]
    [Space]

    public TMP_InputField searchDescripcion;
    public TMP_InputField searchCodigo;
    public TMP_InputField searchCategoria;
    [SerializeField] private Button botonLimpiarFiltros;

    private void Update()
    {
        // Enter re-applies the filters, which the onValueChanged listeners also do on every edit.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
        // Delete clears the filters only when no child input field has focus, so deleting
        // characters while typing does not wipe every search box.
        if (Input.GetKeyDown(KeyCode.Delete) && !GetComponentsInChildren<TMP_InputField>().Any(f => f.isFocused))
        {
            LimpiarFiltros();
        }

    }
    private void OnEnable()
    {
        SolicitarListaDeServicios();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        // Later plaza changes rebuild the branch options through OnPlazaDropdownValueChanged.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // Order matters: the plaza options must exist and a plaza must be selected before
        // PopulateDropdownSucursales, because that method reads PlazasDropdown.SelectedId.Value.
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
        botonLimpiarFiltros.onClick.AddListener(LimpiarFiltros);
        PopularDiccionarioTiposServicio();

        // Each field change re-runs the whole filter and redraws from the rebuilt pager.
        searchCodigo.onValueChanged.AddListener(delegate { AplicarFiltros(); });
        searchDescripcion.onValueChanged.AddListener(delegate { AplicarFiltros(); });
        searchCategoria.onValueChanged.AddListener(delegate { AplicarFiltros(); });

    }

    private void OnDisable()
    {
        botonLimpiarFiltros.onClick.RemoveListener(LimpiarFiltros);
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        // RemoveAllListeners is used because the anonymous delegates added in OnEnable cannot be
        // removed by reference; otherwise each re-enable would add one more AplicarFiltros call
        // per edit.
        searchCodigo.onValueChanged.RemoveAllListeners();
        searchDescripcion.onValueChanged.RemoveAllListeners();
        searchCategoria.onValueChanged.RemoveAllListeners();
    }

    private void PopularDiccionarioTiposServicio()
    {
        tipoServicioNombres.Clear();

        foreach (var tipo in DataManager.Instance.tiposServicios)
        {
            tipoServicioNombres[tipo.Id] = tipo.TipoServicioNombre;
        }
    }


    public void CerrarDropdowns()
    {
        PlazasDropdown.CerrarDropdown();
        SucursalDropdown.CerrarDropdown();
    }
    /// <summary>
    /// Creates a fresh Paginacion for the given count, so a new list or filter discards the
    /// previous page state.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void RecargarSucursales()
    {
        // Both a null id and -1 mean no branch is chosen; the request is skipped and the message
        // is shown instead.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            RespuestaConsulta("Debe seleccionar una sucursal.");
            return;
        }

        // Shows the loading screen before requesting the selected branch's services.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios((int)SucursalDropdown.SelectedId);
    }

    public void SolicitarListaDeServicios()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }

    public void SolicitarTipoDeServicios()
    {
        ApiController.Instance.ObtenerTiposServicio();
    }

    public void ListarServicios()
    {
        LimpiarLista();
        // Reference assignment: ServiciosRegistrados shares the DataManager list, while
        // ServiciosActuales gets its own copy for filtering.
        ServiciosRegistrados = DataManager.Instance.servicios;
        ServiciosActuales = new List<Servicio>(ServiciosRegistrados);
        InicializarPaginacion(ServiciosActuales.Count);
        // With no services, both page buttons are disabled and the page labels are updated without
        // building any rows.
        if (DataManager.Instance.servicios.Count == 0)
        {
            RespuestaConsulta("0 Servicios encontrados.");
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            ActualizarTextoPaginacion();
            return;
        }
        OutConsultaText.text = "";
        ActualizarPagina();
    }
    public void ActualizarPagina()
    {
        LimpiarLista();
        if (DataManager.Instance.servicios.Count == 0)
        {
            RespuestaConsulta("0 Servicios encontrados.");
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        int indiceInicial = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        // Renders items from the start index up to, but not including, the end index; pos is the
        // 1-based position in the filtered list, so i = 0 shows as 1.
        for (int i = indiceInicial; i < indiceFinal; i++)
        {
            var servicio = ServiciosActuales[i];
            var fila = Instantiate(filaServicio, ColumnTransform);
            int pos = i + 1;
            PopularDatosServicio(pos, fila, servicio);

            // Striping uses the absolute index i, so with an even page size such as 10, every page
            // starts with evenColor.
            if (i % 2 == 0)
                fila.Background.color = evenColor;
            else
                fila.Background.color = oddColor;
        }
        ActualizarTextoPaginacion();
    }
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    private void PopularDatosServicio(int pos, FilaServicio f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString();
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio);
        f.Nombre.text = s.Nombre.ToString();
        f.Descripcion.text = s.Descripcion.ToString();
        // N0 with es-ES rounds to whole units and groups thousands with dots, so 15000 shows as
        // 15.000.
        f.Precio.text = s.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        if (s.BonificacionTotal.HasValue)
        {
            decimal bonificacion = s.BonificacionTotal.Value;
            f.Bonificacion.text = bonificacion.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        }
        else
        {
            // A null BonificacionTotal is shown as text rather than as 0.
            f.Bonificacion.text = "No ingresada";
        }

        f.HH.text = ConvertirMinutosAHoras(s.Minutos);
        f.SetId(s.Id);
    }
    public void AplicarFiltros()
    {
        string filtroCodigo = searchCodigo.text.Trim();
        string filtroDescripcion = searchDescripcion.text.Trim().ToLower();
        string filtroCategoria = searchCategoria.text.Trim().ToLower();

        // All three filters must pass, and an empty filter passes every item. The code filter is a
        // substring match on the id, so 12 matches ids 12, 112 and 120; description and category
        // are compared in lower case.
        ServiciosActuales = ServiciosRegistrados.Where(s =>
            (string.IsNullOrEmpty(filtroCodigo) || s.Id.ToString().Contains(filtroCodigo)) &&
            (string.IsNullOrEmpty(filtroDescripcion) || s.Descripcion.ToLower().Contains(filtroDescripcion)) &&
            (string.IsNullOrEmpty(filtroCategoria) || MatchesTipoServicio(s.IdTipoServicio, filtroCategoria))
        ).ToList();

        InicializarPaginacion(ServiciosActuales.Count);
        ActualizarPagina();
    }
    private bool MatchesTipoServicio(int idTipo, string filtro)
    {
        // Ids missing from tipoServicioNombres never match, so they are hidden whenever a category
        // filter is set.
        if (tipoServicioNombres.TryGetValue(idTipo, out string tipoServicio))
        {
            return tipoServicio.ToLower().Contains(filtro);
        }
        return false;
    }

    public void LimpiarLista()
    {
        // Child 0 is always kept. Destroy takes effect at the end of the frame, so childCount does
        // not shrink during the loop and every later child is removed.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
        OutConsultaText.text = mensaje;
    }

    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            options.Add(option);
        }

        PlazasDropdown.SetOptions(options);
    }

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        // Precondition: a plaza must be selected, because .Value throws InvalidOperationException
        // when SelectedId is null.
        int plazaSeleccionada = PlazasDropdown.SelectedId.Value;

        List<Sucursal> sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(plazaSeleccionada);
        if (sucursales == null || sucursales.Count <= 0)
        {
            OutConsultaText.text = "No hay sucursales disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }
        foreach (var sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }

        SucursalDropdown.SetOptions(options);
    }
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // A cleared selection (null) leaves the branch options as they are.
        if (selectedId.HasValue)
        {
            PopulateDropdownSucursales();
        }
    }

    public string ConvertirMinutosAHoras(int minutos)
    {
        // Integer division splits the minutes. 125 gives 2 and 5, shown as 2 Horas 5 min; 60 gives
        // 1 Hora; 0 or any negative value gives 0 min, because neither part is above zero.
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

    public void LimpiarFiltros()
    {
        // Setting a non-empty field to empty fires its onValueChanged listener, so AplicarFiltros
        // runs as each field clears; the full copy below then restores the unfiltered list.
        searchCodigo.text = string.Empty;
        searchDescripcion.text = string.Empty;
        searchCategoria.text = string.Empty;

        ServiciosActuales = new List<Servicio>(ServiciosRegistrados);

        InicializarPaginacion(ServiciosActuales.Count);
        ActualizarPagina();
    }
}
