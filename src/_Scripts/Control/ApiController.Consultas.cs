/*
 * Sends requests to the backend and stores the answers in DataManager. Each public method builds a
 * payload and starts ConsultarAPI as a coroutine. It passes a reader, usually from Llenar, that
 * replaces a DataManager list, plus an event raised once the data is stored, so screens redraw
 * from lists that already hold the new items. Logging in stores the credentials and then starts
 * the initial load, which runs ten list requests in parallel and reports each one finished to
 * DataManager. Server errors and exceptions end as a Modal message, and every request hides the
 * loading screen when it ends.
 */
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static DataManager;
using static SerializerHelper;

// ApiController: rutas, eventos, inicio de sesión, carga inicial y consultas de listas.
public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null before this component has woken.
    /// </summary>
    public static ApiController Instance;

    /// <summary>
    /// Paths relative to DEFAULT_API. ConsultarAPI sends them by GET when no payload is given and
    /// by POST otherwise.
    /// </summary>
    private const string LOGIN = "/api/Colaborador/Login";
    private const string VALIDAR_ADMINISTRADOR = "/api/Colaborador/ValidarAdministrador";
    private const string OBTENER_COLABORADORES = "/api/Colaborador/ObtenerColaboradores";
    private const string OBTENER_PLAZAS = "/api/Sucursal/ObtenerPlazas";
    private const string OBTENER_SUCURSALES = "/api/Sucursal/ObtenerSucursales";
    private const string OBTENER_CASA_MATRIZ = "/api/Sucursal/ObtenerCasaMatriz";
    private const string OBTENER_CAJAS = "/api/Caja/ObtenerCajas";
    private const string OBTENER_PRODUCTOS = "/api/Producto/ObtenerProductos";
    private const string OBTENER_CATEGORIAS = "/api/Producto/ObtenerCategorias";
    private const string OBTENER_UBICACIONES_STOCK = "/api/Stock/ObtenerUbicacionesStock";
    private const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL = "/api/Stock/ObtenerStockPorProductoYSucursal";
    private const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION = "/api/Stock/ObtenerStockPorProductoYSucursalYUbicacion";
    private const string ACTUALIZAR_STOCK_MULTIPLE = "/api/Stock/ActualizarStockMultiple";
    private const string GET_PROVEEDORES = "/api/Proveedor/ObtenerProveedores";
    private const string GET_PROVEEDORES_POR_PRODUCTO = "/api/Proveedor/ObtenerProveedoresPorProducto";
    private const string POST_AGREGAR_O_MODIFICAR_PROVEEDOR = "/api/Proveedor/AgregarOModificarProveedor";
    private const string ALTA_DESCUENTO = "/api/Descuento/CrearOModificarDescuento";
    private const string ALTA_DESCUENTO_SUCURSAL = "/api/Descuento/CrearDescuentoSucursal";
    private const string ALTA_DESCUENTO_PRODUCTO = "/api/Descuento/CrearDescuentoYRelacionarProducto";
    private const string ALTA_DESCUENTO_SERVICIO = "/api/Descuento/CrearDescuentoYRelacionarServicio";
    private const string BAJA_DESCUENTO = "/api/Descuento/DarBajaDescuento";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosProductosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosServiciosPorSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal";
    private const string OBTENER_DOCUMENTOS_POR_TIPO_Y_SUCURSAL = "/api/Documento/ObtenerDocumentosPorTipoYSucursal";
    private const string OBTENER_DOCUMENTOS_POR_TIPOS = "/api/Documento/ObtenerDocumentosPorTipos";
    private const string OBTENER_FACTURAS_POR_PRODUCTO_Y_SUCURSAL = "/api/Documento/ObtenerFacturasPorProductoYSucursal";
    private const string OBTENER_TODAS_LAS_ORDENES = "/api/OrdenDeTrabajo/ObtenerTodasLasOrdenes";
    private const string OBTENER_ORDENES_DIA_ACTUAL = "/api/OrdenDeTrabajo/ObtenerOrdenesDiaActual";
    private const string OBTENER_ORDENES_SEMANA_ACTUAL = "/api/OrdenDeTrabajo/ObtenerOrdenesSemanaActual";
    private const string OBTENER_ORDEN_DE_TRABAJO = "/api/OrdenDeTrabajo/ObtenerOrdenDeTrabajoPorId";
    private const string OBTENER_OPERADORES_POR_OT = "/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo";
    private const string OBTENER_SERVICIOS = "/api/Servicio/ObtenerServicios";
    private const string OBTENER_TIPOS_SERVICIO = "/api/Servicio/ObtenerTiposServicio";
    private const string OBTENER_PAGOS_POR_CAJA_Y_DIA = "/api/Caja/ObtenerPagosPorCajaYDia";
    private const string TRAER_RETIROS_POR_CAJA_Y_DIA = "/api/Caja/TraerRetirosPorCajaYDia";
    private const string OBTENER_TOTALES_RECAUDADOS_POR_DIA = "/api/Caja/ObtenerTotalesRecaudadosPorDia";
    private const string TRAER_RETIROS_POR_MES = "/api/Caja/TraerRetirosPorMes";

    /// <summary>
    /// Each event is raised after its data is stored. A failed request raises none of them, but it
    /// always raises OffCargaScreen.
    /// </summary>
    [Header("Eventos")]
    [Space]
    public GameEventSO OffCargaScreen;
    /// <summary>
    /// Receives the server's error text, or the exception message when a request fails.
    /// </summary>
    public GameEventStringSO Modal;
    public GameEventSO StockRotacionRecibido;
    public GameEventSO StockModificacionOAltaExitoso;
    public GameEventSO ListaProveedoresRecibida;
    public GameEventSO ListaProveedoresProductoRecibida;
    public GameEventSO ProveedorModificacionOAltaExitoso;
    public GameEventSO DescuentosSucursalRecibidos;
    public GameEventSO DescuentoSucursalCreacionExitosa;
    public GameEventSO DescuentoProductoCreacionOModificacionExitoso;
    public GameEventSO DescuentoServicioCreacionOModificacionExitoso;
    public GameEventSO DescuentoCreacionOModificacionExitoso;
    public GameEventSO DescuentoBajaExitosa;
    public GameEventSO DescuentosProductosRecibidos;
    public GameEventSO DescuentosServiciosRecibidos;
    public GameEventSO DescuentosProductosParticularRecibidos;
    public GameEventSO DescuentosServiciosParticularRecibidos;
    public GameEventSO RetiroAutorizado;
    public GameEventSO DescuentoEnValorAutorizado;
    public GameEventSO AdministradorValidado;
    public GameEventSO CotizacionesRecibidas;
    public GameEventSO DocumentosRecibidos;
    public GameEventSO FacturasRecibidas;
    public GameEventSO OrdenesRecibidas;
    public GameEventSO OrdenDeTrabajoRecibida;
    public GameEventSO OperadoresRecibidos;
    public GameEventSO ServiciosRecibidos;
    public GameEventSO TiposServicioRecibidos;
    public GameEventSO PagosDelDiaRecibidos;
    public GameEventSO RetirosDelDiaRecibidos;
    public GameEventSO TotalesDelMesRecibidos;
    public GameEventSO RetirosDelMesRecibidos;

    void Awake()
    {
        Instance = this;
    }

    public void LoginColaborador(LoginClientViewModel login)
    {
        // Credentials must be stored before CargaInicial, which reads the branch id from them. A
        // refused login only shows the Modal.
        StartCoroutine(ConsultarAPI(LOGIN, login, json =>
        {
            DataManager.Instance.Credenciales = JsonConvert.DeserializeObject<CredencialesColaborador>(json);
            CargaInicial();
        }, null));
    }

    // Tipo 1 retiro, tipo 2 descuento en valor, otro (10) genérico.
    public void ValidarAdministrador(LoginClientViewModel login, int tipo)
    {
        // No reader is given, so nothing from the answer is kept. A success only raises the chosen
        // event, and a refusal only shows the Modal.
        GameEventSO validado = tipo == 1 ? RetiroAutorizado : tipo == 2 ? DescuentoEnValorAutorizado : AdministradorValidado;
        StartCoroutine(ConsultarAPI(VALIDAR_ADMINISTRADOR, login, null, validado));
    }

    // Listas maestras que se cargan al iniciar sesión; cada una completa una tarea en DataManager.
    private void CargaInicial()
    {
        DataManager datos = DataManager.Instance;
        // The enumerators are only created here; nothing is sent until the loop below starts each
        // one. The services request fills both servicios and serviciosSucursalActual with the same
        // items, for the branch in the credentials.
        IEnumerator[] cargas =
        {
            ConsultarAPI(OBTENER_PLAZAS, null, Llenar(datos.Plazas), null),
            ConsultarAPI(OBTENER_SUCURSALES, null, Llenar(datos.sucursales), null),
            ConsultarAPI(OBTENER_CASA_MATRIZ, null, json => datos.CasaMatriz = JsonConvert.DeserializeObject<Empresa>(json), null),
            ConsultarAPI(OBTENER_CAJAS, null, Llenar(datos.cajas), null),
            ConsultarAPI(OBTENER_COLABORADORES, null, Llenar(datos.colaboradores), null),
            ConsultarAPI(OBTENER_PRODUCTOS, null, Llenar(datos.productos), null),
            ConsultarAPI(OBTENER_CATEGORIAS, null, Llenar(datos.categorias), null),
            ConsultarAPI(OBTENER_UBICACIONES_STOCK, null, Llenar(datos.ubicacionesStock), null),
            ConsultarAPI(OBTENER_TIPOS_SERVICIO, null, Llenar(datos.tiposServicios), TiposServicioRecibidos),
            ConsultarAPI(OBTENER_SERVICIOS, new IdSucursalViewModel { IdSucursal = datos.Credenciales.id_sucursal }, Llenar(datos.servicios, datos.serviciosSucursalActual), ServiciosRecibidos)
        };

        // Ten loads plus one; besides the loads, the only request started here is
        // ListarProveedores.
        datos.tareasPendientes = cargas.Length + 1;
        foreach (IEnumerator carga in cargas)
        {
            StartCoroutine(Tarea(carga));
        }
        ListarProveedores();
    }

    private IEnumerator Tarea(IEnumerator carga)
    {
        // Waits for the load to end, then completes one task. This happens whether the load stored
        // data or ended in a Modal, because ConsultarAPI catches its own errors.
        yield return StartCoroutine(carga);
        DataManager.Instance.CompletarTarea();
    }

    public void ObtenerStockPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerStockPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Only builds the request. The caller must start or yield the returned enumerator, or nothing
    /// is sent.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorServicioYSucursalAPI(int idServicio, int idSucursal)
    {
        var viewModel = new { IdServicio = idServicio, IdSucursal = idSucursal };
        return ConsultarAPI(LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR, viewModel, Llenar(DataManager.Instance.descuentosServiciosParticular), DescuentosServiciosParticularRecibidos);
    }

    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int idTipoDocumento)
    {
        var viewModel = new { IdSucursal = idSucursal, IdTipoDocumento = idTipoDocumento };
        // Uses the same documentos list as ObtenerDocumentosPorTipos but raises
        // CotizacionesRecibidas, so both screens read whichever answer arrived last.
        StartCoroutine(ConsultarAPI(OBTENER_DOCUMENTOS_POR_TIPO_Y_SUCURSAL, viewModel, Llenar(DataManager.Instance.documentos), CotizacionesRecibidas));
    }

    public void ObtenerDocumentosPorTipos(int idSucursal, List<int> idTiposDocumento)
    {
        var viewModel = new { IdSucursal = idSucursal, IdTiposDocumento = idTiposDocumento };
        StartCoroutine(ConsultarAPI(OBTENER_DOCUMENTOS_POR_TIPOS, viewModel, Llenar(DataManager.Instance.documentos), DocumentosRecibidos));
    }

    public void ObtenerFacturasPorProductoYSucursal(int idSucursal, int idProducto)
    {
        var viewModel = new IdProductoSucursalViewModel { IdProducto = idProducto, IdSucursal = idSucursal };
        // Replaces factrurasIngresadas and raises FacturasRecibidas, which in Escena lists the
        // invoices and closes the invoice loading panel.
        StartCoroutine(ConsultarAPI(OBTENER_FACTURAS_POR_PRODUCTO_Y_SUCURSAL, viewModel, Llenar(DataManager.Instance.factrurasIngresadas), FacturasRecibidas));
    }

    public void ObtenerTodasLasOrdenes(int idSucursal) => ObtenerOrdenes(OBTENER_TODAS_LAS_ORDENES, idSucursal);

    public void ObtenerOrdenesDiaActual(int idSucursal) => ObtenerOrdenes(OBTENER_ORDENES_DIA_ACTUAL, idSucursal);

    public void ObtenerOrdenesSemanaActual(int idSucursal) => ObtenerOrdenes(OBTENER_ORDENES_SEMANA_ACTUAL, idSucursal);

    /// <summary>
    /// The three order queries differ only in the path. Each replaces ordenesConsultadas and raises
    /// OrdenesRecibidas.
    /// </summary>
    private void ObtenerOrdenes(string ruta, int idSucursal)
    {
        var viewModel = new IdSucursalViewModel { IdSucursal = idSucursal };
        StartCoroutine(ConsultarAPI(ruta, viewModel, Llenar(DataManager.Instance.ordenesConsultadas), OrdenesRecibidas));
    }

    public void ObtenerOrdenDeTrabajoPorId(int idOrdenDeTrabajo)
    {
        // Replaces OTActual with the received order, then raises OrdenDeTrabajoRecibida.
        StartCoroutine(ConsultarAPI(OBTENER_ORDEN_DE_TRABAJO, new { IdOrdenDeTrabajo = idOrdenDeTrabajo },
            json => DataManager.Instance.OTActual = JsonConvert.DeserializeObject<AltaOrdenDeTrabajoViewModel>(json), OrdenDeTrabajoRecibida));
    }

    public void ObtenerOperadoresPorOrdenDeTrabajo(int idOrdenDeTrabajo)
    {
        StartCoroutine(ConsultarAPI(OBTENER_OPERADORES_POR_OT, new { IdOrdenDeTrabajo = idOrdenDeTrabajo },
            Llenar(DataManager.Instance.operadoresConsultados), OperadoresRecibidos));
    }

    public void ObtenerServicios(int idSucursal)
    {
        var viewModel = new IdSucursalViewModel { IdSucursal = idSucursal };
        StartCoroutine(ConsultarAPI(OBTENER_SERVICIOS, viewModel, Llenar(DataManager.Instance.servicios), ServiciosRecibidos));
    }

    public void ObtenerTiposServicio()
    {
        StartCoroutine(ConsultarAPI(OBTENER_TIPOS_SERVICIO, null, Llenar(DataManager.Instance.tiposServicios), TiposServicioRecibidos));
    }

    public void ObtenerPagosPorCajaYDia(int idCaja, DateTime fecha)
    {
        // Only the date part is sent: a time of 14:30 becomes midnight of the same day.
        StartCoroutine(ConsultarAPI(OBTENER_PAGOS_POR_CAJA_Y_DIA, new { IdCaja = idCaja, Fecha = fecha.Date },
            Llenar(DataManager.Instance.importesDelDia), PagosDelDiaRecibidos));
    }

    public void TraerRetirosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(ConsultarAPI(TRAER_RETIROS_POR_CAJA_Y_DIA, new { IdCaja = idCaja, Fecha = fecha.Date },
            Llenar(DataManager.Instance.retirosDelDia), RetirosDelDiaRecibidos));
    }

    public void ObtenerTotalesRecaudadosPorDia(int idSucursal, int mes, int año)
    {
        StartCoroutine(ConsultarAPI(OBTENER_TOTALES_RECAUDADOS_POR_DIA, new { IdSucursal = idSucursal, Mes = mes, Año = año },
            Llenar(DataManager.Instance.importesDelMesPorDia), TotalesDelMesRecibidos));
    }

    public void TraerRetirosPorMes(int idSucursal, int mes, int año)
    {
        StartCoroutine(ConsultarAPI(TRAER_RETIROS_POR_MES, new { IdSucursal = idSucursal, Mes = mes, Año = año },
            Llenar(DataManager.Instance.retirosDelMes), RetirosDelMesRecibidos));
    }

    /// <summary>
    /// Returns a reader that deserializes the answer once and puts the same items in every
    /// destination, so Llenar(a, b) leaves a and b with equal contents. The lists are cleared and
    /// refilled, not replaced, so anyone holding them sees the new items. If objetoGenerico is JSON
    /// null, AddRange throws after the first list was cleared, and ConsultarAPI turns that into a
    /// Modal.
    /// </summary>
    private static Action<string> Llenar<T>(params List<T>[] destinos)
    {
        return json =>
        {
            List<T> lista = JsonConvert.DeserializeObject<List<T>>(json);
            foreach (List<T> destino in destinos)
            {
                destino.Clear();
                destino.AddRange(lista);
            }
        };
    }

    // Consulta con el patrón de este controlador: success, error y objetoGenerico, que lee "leer".
    private IEnumerator ConsultarAPI(string ruta, object payload, Action<string> leer, GameEventSO recibido)
    {
        // DEFAULT_API is the base address; Program replaces it with the first command-line
        // argument when one is given.
        string url = DEFAULT_API + ruta;

        UnityWebRequest request = CreateRequestData(url, payload == null ? RequestType.GET : RequestType.POST, payload);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONNode response = JSON.Parse(jsonResponse);

            // The body must carry success, error and objetoGenerico. When success is false, the
            // error text goes to the Modal and the coroutine ends here, though the finally block
            // still runs.
            if (!response["success"].AsBool)
            {
                Modal.Raise((string)response["error"]);
                yield break;
            }

            // objetoGenerico is turned back into JSON text so the reader can deserialize it into
            // its own type with Newtonsoft.
            leer?.Invoke(response["objetoGenerico"].ToString());

            // The event is raised only after the reader has stored the data. Exceptions from the
            // reader, or from the listeners that run inside Raise, are caught below.
            recibido?.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex);
            // A parse error, a reader error or a listener error all end as a Modal naming the
            // path.
            Modal.Raise("Error al consultar " + ruta + ": " + ex.Message);
        }
        finally
        {
            // The loading screen is hidden after every request, successful or not. During the
            // parallel initial load, the first answer to arrive already hides it.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }
}
