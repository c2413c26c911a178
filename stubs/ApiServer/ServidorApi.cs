// Replacement for the program's REST back end (not a part of the program), on datos.json kept in memory.
// Responde las rutas de ApiController con { success, error, mensaje, objetoGenerico }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class ServidorApi : IDisposable
{
    readonly HttpListener oyente = new HttpListener();
    readonly JObject d;
    readonly Dictionary<string, Func<JToken>> rutas;
    JObject c;
    string mensaje;

    public static void Main(string[] args)
    {
        int puerto = args.Length > 0 ? int.Parse(args[0]) : 5080;
        string datos = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json");
        using (new ServidorApi(puerto, datos))
        {
            Console.WriteLine($"Back end (reemplazo) escuchando en http://localhost:{puerto}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public ServidorApi(int puerto, string archivoDatos)
    {
        d = JObject.Parse(File.ReadAllText(archivoDatos));
        // Corre todas las fechas para que el día de referencia de los datos (fechaBase) sea hoy.
        int dias = (DateTime.Today - (DateTime)d["fechaBase"]).Days;
        foreach (JValue v in d.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Date).ToList())
            v.Value = ((DateTime)v).AddDays(dias);

        string[] medios = { "efectivo", "tarjetaCredito", "tarjetaDebito", "transferenciaBancaria", "cheque", "cuentaCorriente" };
        rutas = new Dictionary<string, Func<JToken>>(StringComparer.OrdinalIgnoreCase)
        {
            ["/api/Colaborador/Login"] = () =>
            {
                JObject col = Autenticar();
                return new JObject { ["id"] = col["id"], ["nombre"] = col["nombre"], ["cargo"] = col["cargo"], ["id_sucursal"] = col["idSucursal"] };
            },
            ["/api/Colaborador/ValidarAdministrador"] = () =>
            {
                if ((bool?)Autenticar()["administrador"] != true) throw new Exception("El colaborador no es administrador.");
                mensaje = "Administrador validado.";
                return null;
            },
            ["/api/Colaborador/ObtenerColaboradores"] = () => new JArray(T("colaboradores").Select(x => { var o = (JObject)x.DeepClone(); o.Remove("password"); o.Remove("administrador"); return o; })),
            ["/api/Sucursal/ObtenerPlazas"] = () => T("plazas"),
            ["/api/Sucursal/ObtenerSucursales"] = () => T("sucursales"),
            ["/api/Sucursal/ObtenerCasaMatriz"] = () => d["casaMatriz"],
            ["/api/Caja/ObtenerCajas"] = () => T("cajas"),
            ["/api/Producto/ObtenerProductos"] = () => T("productos"),
            ["/api/Producto/ObtenerCategorias"] = () => T("categorias"),
            ["/api/Stock/ObtenerUbicacionesStock"] = () => T("ubicacionesStock"),
            ["/api/Stock/ObtenerStockPorProductoYSucursal"] = () => Stock(null),
            ["/api/Stock/ObtenerStockPorProductoYSucursalYUbicacion"] = () => Stock(N("IdUbicacionStock")),
            ["/api/Stock/ActualizarStockMultiple"] = () =>
            {
                foreach (JToken s in P("ListaStock"))
                {
                    int producto = (int)V(s, "IdProducto"), ubicacion = (int)V(s, "IdUbicacionStock"), cantidad = (int)V(s, "Cantidad");
                    Buscar("productos", producto, "producto");
                    Buscar("ubicacionesStock", ubicacion, "ubicación de stock");
                    JObject fila = T("stock").Children<JObject>().FirstOrDefault(f => (int)f["idProducto"] == producto && (int)f["idUbicacionStock"] == ubicacion)
                        ?? Agregar("stock", new JObject { ["idUbicacionStock"] = ubicacion, ["idProducto"] = producto, ["idSucursal"] = V(s, "IdSucursal"), ["cantidad"] = 0, ["stockCritico"] = 0 });
                    fila["cantidadAnterior"] = fila["cantidad"];
                    fila["cantidadModificada"] = cantidad - (int)fila["cantidad"];
                    fila["cantidad"] = cantidad;
                    fila["fechaModificacion"] = DateTime.Now;
                    fila["idTipoOperacion"] = 2;
                    fila["nombreOperacion"] = "Ajuste de stock";
                }
                mensaje = "Stock actualizado.";
                return null;
            },
            ["/api/Proveedor/ObtenerProveedores"] = () => T("proveedores"),
            ["/api/Proveedor/ObtenerProveedoresPorProducto"] = () =>
            {
                int producto = (int)Buscar("productos", N("IdProducto"), "producto")["id"];
                return new JArray(T("proveedores").Where(p => (p["idProductosProveedor"] as JArray)?.Values<int>().Contains(producto) == true).Select(p => p["id"]));
            },
            ["/api/Proveedor/AgregarOModificarProveedor"] = () =>
            {
                int id = (int?)P("Id") ?? 0;
                JObject p = id == 0 ? Agregar("proveedores", new JObject { ["estado"] = true }) : Buscar("proveedores", id, "proveedor");
                p["empresa"] = P("Empresa");
                p["idProductosProveedor"] = P("IdProductosProveedor");
                mensaje = id == 0 ? "Proveedor agregado." : "Proveedor modificado.";
                return p;
            },
            ["/api/Descuento/ObtenerDescuentosActivosPorSucursal"] = () => new JArray(De("descuentos", "idSucursal", N("IdSucursal", "sucursales"))
                .Where(x => Activo(x) && !T("descuentosProductos").Concat(T("descuentosServicios")).Any(r => (int)r["idDescuento"] == (int)x["id"]))),
            ["/api/Descuento/CrearDescuentoSucursal"] = () => Creado("Descuento creado para la sucursal.", NuevoDescuento()),
            ["/api/Descuento/CrearDescuentoYRelacionarProducto"] = () => Relacionar("descuentosProductos", "idProducto", N("IdProducto", "productos"), "Descuento creado y relacionado con el producto."),
            ["/api/Descuento/CrearDescuentoYRelacionarServicio"] = () => Relacionar("descuentosServicios", "idServicio", N("IdServicio", "servicios"), "Descuento creado y relacionado con el servicio."),
            ["/api/Descuento/CrearOModificarDescuento"] = () =>
            {
                JObject x = Camel(c);
                x["fechaModificacion"] = DateTime.Now;
                if ((int)x["id"] == 0)
                {
                    N("IdSucursal", "sucursales");
                    return Creado("Descuento creado.", Agregar("descuentos", x));
                }
                Buscar("descuentos", (int)x["id"], "descuento").Replace(x);
                mensaje = "Descuento modificado.";
                return x;
            },
            ["/api/Descuento/DarBajaDescuento"] = () =>
            {
                JObject x = Buscar("descuentos", N("IdDescuento"), "descuento");
                x["estado"] = false;
                x["fechaModificacion"] = DateTime.Now;
                mensaje = "Descuento dado de baja.";
                return x;
            },
            ["/api/Descuento/ObtenerDescuentosProductosPorSucursal"] = () => new JArray(Relaciones("descuentosProductos", "idProducto", "productos").Select(t => JObject.FromObject(new
            {
                idDescuentoProducto = t.r["id"], idDescuento = t.x["id"], nombreDescuento = t.x["nombreDescuento"], porcentajeDescuento = t.x["porcentajeDescuento"],
                fechaInicio = t.x["fechaInicio"], fechaTermino = t.x["fechaTermino"], idProducto = t.i["id"], nombreProducto = t.i["codigoInterno"], descripcionProducto = t.i["descripcionProducto"]
            }))),
            ["/api/Descuento/ObtenerDescuentosServiciosPorSucursal"] = () => new JArray(Relaciones("descuentosServicios", "idServicio", "servicios").Select(t => JObject.FromObject(new
            {
                id_descuento_servicio = t.r["id"], id_descuento = t.x["id"], nombre_descuento = t.x["nombreDescuento"], porcentaje_descuento = t.x["porcentajeDescuento"],
                fecha_inicio = t.x["fechaInicio"], fecha_termino = t.x["fechaTermino"], id_servicio = t.i["id"], nombre_servicio = t.i["nombre"], descripcion_servicio = t.i["descripcion"]
            }))),
            ["/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal"] = () => new JArray(Relaciones("descuentosProductos", "idProducto", "productos", "IdProducto")
                .Select(t => JObject.FromObject(new
                {
                    idDescuentoProducto = t.r["id"], idDescuento = t.x["id"], nombreDescuento = t.x["nombreDescuento"], procentajeDescuento = t.x["porcentajeDescuento"],
                    fechaInicio = t.x["fechaInicio"], fechaTermino = t.x["fechaTermino"], sinTermino = t.x["sinTermino"], fechaModificacion = t.x["fechaModificacion"]
                }))),
            // Las fechas nulas se omiten: el modelo que las lee no las admite nulas.
            ["/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal"] = () => new JArray(Relaciones("descuentosServicios", "idServicio", "servicios", "IdServicio")
                .Select(t => new JObject(new JObject
                {
                    ["idDescuentoServicio"] = t.r["id"], ["idDescuento"] = t.x["id"], ["nombreDescuento"] = t.x["nombreDescuento"], ["porcentajeDescuento"] = t.x["porcentajeDescuento"],
                    ["fechaInicio"] = t.x["fechaInicio"], ["fechaTermino"] = t.x["fechaTermino"], ["sinTermino"] = t.x["sinTermino"], ["fechaModificacion"] = t.x["fechaModificacion"]
                }.Properties().Where(p => p.Value.Type != JTokenType.Null)))),
            ["/api/Documento/ObtenerDocumentosPorTipoYSucursal"] = () =>
            {
                int tipo = N("IdTipoDocumento");
                return new JArray(De("documentos", "idSucursal", N("IdSucursal", "sucursales")).Where(x => (int)x["idTipoDocumento"] == tipo));
            },
            ["/api/Documento/ObtenerDocumentosPorTipos"] = () =>
            {
                var tipos = P("IdTiposDocumento").Values<int>().ToList();
                return new JArray(De("documentos", "idSucursal", N("IdSucursal", "sucursales")).Where(x => tipos.Contains((int)x["idTipoDocumento"])));
            },
            ["/api/Documento/ObtenerFacturasPorProductoYSucursal"] = () =>
            {
                var documentos = De("documentos", "idSucursal", N("IdSucursal", "sucursales"));
                int producto = N("IdProducto", "productos");
                return new JArray(documentos.Where(x => (int)x["idTipoDocumento"] == 8 && x["listaItem"]["items"].Any(i => (int?)i["codigo"] == producto)));
            },
            ["/api/OrdenDeTrabajo/ObtenerTodasLasOrdenes"] = () => Ordenes(f => true),
            ["/api/OrdenDeTrabajo/ObtenerOrdenesDiaActual"] = () => Ordenes(f => f.Date == DateTime.Today),
            ["/api/OrdenDeTrabajo/ObtenerOrdenesSemanaActual"] = () => Ordenes(f => f.Date >= Lunes() && f.Date < Lunes().AddDays(7)),
            ["/api/OrdenDeTrabajo/ObtenerOrdenDeTrabajoPorId"] = () =>
            {
                JObject o = (JObject)Buscar("ordenes", N("IdOrdenDeTrabajo"), "orden de trabajo").DeepClone();
                o["patenteVehiculo"] = o["patente"];
                o["listaItem"] = o["carro"];
                return o;
            },
            ["/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo"] = () => Buscar("ordenes", N("IdOrdenDeTrabajo"), "orden de trabajo")["operadoresServicios"],
            ["/api/Servicio/ObtenerServicios"] = () => new JArray(De("servicios", "idSucursal", N("IdSucursal", "sucursales"))),
            ["/api/Servicio/ObtenerTiposServicio"] = () => T("tiposServicio"),
            ["/api/Caja/ObtenerPagosPorCajaYDia"] = () => new JArray(De("pagos", "idCaja", N("IdCaja", "cajas")).Where(p => ((DateTime)p["fechaHoraPago"]).Date == ((DateTime)P("Fecha")).Date)),
            ["/api/Caja/TraerRetirosPorCajaYDia"] = () => new JArray(De("retiros", "idCaja", N("IdCaja", "cajas")).Where(r => ((DateTime)r["fecha"]).Date == ((DateTime)P("Fecha")).Date).Select(Retiro)),
            ["/api/Caja/ObtenerTotalesRecaudadosPorDia"] = () => new JArray(DelMes("pagos", "fechaHoraPago").GroupBy(p => ((DateTime)p["fechaHoraPago"]).Date).OrderBy(g => g.Key).Select(g =>
            {
                var o = new JObject { ["fecha"] = g.Key };
                foreach (string m in medios) o[m] = g.Sum(p => (decimal)p[m]);
                o["totalRecaudado"] = g.Sum(p => (decimal)p["totalPagado"]);
                return o;
            })),
            ["/api/Caja/TraerRetirosPorMes"] = () => new JArray(DelMes("retiros", "fecha").Select(Retiro)),
        };

        oyente.Prefixes.Add($"http://localhost:{puerto}/");
        oyente.Start();
        new Thread(Atender) { IsBackground = true }.Start();
    }

    public void Dispose() => oyente.Close();

    void Atender()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = oyente.GetContext(); } catch { return; }
            var r = new JObject { ["success"] = true, ["error"] = null, ["mensaje"] = null, ["objetoGenerico"] = null };
            try
            {
                if (!rutas.TryGetValue(ctx.Request.Url.AbsolutePath, out var ruta))
                {
                    ctx.Response.StatusCode = 404;
                    throw new Exception("Ruta desconocida: " + ctx.Request.Url.AbsolutePath);
                }
                string cuerpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                c = string.IsNullOrWhiteSpace(cuerpo) ? new JObject() : JObject.Parse(cuerpo);
                mensaje = null;
                r["objetoGenerico"] = ruta();
                r["mensaje"] = mensaje;
            }
            catch (Exception e)
            {
                r["success"] = false;
                r["error"] = e.Message;
            }
            byte[] b = Encoding.UTF8.GetBytes(r.ToString(Formatting.None));
            try
            {
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // el cliente ya no espera la respuesta
        }
    }

    JArray T(string tabla) => (JArray)d[tabla];

    static JToken V(JToken o, string campo) => ((JObject)o).GetValue(campo, StringComparison.OrdinalIgnoreCase);

    JToken P(string campo) => V(c, campo);

    // Número del pedido; con tabla, además exige que exista ese id en ella.
    int N(string campo, string tabla = null) => tabla == null ? (int)P(campo) : (int)Buscar(tabla, (int)P(campo), campo.Substring(2).ToLower())["id"];

    JObject Buscar(string tabla, int id, string nombre) =>
        T(tabla).Children<JObject>().FirstOrDefault(o => (int)o["id"] == id) ?? throw new Exception($"No existe {nombre} con id {id}.");

    IEnumerable<JObject> De(string tabla, string campo, int valor) => T(tabla).Children<JObject>().Where(o => (int)o[campo] == valor).ToList();

    JObject Agregar(string tabla, JObject o)
    {
        o["id"] = T(tabla).Select(x => (int)x["id"]).DefaultIfEmpty().Max() + 1;
        T(tabla).Add(o);
        return o;
    }

    JToken Creado(string texto, JToken o)
    {
        mensaje = texto;
        return o;
    }

    static JObject Camel(JObject o) => new JObject(o.Properties().Select(p => new JProperty(char.ToLower(p.Name[0]) + p.Name.Substring(1), p.Value)));

    static string Rut(string rut) => (rut ?? "").Replace(".", "").Replace("-", "").Trim().ToUpperInvariant();

    JObject Autenticar()
    {
        JObject col = T("colaboradores").Children<JObject>().FirstOrDefault(o => Rut((string)o["rut"]) == Rut((string)P("rut")));
        if (col == null || (string)col["password"] != (string)P("password")) throw new Exception("RUT o contraseña incorrectos.");
        return col;
    }

    JArray Stock(int? ubicacion)
    {
        var stock = De("stock", "idProducto", N("IdProducto", "productos"));
        int sucursal = N("IdSucursal", "sucursales");
        return new JArray(stock.Where(s => (int)s["idSucursal"] == sucursal && (ubicacion == null || (int)s["idUbicacionStock"] == ubicacion))
            .Select(s => { var o = (JObject)s.DeepClone(); o["ubicacionStockNombre"] = Buscar("ubicacionesStock", (int)s["idUbicacionStock"], "ubicación")["nombreUbicacion"]; return o; }));
    }

    // Activo: no dado de baja y hoy dentro de sus fechas (sin fecha de término si SinTermino).
    static bool Activo(JToken x) => (bool)x["estado"] && ((DateTime?)x["fechaInicio"] ?? DateTime.Today).Date <= DateTime.Today
        && ((bool)x["sinTermino"] || ((DateTime?)x["fechaTermino"] ?? DateTime.Today).Date >= DateTime.Today);

    JObject NuevoDescuento()
    {
        N("IdSucursal", "sucursales");
        JObject x = Camel(c);
        x.Remove("idProducto");
        x.Remove("idServicio");
        x["fechaModificacion"] = DateTime.Now;
        x["estado"] = true;
        return Agregar("descuentos", x);
    }

    JToken Relacionar(string tabla, string campo, int id, string texto)
    {
        JObject x = NuevoDescuento();
        Agregar(tabla, new JObject { ["idDescuento"] = x["id"], [campo] = id });
        return Creado(texto, x);
    }

    // Relaciones activas descuento-producto o descuento-servicio de la sucursal pedida (y, con campoPedido, del ítem pedido).
    List<(JToken r, JObject x, JObject i)> Relaciones(string tabla, string campo, string tablaItem, string campoPedido = null)
    {
        int sucursal = N("IdSucursal", "sucursales");
        int? item = campoPedido == null ? (int?)null : N(campoPedido, tablaItem);
        return T(tabla).Select(r => (r, x: Buscar("descuentos", (int)r["idDescuento"], "descuento"), i: Buscar(tablaItem, (int)r[campo], campo)))
            .Where(t => (int)t.x["idSucursal"] == sucursal && Activo(t.x) && (item == null || (int)t.i["id"] == item)).ToList();
    }

    static DateTime Lunes() => DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

    JArray Ordenes(Func<DateTime, bool> fecha) => new JArray(De("ordenes", "idSucursal", N("IdSucursal", "sucursales")).Where(o => fecha((DateTime)o["fechaModificacion"])));

    // Pagos o retiros de las cajas de la sucursal en el mes y año pedidos.
    IEnumerable<JToken> DelMes(string tabla, string campoFecha)
    {
        var cajas = De("cajas", "idSucursal", N("IdSucursal", "sucursales")).Select(x => (int)x["id"]).ToList();
        int mes = N("Mes"), año = N("Año");
        return T(tabla).Where(x => cajas.Contains((int)x["idCaja"]) && ((DateTime)x[campoFecha]).Month == mes && ((DateTime)x[campoFecha]).Year == año);
    }

    JToken Retiro(JToken r)
    {
        JObject o = (JObject)r.DeepClone(), caja = Buscar("cajas", (int)r["idCaja"], "caja");
        o["nombreSucursal"] = Buscar("sucursales", (int)caja["idSucursal"], "sucursal")["nombre"];
        o["nombreCajero"] = Buscar("colaboradores", (int)r["idCajero"], "colaborador")["nombre"];
        return o;
    }
}
