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
    readonly JObject datos;
    readonly Dictionary<string, Func<JToken>> rutas;
    JObject pedido;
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
        datos = JObject.Parse(File.ReadAllText(archivoDatos));
        // Corre todas las fechas para que el día de referencia de los datos (fechaBase) sea hoy.
        int dias = (DateTime.Today - (DateTime)datos["fechaBase"]).Days;
        foreach (JValue v in datos.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Date).ToList())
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
            ["/api/Colaborador/ObtenerColaboradores"] = () => new JArray(Tabla("colaboradores").Select(x => { var o = (JObject)x.DeepClone(); o.Remove("password"); o.Remove("administrador"); return o; })),
            ["/api/Sucursal/ObtenerPlazas"] = () => Tabla("plazas"),
            ["/api/Sucursal/ObtenerSucursales"] = () => Tabla("sucursales"),
            ["/api/Sucursal/ObtenerCasaMatriz"] = () => datos["casaMatriz"],
            ["/api/Caja/ObtenerCajas"] = () => Tabla("cajas"),
            ["/api/Producto/ObtenerProductos"] = () => Tabla("productos"),
            ["/api/Producto/ObtenerCategorias"] = () => Tabla("categorias"),
            ["/api/Stock/ObtenerUbicacionesStock"] = () => Tabla("ubicacionesStock"),
            ["/api/Stock/ObtenerStockPorProductoYSucursal"] = () => Stock(null),
            ["/api/Stock/ObtenerStockPorProductoYSucursalYUbicacion"] = () => Stock(Numero("IdUbicacionStock")),
            ["/api/Stock/ActualizarStockMultiple"] = () =>
            {
                foreach (JToken cambio in DelPedido("ListaStock"))
                {
                    int producto = (int)Valor(cambio, "IdProducto"), ubicacion = (int)Valor(cambio, "IdUbicacionStock"), cantidad = (int)Valor(cambio, "Cantidad");
                    Buscar("productos", producto, "producto");
                    Buscar("ubicacionesStock", ubicacion, "ubicación de stock");
                    JObject fila = Tabla("stock").Children<JObject>().FirstOrDefault(f => (int)f["idProducto"] == producto && (int)f["idUbicacionStock"] == ubicacion)
                        ?? Agregar("stock", new JObject { ["idUbicacionStock"] = ubicacion, ["idProducto"] = producto, ["idSucursal"] = Valor(cambio, "IdSucursal"), ["cantidad"] = 0, ["stockCritico"] = 0 });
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
            ["/api/Proveedor/ObtenerProveedores"] = () => Tabla("proveedores"),
            ["/api/Proveedor/ObtenerProveedoresPorProducto"] = () =>
            {
                int producto = (int)Buscar("productos", Numero("IdProducto"), "producto")["id"];
                return new JArray(Tabla("proveedores").Where(p => (p["idProductosProveedor"] as JArray)?.Values<int>().Contains(producto) == true).Select(p => p["id"]));
            },
            ["/api/Proveedor/AgregarOModificarProveedor"] = () =>
            {
                int id = (int?)DelPedido("Id") ?? 0;
                JObject proveedor = id == 0 ? Agregar("proveedores", new JObject { ["estado"] = true }) : Buscar("proveedores", id, "proveedor");
                proveedor["empresa"] = DelPedido("Empresa");
                proveedor["idProductosProveedor"] = DelPedido("IdProductosProveedor");
                mensaje = id == 0 ? "Proveedor agregado." : "Proveedor modificado.";
                return proveedor;
            },
            ["/api/Descuento/ObtenerDescuentosActivosPorSucursal"] = () => new JArray(FilasCon("descuentos", "idSucursal", Numero("IdSucursal", "sucursales"))
                .Where(x => Activo(x) && !Tabla("descuentosProductos").Concat(Tabla("descuentosServicios")).Any(r => (int)r["idDescuento"] == (int)x["id"]))),
            ["/api/Descuento/CrearDescuentoSucursal"] = () => Creado("Descuento creado para la sucursal.", NuevoDescuento()),
            ["/api/Descuento/CrearDescuentoYRelacionarProducto"] = () => Relacionar("descuentosProductos", "idProducto", Numero("IdProducto", "productos"), "Descuento creado y relacionado con el producto."),
            ["/api/Descuento/CrearDescuentoYRelacionarServicio"] = () => Relacionar("descuentosServicios", "idServicio", Numero("IdServicio", "servicios"), "Descuento creado y relacionado con el servicio."),
            ["/api/Descuento/CrearOModificarDescuento"] = () =>
            {
                JObject descuento = Camel(pedido);
                descuento["fechaModificacion"] = DateTime.Now;
                if ((int)descuento["id"] == 0)
                {
                    Numero("IdSucursal", "sucursales");
                    return Creado("Descuento creado.", Agregar("descuentos", descuento));
                }
                Buscar("descuentos", (int)descuento["id"], "descuento").Replace(descuento);
                mensaje = "Descuento modificado.";
                return descuento;
            },
            ["/api/Descuento/DarBajaDescuento"] = () =>
            {
                JObject descuento = Buscar("descuentos", Numero("IdDescuento"), "descuento");
                descuento["estado"] = false;
                descuento["fechaModificacion"] = DateTime.Now;
                mensaje = "Descuento dado de baja.";
                return descuento;
            },
            ["/api/Descuento/ObtenerDescuentosProductosPorSucursal"] = () => new JArray(Relaciones("descuentosProductos", "idProducto", "productos").Select(t => JObject.FromObject(new
            {
                idDescuentoProducto = t.relacion["id"], idDescuento = t.descuento["id"], nombreDescuento = t.descuento["nombreDescuento"], porcentajeDescuento = t.descuento["porcentajeDescuento"],
                fechaInicio = t.descuento["fechaInicio"], fechaTermino = t.descuento["fechaTermino"], idProducto = t.item["id"], nombreProducto = t.item["codigoInterno"], descripcionProducto = t.item["descripcionProducto"]
            }))),
            ["/api/Descuento/ObtenerDescuentosServiciosPorSucursal"] = () => new JArray(Relaciones("descuentosServicios", "idServicio", "servicios").Select(t => JObject.FromObject(new
            {
                id_descuento_servicio = t.relacion["id"], id_descuento = t.descuento["id"], nombre_descuento = t.descuento["nombreDescuento"], porcentaje_descuento = t.descuento["porcentajeDescuento"],
                fecha_inicio = t.descuento["fechaInicio"], fecha_termino = t.descuento["fechaTermino"], id_servicio = t.item["id"], nombre_servicio = t.item["nombre"], descripcion_servicio = t.item["descripcion"]
            }))),
            ["/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal"] = () => new JArray(Relaciones("descuentosProductos", "idProducto", "productos", "IdProducto")
                .Select(t => JObject.FromObject(new
                {
                    idDescuentoProducto = t.relacion["id"], idDescuento = t.descuento["id"], nombreDescuento = t.descuento["nombreDescuento"], procentajeDescuento = t.descuento["porcentajeDescuento"],
                    fechaInicio = t.descuento["fechaInicio"], fechaTermino = t.descuento["fechaTermino"], sinTermino = t.descuento["sinTermino"], fechaModificacion = t.descuento["fechaModificacion"]
                }))),
            // Las fechas nulas se omiten: el modelo que las lee no las admite nulas.
            ["/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal"] = () => new JArray(Relaciones("descuentosServicios", "idServicio", "servicios", "IdServicio")
                .Select(t => new JObject(new JObject
                {
                    ["idDescuentoServicio"] = t.relacion["id"], ["idDescuento"] = t.descuento["id"], ["nombreDescuento"] = t.descuento["nombreDescuento"], ["porcentajeDescuento"] = t.descuento["porcentajeDescuento"],
                    ["fechaInicio"] = t.descuento["fechaInicio"], ["fechaTermino"] = t.descuento["fechaTermino"], ["sinTermino"] = t.descuento["sinTermino"], ["fechaModificacion"] = t.descuento["fechaModificacion"]
                }.Properties().Where(p => p.Value.Type != JTokenType.Null)))),
            ["/api/Documento/ObtenerDocumentosPorTipoYSucursal"] = () =>
            {
                int tipo = Numero("IdTipoDocumento");
                return new JArray(FilasCon("documentos", "idSucursal", Numero("IdSucursal", "sucursales")).Where(x => (int)x["idTipoDocumento"] == tipo));
            },
            ["/api/Documento/ObtenerDocumentosPorTipos"] = () =>
            {
                var tipos = DelPedido("IdTiposDocumento").Values<int>().ToList();
                return new JArray(FilasCon("documentos", "idSucursal", Numero("IdSucursal", "sucursales")).Where(x => tipos.Contains((int)x["idTipoDocumento"])));
            },
            ["/api/Documento/ObtenerFacturasPorProductoYSucursal"] = () =>
            {
                var documentos = FilasCon("documentos", "idSucursal", Numero("IdSucursal", "sucursales"));
                int producto = Numero("IdProducto", "productos");
                return new JArray(documentos.Where(x => (int)x["idTipoDocumento"] == 8 && x["listaItem"]["items"].Any(i => (int?)i["codigo"] == producto)));
            },
            ["/api/OrdenDeTrabajo/ObtenerTodasLasOrdenes"] = () => Ordenes(f => true),
            ["/api/OrdenDeTrabajo/ObtenerOrdenesDiaActual"] = () => Ordenes(f => f.Date == DateTime.Today),
            ["/api/OrdenDeTrabajo/ObtenerOrdenesSemanaActual"] = () => Ordenes(f => f.Date >= Lunes() && f.Date < Lunes().AddDays(7)),
            ["/api/OrdenDeTrabajo/ObtenerOrdenDeTrabajoPorId"] = () =>
            {
                JObject orden = (JObject)Buscar("ordenes", Numero("IdOrdenDeTrabajo"), "orden de trabajo").DeepClone();
                orden["patenteVehiculo"] = orden["patente"];
                orden["listaItem"] = orden["carro"];
                return orden;
            },
            ["/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo"] = () => Buscar("ordenes", Numero("IdOrdenDeTrabajo"), "orden de trabajo")["operadoresServicios"],
            ["/api/Servicio/ObtenerServicios"] = () => new JArray(FilasCon("servicios", "idSucursal", Numero("IdSucursal", "sucursales"))),
            ["/api/Servicio/ObtenerTiposServicio"] = () => Tabla("tiposServicio"),
            ["/api/Caja/ObtenerPagosPorCajaYDia"] = () => new JArray(FilasCon("pagos", "idCaja", Numero("IdCaja", "cajas")).Where(p => ((DateTime)p["fechaHoraPago"]).Date == ((DateTime)DelPedido("Fecha")).Date)),
            ["/api/Caja/TraerRetirosPorCajaYDia"] = () => new JArray(FilasCon("retiros", "idCaja", Numero("IdCaja", "cajas")).Where(r => ((DateTime)r["fecha"]).Date == ((DateTime)DelPedido("Fecha")).Date).Select(Retiro)),
            ["/api/Caja/ObtenerTotalesRecaudadosPorDia"] = () => new JArray(DelMes("pagos", "fechaHoraPago").GroupBy(p => ((DateTime)p["fechaHoraPago"]).Date).OrderBy(g => g.Key).Select(g =>
            {
                var dia = new JObject { ["fecha"] = g.Key };
                foreach (string medio in medios) dia[medio] = g.Sum(p => (decimal)p[medio]);
                dia["totalRecaudado"] = g.Sum(p => (decimal)p["totalPagado"]);
                return dia;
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
            var respuesta = new JObject { ["success"] = true, ["error"] = null, ["mensaje"] = null, ["objetoGenerico"] = null };
            try
            {
                if (!rutas.TryGetValue(ctx.Request.Url.AbsolutePath, out var ruta))
                {
                    ctx.Response.StatusCode = 404;
                    throw new Exception("Ruta desconocida: " + ctx.Request.Url.AbsolutePath);
                }
                string cuerpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                pedido = string.IsNullOrWhiteSpace(cuerpo) ? new JObject() : JObject.Parse(cuerpo);
                mensaje = null;
                respuesta["objetoGenerico"] = ruta();
                respuesta["mensaje"] = mensaje;
            }
            catch (Exception e)
            {
                respuesta["success"] = false;
                respuesta["error"] = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(respuesta.ToString(Formatting.None));
            try
            {
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // el cliente ya no espera la respuesta
        }
    }

    JArray Tabla(string tabla) => (JArray)datos[tabla];

    static JToken Valor(JToken o, string campo) => ((JObject)o).GetValue(campo, StringComparison.OrdinalIgnoreCase);

    JToken DelPedido(string campo) => Valor(pedido, campo);

    // Número del pedido; con tabla, además exige que exista ese id en ella.
    int Numero(string campo, string tabla = null) => tabla == null ? (int)DelPedido(campo) : (int)Buscar(tabla, (int)DelPedido(campo), campo.Substring(2).ToLower())["id"];

    JObject Buscar(string tabla, int id, string nombre) =>
        Tabla(tabla).Children<JObject>().FirstOrDefault(o => (int)o["id"] == id) ?? throw new Exception($"No existe {nombre} con id {id}.");

    IEnumerable<JObject> FilasCon(string tabla, string campo, int valor) => Tabla(tabla).Children<JObject>().Where(o => (int)o[campo] == valor).ToList();

    JObject Agregar(string tabla, JObject o)
    {
        o["id"] = Tabla(tabla).Select(x => (int)x["id"]).DefaultIfEmpty().Max() + 1;
        Tabla(tabla).Add(o);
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
        JObject col = Tabla("colaboradores").Children<JObject>().FirstOrDefault(o => Rut((string)o["rut"]) == Rut((string)DelPedido("rut")));
        if (col == null || (string)col["password"] != (string)DelPedido("password")) throw new Exception("RUT o contraseña incorrectos.");
        return col;
    }

    JArray Stock(int? ubicacion)
    {
        var stock = FilasCon("stock", "idProducto", Numero("IdProducto", "productos"));
        int sucursal = Numero("IdSucursal", "sucursales");
        return new JArray(stock.Where(s => (int)s["idSucursal"] == sucursal && (ubicacion == null || (int)s["idUbicacionStock"] == ubicacion))
            .Select(s => { var o = (JObject)s.DeepClone(); o["ubicacionStockNombre"] = Buscar("ubicacionesStock", (int)s["idUbicacionStock"], "ubicación")["nombreUbicacion"]; return o; }));
    }

    // Activo: no dado de baja y hoy dentro de sus fechas (sin fecha de término si SinTermino).
    static bool Activo(JToken x) => (bool)x["estado"] && ((DateTime?)x["fechaInicio"] ?? DateTime.Today).Date <= DateTime.Today
        && ((bool)x["sinTermino"] || ((DateTime?)x["fechaTermino"] ?? DateTime.Today).Date >= DateTime.Today);

    JObject NuevoDescuento()
    {
        Numero("IdSucursal", "sucursales");
        JObject descuento = Camel(pedido);
        descuento.Remove("idProducto");
        descuento.Remove("idServicio");
        descuento["fechaModificacion"] = DateTime.Now;
        descuento["estado"] = true;
        return Agregar("descuentos", descuento);
    }

    JToken Relacionar(string tabla, string campo, int id, string texto)
    {
        JObject descuento = NuevoDescuento();
        Agregar(tabla, new JObject { ["idDescuento"] = descuento["id"], [campo] = id });
        return Creado(texto, descuento);
    }

    // Relaciones activas descuento-producto o descuento-servicio de la sucursal pedida (y, con campoPedido, del ítem pedido).
    List<(JToken relacion, JObject descuento, JObject item)> Relaciones(string tabla, string campo, string tablaItem, string campoPedido = null)
    {
        int sucursal = Numero("IdSucursal", "sucursales");
        int? idItem = campoPedido == null ? (int?)null : Numero(campoPedido, tablaItem);
        return Tabla(tabla).Select(r => (r, descuento: Buscar("descuentos", (int)r["idDescuento"], "descuento"), item: Buscar(tablaItem, (int)r[campo], campo)))
            .Where(t => (int)t.descuento["idSucursal"] == sucursal && Activo(t.descuento) && (idItem == null || (int)t.item["id"] == idItem)).ToList();
    }

    static DateTime Lunes() => DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

    JArray Ordenes(Func<DateTime, bool> fecha) => new JArray(FilasCon("ordenes", "idSucursal", Numero("IdSucursal", "sucursales")).Where(o => fecha((DateTime)o["fechaModificacion"])));

    // Pagos o retiros de las cajas de la sucursal en el mes y año pedidos.
    IEnumerable<JToken> DelMes(string tabla, string campoFecha)
    {
        var cajas = FilasCon("cajas", "idSucursal", Numero("IdSucursal", "sucursales")).Select(x => (int)x["id"]).ToList();
        int mes = Numero("Mes"), año = Numero("Año");
        return Tabla(tabla).Where(x => cajas.Contains((int)x["idCaja"]) && ((DateTime)x[campoFecha]).Month == mes && ((DateTime)x[campoFecha]).Year == año);
    }

    JToken Retiro(JToken r)
    {
        JObject o = (JObject)r.DeepClone(), caja = Buscar("cajas", (int)r["idCaja"], "caja");
        o["nombreSucursal"] = Buscar("sucursales", (int)caja["idSucursal"], "sucursal")["nombre"];
        o["nombreCajero"] = Buscar("colaboradores", (int)r["idCajero"], "colaborador")["nombre"];
        return o;
    }
}
