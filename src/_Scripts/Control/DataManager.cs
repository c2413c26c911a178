/*
 * Holds session state behind the static Instance, which Awake sets, so any component can read the
 * current branch, cash register, selected order and the lists the screens query. It also offers
 * lookups by id over those lists, each returning the first match or null. A countdown of initial
 * loads raises CargaInicialCompleta when it reaches zero. The lists start empty, so lookups and
 * sums work before any data is stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Datos de la sesión: lo que trae ApiController y lo que consultan las pantallas.
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null before this component wakes.
    /// </summary>
    public static DataManager Instance;

    // Dirección del back end; por defecto, esta máquina.
    public static string DEFAULT_API = "http://localhost:5080";

    [Header("Eventos")]
    [Space]
    public GameEventSO CargaInicialCompleta;
    /// <summary>
    /// Must be set to the number of pending loads before they start, because each CompletarTarea
    /// subtracts one.
    /// </summary>
    public int tareasPendientes;

    [Header("Sesión")]
    [Space]
    public CredencialesColaborador Credenciales;
    /// <summary>
    /// Set by AsignarSucursal. StockNegocioHandler reads its id for stock requests.
    /// </summary>
    public Sucursal sucursalActual;
    public Caja CajaActual;
    public Empresa CasaMatriz;
    /// <summary>
    /// Summary of the selected order. OTHandler takes it from ordenesConsultadas by id.
    /// </summary>
    public OrdenDeTrabajo ordenConsultada;
    /// <summary>
    /// Full data of the selected order. OTHandler clears it while the order is fetched, and
    /// IdEstadoOT then returns -1.
    /// </summary>
    public AltaOrdenDeTrabajoViewModel OTActual;
    public Documento documentoConsultado;
    public Documento documentoParaImpresion;
    public RetiroResultViewModel retiroIngresado;
    public ReporteMensualImpresion reporteMensualImpresion = new ReporteMensualImpresion();
    public int InstanciaOperador;

    [Header("Listas maestras")]
    [Space]
    public List<Plaza> Plazas = new List<Plaza>();
    public List<Sucursal> sucursales = new List<Sucursal>();
    public List<Caja> cajas = new List<Caja>();
    public List<Colaborador> colaboradores = new List<Colaborador>();
    public List<Producto> productos = new List<Producto>();
    public List<Categoria> categorias = new List<Categoria>();
    public List<UbicacionStock> ubicacionesStock = new List<UbicacionStock>();
    public List<TipoServicio> tiposServicios = new List<TipoServicio>();
    public List<Servicio> servicios = new List<Servicio>();
    /// <summary>
    /// ObtenerServicioPorId searches this list before servicios, so this entry wins when both lists
    /// hold the same id.
    /// </summary>
    public List<Servicio> serviciosSucursalActual = new List<Servicio>();
    public List<Proveedor> proveedores = new List<Proveedor>();

    [Header("Consultas")]
    [Space]
    public List<Documento> documentos = new List<Documento>();
    public List<Documento> factrurasIngresadas = new List<Documento>();
    public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public List<OperadorServicio> operadoresConsultados = new List<OperadorServicio>();
    public List<int> proveedoresProductoConsultados = new List<int>();
    /// <summary>
    /// StockNegocioHandler lists these entries and sums their quantities.
    /// </summary>
    public List<StockResultado> stockProductoConsultado = new List<StockResultado>();
    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<RetiroResultViewModel> retirosDelDia = new List<RetiroResultViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();
    public List<Descuento> descuentosSucursal = new List<Descuento>();
    public List<DescuentoProductoViewModel> descuentosProductos = new List<DescuentoProductoViewModel>();
    public List<DescuentoServicioViewModel> descuentosServicios = new List<DescuentoServicioViewModel>();
    public List<DescuentoActivoProductoViewModel> descuentosProductosParticular = new List<DescuentoActivoProductoViewModel>();
    public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();

    void Awake()
    {
        Instance = this;
    }

    // Cuenta las cargas iniciales pendientes; al llegar a cero avisa que terminó la carga.
    public void CompletarTarea()
    {
        // Calls made once the count is zero are ignored, so the event is raised only once.
        if (tareasPendientes <= 0) return;
        tareasPendientes--;
        if (tareasPendientes == 0) CargaInicialCompleta.Raise();
    }

    public void AsignarSucursal(int idSucursal)
    {
        sucursalActual = sucursales.FirstOrDefault(s => s.id == idSucursal);
        // The cash register is the first one belonging to that branch. With no match, the field
        // becomes null, and so does sucursalActual.
        CajaActual = cajas.FirstOrDefault(c => c.IdSucursal == idSucursal);
    }

    public Documento ObtenerDocumentoPorId(int id) => documentos.FirstOrDefault(d => d.Id == id);

    /// <summary>
    /// Returns null when the branch or its Plaza is missing.
    /// </summary>
    public string ObtenerNombrePlazaPorIdSucursal(int idSucursal) => sucursales.FirstOrDefault(s => s.id == idSucursal)?.Plaza?.NombrePlaza;

    /// <summary>
    /// Branches without a Plaza never match.
    /// </summary>
    public List<Sucursal> ObtenerSucursalesPorPlaza(int idPlaza) => sucursales.Where(s => s.Plaza?.Id == idPlaza).ToList();

    /// <summary>
    /// The filter runs again each time the result is enumerated, so later changes to
    /// ubicacionesStock show up.
    /// </summary>
    public IEnumerable<UbicacionStock> ObtenerUbicacionesPorSucursal(int idSucursal) => ubicacionesStock.Where(u => u.IdSucursal == idSucursal);

    public string ObtenerNombreUbicacionPorId(int id) => ubicacionesStock.FirstOrDefault(u => u.Id == id)?.NombreUbicacion;

    public string ObtenerNombreColaboradorPorId(int id) => colaboradores.FirstOrDefault(c => c.Id == id)?.Nombre;

    public string ObtenerNombreTipoServicioPorId(int id) => tiposServicios.FirstOrDefault(t => t.Id == id)?.TipoServicioNombre;

    public string ObtenerNombreCategoriaPorId(int id) => categorias.FirstOrDefault(c => c.Id == id)?.NombreCategoria;

    /// <summary>
    /// Branch services take precedence over the general list when they share an id.
    /// </summary>
    public Servicio ObtenerServicioPorId(int id) => serviciosSucursalActual.Concat(servicios).FirstOrDefault(s => s.Id == id);

    public Producto ObtenerProductoPorId(int id) => productos.FirstOrDefault(p => p.Id == id);
}
