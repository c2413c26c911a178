// Stock, proveedores y descuentos por ApiController contra el reemplazo del back end,
// y los caminos de error que el código revisa (success false, sin respuesta).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives ApiController against a local back end server started anew for each test, and checks two
/// outputs: what lands in DataManager's lists, and which events and modal messages were raised. The
/// constructor points the static DEFAULT_API at that server, replaces every public GameEventSO
/// field with a recorder, and collects the Modal strings. Each test issues calls, lets the engine
/// run until idle, and only then asserts. The error tests swap DEFAULT_API for an unknown path, for
/// a server that answers with HTML, or for a port where nothing listens.
/// </summary>
public class ApiControllerTests : IDisposable
{
    readonly ServidorApi servidor;
    readonly DataManager datos;
    readonly ApiController api;
    readonly List<string> eventos = new List<string>();
    readonly List<string> modal = new List<string>();

    public ApiControllerTests()
    {
        // DEFAULT_API is static, so each test's constructor overwrites it. The error tests change
        // it further, which relies on the tests in this assembly not running in parallel.
        DataManager.DEFAULT_API = ServidorDePrueba.Iniciar(out servidor);
        datos = new GameObject("DataManager").AddComponent<DataManager>();
        api = new GameObject("ApiController").AddComponent<ApiController>();
        // Reflection finds each public field of type GameEventSO and gives it a new instance whose
        // listener appends the field's name. eventos therefore holds field names in the order the
        // events were raised, and the assertions compare against those names.
        foreach (var campo in typeof(ApiController).GetFields().Where(f => f.FieldType == typeof(GameEventSO)))
        {
            var evento = ScriptableObject.CreateInstance<GameEventSO>();
            evento.RegisterListener(() => eventos.Add(campo.Name));
            campo.SetValue(api, evento);
        }
        // Modal carries a string, so it gets its own event and list; the tests match its messages
        // by prefix or by exact text.
        api.Modal = ScriptableObject.CreateInstance<GameEventStringSO>();
        api.Modal.RegisterListener(modal.Add);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(datos.gameObject);
        UnityEngine.Object.Destroy(api.gameObject);
        // One frame is run after Destroy so the removals are processed before the server the
        // components talked to is disposed.
        Engine.RunFrame();
        servidor.Dispose();
    }

    /// <summary>
    /// The calls only start requests, and the responses are handled as the engine runs. Every test
    /// therefore calls this between issuing calls and asserting.
    /// </summary>
    static void Correr() => Engine.RunUntilIdle();

    [Fact]
    public void StockDeUnProductoPorUbicacionYCambiosDeVarios()
    {
        api.ObtenerStockPorProductoYSucursalYUbicacion(1, 1, 2);
        Correr();
        var sala = Assert.Single(datos.stockProductoConsultado);
        Assert.Equal(("Sala de ventas", 6), (sala.UbicacionStockNombre, sala.Cantidad));

        api.ActualizarStockMultiple(new ListaStockParaActualizarViewModel { ListaStock = new List<StockParaActualizarViewModel>
        {
            new StockParaActualizarViewModel { IdProducto = 1, IdSucursal = 1, IdUbicacionStock = 1, Cantidad = 15 },
            new StockParaActualizarViewModel { IdProducto = 1, IdSucursal = 1, IdUbicacionStock = 2, Cantidad = 9 }
        } });
        Correr();
        api.ObtenerStockPorProductoYSucursal(1, 1);
        Correr();

        Assert.Equal(new[] { 15, 9 }, datos.stockProductoConsultado.Select(s => s.Cantidad));
        sala = datos.stockProductoConsultado[1];
        // Location 2 went from 6 to 9, so its row keeps 6 as the previous amount and 3 as the
        // change, dated today.
        Assert.Equal((6, 3, DateTime.Today), (sala.CantidadAnterior, sala.CantidadModificada, sala.FechaModificacion.Date));
        // Each of the two stock queries raises StockRotacionRecibido, and the multiple update
        // raises its success event once between them.
        Assert.Equal(new[] { "StockRotacionRecibido", "StockModificacionOAltaExitoso", "StockRotacionRecibido" }, eventos);
    }

    [Fact]
    public void ProveedoresSeListanSeAgreganYSeModifican()
    {
        api.ListarProveedores();
        Correr();
        Assert.Equal(3, datos.proveedores.Count);
        Proveedor lubricantes = datos.proveedores[1];
        Assert.Equal(("Lubricantes del Pacífico SpA", "Valparaíso", true), (lubricantes.Empresa.razon_social, lubricantes.Empresa.direccion.ciudad, lubricantes.Estado));
        // Lubricantes is the second listed provider and supplies products 3 and 1.
        Assert.Equal(new[] { 3, 1 }, lubricantes.IdProductosProveedor);

        var nueva = new Empresa { rut_empresa = "76.111.111-6", razon_social = "Repuestos Nuevos SpA", direccion = new Direccion(), contacto = new Contacto() };
        api.AgregarOModificarProveedor(new AgregarOModificarProveedorViewModel { Empresa = nueva, IdProductosProveedor = new List<int> { 1 } });
        // Without an Id the first call adds a provider. The second call keeps provider 2's company
        // but cuts its products down to product 3 alone.
        api.AgregarOModificarProveedor(new AgregarOModificarProveedorViewModel { Id = 2, Empresa = lubricantes.Empresa, IdProductosProveedor = new List<int> { 3 } });
        Correr();
        api.TraerProveedoresPorProducto(1);
        api.ListarProveedores();
        Correr();

        // After that edit, provider 2 no longer supplies product 1, and the new provider, listed
        // fourth, does.
        Assert.Equal(new[] { 1, 4 }, datos.proveedoresProductoConsultados);
        Assert.Equal("Repuestos Nuevos SpA", datos.proveedores[3].Empresa.razon_social);
        Assert.Equal(2, eventos.Count(e => e == "ProveedorModificacionOAltaExitoso"));
        Assert.Contains("ListaProveedoresProductoRecibida", eventos);
    }

    [Fact]
    public void DescuentosSeListanSeCreanSeModificanYSeTerminan()
    {
        DateTime hoy = DateTime.Today;
        api.ObtenerDescuentosActivosPorSucursal(1);
        api.ObtenerDescuentosProductosPorSucursal(1);
        api.ObtenerDescuentosServiciosPorSucursal(1);
        Correr();
        // Fixture state for branch 1: two active branch discounts, two product discounts and two
        // service discounts.
        Assert.Equal(new[] { "Cliente frecuente", "Cyber" }, datos.descuentosSucursal.Select(d => d.NombreDescuento));
        Assert.Equal(new[] { "FA-001", "AC-5W30" }, datos.descuentosProductos.Select(d => d.NombreProducto));
        Assert.Equal(new[] { ("Frenos 12%", 12f), ("Mantención 7%", 7f) }, datos.descuentosServicios.Select(d => (d.NombreDescuento, d.PorcentajeDescuento)));

        api.CrearDescuentoSucursal(new ViewModelDescuentoSucursal { IdSucursal = 1, NombreDescuento = "Navidad", PorcentajeDescuento = 15, FechaInicio = hoy, FechaTermino = hoy.AddDays(3) });
        api.CrearDescuentoYRelacionarProducto(new CrearDescuentoYRelacionarProductoViewModel { IdSucursal = 1, IdProducto = 2, NombreDescuento = "Aire", PorcentajeDescuento = 5, FechaInicio = hoy, SinTermino = true });
        api.CrearDescuentoYRelacionarServicio(new CrearDescuentoYRelacionarServicioViewModel { IdSucursal = 1, IdServicio = 1, NombreDescuento = "Aceite", PorcentajeDescuento = 3, FechaInicio = hoy, SinTermino = true });
        api.CrearOModificarDescuento(new Descuento { Id = 2, IdSucursal = 1, NombreDescuento = "Cyber extendido", PorcentajeDescuento = 20, FechaInicio = hoy, FechaTermino = hoy.AddDays(1), Estado = true });
        // Ending discount 1 removes Cliente frecuente from the active list, while the call above
        // renames discount 2 and raises it to 20.
        api.DarBajaDescuento(1);
        Correr();
        api.ObtenerDescuentosActivosPorSucursal(1);
        api.ObtenerDescuentosActivosPorProductoYSucursal(2, 1);
        api.ObtenerDescuentosActivosPorServicioYSucursal(1, 1);
        Correr();

        Assert.Equal(new[] { ("Cyber extendido", 20f), ("Navidad", 15f) }, datos.descuentosSucursal.Select(d => (d.NombreDescuento, d.PorcentajeDescuento)));
        Assert.Equal(("Aire", 5f), (datos.descuentosProductosParticular.Single().NombreDescuento, datos.descuentosProductosParticular.Single().PorcentajeDescuento));
        // Service 1 keeps its fixture discount and gains the new one, in that order.
        Assert.Equal(new[] { "Mantención 7%", "Aceite" }, datos.descuentosServiciosParticular.Select(d => d.NombreDescuento));
        // Each of the five create, edit and end calls is expected to show one modal message
        // starting with Descuento.
        Assert.Equal(5, modal.Count(m => m.StartsWith("Descuento ")));
        // Except leaves the names that were never raised, so an empty result means each of these
        // seven events fired at least once.
        Assert.Empty(new[] { "DescuentoSucursalCreacionExitosa", "DescuentoProductoCreacionOModificacionExitoso", "DescuentoServicioCreacionOModificacionExitoso",
            "DescuentoCreacionOModificacionExitoso", "DescuentoBajaExitosa", "DescuentosProductosParticularRecibidos", "DescuentosServiciosParticularRecibidos" }.Except(eventos));
    }

    [Fact]
    public void UnIdDesconocidoMuestraElErrorDelBackEnd()
    {
        // Product 99 and branch 99 do not exist on the server, and the back end's message becomes
        // the modal text.
        api.ObtenerStockPorProductoYSucursal(99, 1);
        api.ObtenerDescuentosActivosPorServicioYSucursal(1, 99);
        Correr();

        // The two responses may finish in either order, so the messages are sorted before
        // comparing.
        Assert.Equal(new[] { "No existe producto con id 99.", "No existe sucursal con id 99." }, modal.OrderBy(m => m));
        Assert.DoesNotContain("StockRotacionRecibido", eventos);
        Assert.DoesNotContain("DescuentosServiciosParticularRecibidos", eventos);
    }

    [Fact]
    public void ProveedoresSinExitoOConRespuestaQueNoEsJsonQuitanLaCargaYAvisan()
    {
        // Appending a path segment sends every request to a route the server does not know.
        DataManager.DEFAULT_API += "/otra";
        api.ListarProveedores();
        Correr();
        // That failure raises only OffCargaScreen, and the modal quotes the unknown route.
        Assert.Equal(new[] { "OffCargaScreen" }, eventos);
        Assert.StartsWith("Ruta desconocida: /otra/api/", Assert.Single(modal));

        DataManager.DEFAULT_API = ServidorDePrueba.IniciarSinJson(out var sinJson);
        // The server started above answers every request with an HTML page, so no JSON can be
        // read. The counter starts at 2 to show how the three failures change it.
        datos.tareasPendientes = 2;
        api.TraerProveedoresPorProducto(1);
        api.AgregarOModificarProveedor(new AgregarOModificarProveedorViewModel());
        api.ListarProveedores();
        Correr();
        sinJson.Close();
        // Four OffCargaScreen events: one left from the unknown-route call above, plus one for
        // each of the three calls here.
        Assert.Equal(4, eventos.Count(e => e == "OffCargaScreen"));
        Assert.Equal(3, modal.Count(m => m.StartsWith("Error ")));
        // After these three failed calls the pending-task counter ends one lower, at 1.
        Assert.Equal(1, datos.tareasPendientes);
    }

    [Fact]
    public void SinRespuestaDelBackEndLaModalAvisaElError()
    {
        // A port that was free a moment ago has nothing listening on it, so each request fails
        // without a response.
        DataManager.DEFAULT_API = "http://localhost:" + ServidorDePrueba.PuertoLibre();
        api.ObtenerStockPorProductoYSucursal(1, 1);
        api.ObtenerDescuentosActivosPorServicioYSucursal(1, 1);
        Correr();

        Assert.Equal(2, modal.Count);
        // The prefixes are matched exactly as the code writes them: one for the stock query, and
        // one naming the discount route.
        Assert.Contains(modal, m => m.StartsWith("Error al asginar stock: "));
        Assert.Contains(modal, m => m.StartsWith("Error al consultar /api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal: "));
        Assert.Equal(2, eventos.Count(e => e == "OffCargaScreen"));
    }
}
