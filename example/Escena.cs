/*
 * Builds, in code, the object tree a loaded Unity scene would hold and wires it up. The
 * constructor creates one inactive root per screen type plus the Prefabs and PantallaCarga roots.
 * It fills every serialized field by reflection through Llenar and Valor, applies the special
 * cases in Ajustes, registers listeners in Eventos, and only then activates five roots. A null
 * object field is resolved to one of four things: a scene component of the same type, a shared row
 * prefab, a shared ScriptableObject keyed by name, or a new child object. Eventos finds events
 * only through the assets dictionary that Llenar fills, so Llenar must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// La escena que Unity cargaría, armada en código: un objeto por pantalla, sus campos serializados
// llenos (objetos de UI hijos, prefabs de filas, un asset por nombre de evento) y los eventos registrados.
public class Escena
{
    /// <summary>
    /// Only the fields declared at one level of the hierarchy, public or not. Serializados walks
    /// the levels itself, so no field is returned twice.
    /// </summary>
    const BindingFlags Declarados = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Screen components, each placed on its own root named after the type. Interprete reaches them
    /// by that name, and Valor hands them to any null field of a matching type.
    /// </summary>
    static readonly Type[] Pantallas =
    {
        typeof(DataManager), typeof(ApiController), typeof(LoggerPersistente), typeof(LoginHandler), typeof(HomeHandler),
        typeof(ModalHandler), typeof(ModalAdmin), typeof(ModalConfirmacion), typeof(FormulariosHandler), typeof(InpunfieldConCalculo),
        typeof(ListasOTHandler), typeof(OTHandler), typeof(ServicioOperadorHandler), typeof(CotizacionesHandler), typeof(PosHandler),
        typeof(DocumentosHandler), typeof(FacturasNegocioHandler), typeof(StockNegocioHandler), typeof(FacturaHandler),
        typeof(NavegacionInputFields), typeof(ServiciosHandler), typeof(ReporteDelDia), typeof(ReporteDelMes), typeof(PrinterSelector)
    };

    /// <summary>
    /// Every root created by Raiz, in creation order. Interprete.Resolver looks objects up here by
    /// name.
    /// </summary>
    public readonly List<GameObject> Raices = new List<GameObject>();
    /// <summary>
    /// The screen components in Pantallas order. Componente and Valor search them with OfType and
    /// IsInstanceOfType, so the first match wins.
    /// </summary>
    readonly List<MonoBehaviour> componentes = new List<MonoBehaviour>();
    /// <summary>
    /// One event or value asset per key built in Valor. Eventos registers listeners by these same
    /// keys.
    /// </summary>
    readonly Dictionary<string, ScriptableObject> assets = new Dictionary<string, ScriptableObject>();
    /// <summary>
    /// One row prefab per Fila type, created on first request and shared by every field of that
    /// type.
    /// </summary>
    readonly Dictionary<Type, MonoBehaviour> prefabs = new Dictionary<Type, MonoBehaviour>();
    /// <summary>
    /// Names that got a specific listener, so the last loop in Eventos can give every other event a
    /// logging one.
    /// </summary>
    readonly HashSet<string> registrados = new HashSet<string>();
    /// <summary>
    /// Parent of the row prefabs, and the loading screen that OnCargaScreen and OffCargaScreen turn
    /// on and off.
    /// </summary>
    readonly GameObject prefabsRaiz, carga;

    public Escena()
    {
        prefabsRaiz = Raiz("Prefabs");
        carga = Raiz("PantallaCarga");
        // Every component is added before any field is filled, so Valor can hand a screen to a
        // field even when that screen comes later in Pantallas.
        foreach (Type t in Pantallas) componentes.Add((MonoBehaviour)Agregar(Raiz(t.Name), t));
        foreach (string nombre in new[] { "Formulario1", "Formulario2" }) Hijo(nombre, Componente<FormulariosHandler>().transform);
        foreach (MonoBehaviour c in componentes) Llenar(c);
        Ajustes();
        Eventos();
        // Activation comes last, once fields and listeners are in place. Only these five roots
        // start active; the other screens stay hidden until an event or a command turns them on.
        foreach (Type t in new[] { typeof(DataManager), typeof(ApiController), typeof(LoggerPersistente), typeof(NavegacionInputFields), typeof(LoginHandler) })
            Raices.First(r => r.name == t.Name).SetActive(true);
    }

    /// <summary>
    /// Throws if no screen component is of type T, since First has no fallback.
    /// </summary>
    public T Componente<T>() => componentes.OfType<T>().First();

    /// <summary>
    /// Roots start inactive and are registered in Raices; the constructor decides which ones to
    /// turn on.
    /// </summary>
    GameObject Raiz(string nombre)
    {
        var go = new GameObject(nombre);
        go.SetActive(false);
        Raices.Add(go);
        return go;
    }

    static GameObject Hijo(string nombre, Transform padre)
    {
        var go = new GameObject(nombre);
        go.transform.SetParent(padre);
        return go;
    }

    /// <summary>
    /// Calls the generic AddComponent with a type known only at run time, through
    /// MakeGenericMethod.
    /// </summary>
    static Component Agregar(GameObject go, Type t) =>
        (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t).Invoke(go, null);

    // Como el inspector: primero los campos de la clase base.
    static IEnumerable<FieldInfo> Serializados(Type tipo)
    {
        var tipos = new List<Type>();
        // Collects the type and its bases up to the first type from the engine's own assembly,
        // inserting each at the front. For FilaVenta this gives FilaVentaMes, then FilaVenta.
        for (Type t = tipo; t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType) tipos.Insert(0, t);
        // Private fields of base types count too, because each level is queried with DeclaredOnly
        // and NonPublic. Only public fields or those marked SerializeField are kept.
        return tipos.SelectMany(t => t.GetFields(Declarados)).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)));
    }

    // Cada campo nulo recibe lo que la escena tendría asignado en el inspector; los arreglos, los campos de su tipo.
    void Llenar(MonoBehaviour c)
    {
        var campos = Serializados(c.GetType()).ToList();
        foreach (FieldInfo f in campos.Where(f => !f.FieldType.IsArray))
        {
            // A Color with alpha 0, as an unset Color has, becomes white, or light grey when the
            // field name starts with odd. A Color that already has a visible alpha is left alone.
            if (f.FieldType == typeof(Color) && ((Color)f.GetValue(c)).a == 0)
                f.SetValue(c, f.Name.StartsWith("odd") ? new Color(0.9f, 0.9f, 0.9f) : Color.white);
            else if (f.GetValue(c) == null && typeof(Object).IsAssignableFrom(f.FieldType))
                f.SetValue(c, Valor(f.FieldType, f.Name, c));
        }
        // Arrays run after the single fields so they collect the values just filled. Each array
        // gets, in field order, the component's fields of exactly its element type: with inputs A
        // and B of type TMP_InputField, a TMP_InputField[] field becomes {A, B}. The array is
        // replaced even if it already had a value.
        foreach (FieldInfo f in campos.Where(f => f.FieldType.IsArray))
        {
            Type e = f.FieldType.GetElementType();
            object[] valores = campos.Where(g => g.FieldType == e).Select(g => g.GetValue(c)).ToArray();
            Array arreglo = Array.CreateInstance(e, valores.Length);
            Array.Copy(valores, arreglo, valores.Length);
            f.SetValue(c, arreglo);
        }
    }

    object Valor(Type t, string nombre, MonoBehaviour c)
    {
        if (typeof(ScriptableObject).IsAssignableFrom(t))
        {
            // Los eventos con id son de cada tipo de fila; el resto, uno por nombre en toda la escena.
            string clave = t == typeof(GameEventIntSO) ? c.GetType().Name + "." + nombre : nombre;
            // Each asset is created once per key and then shared. A FilaVoucher field
            // SeleccionarVoucher gets the key FilaVoucher.SeleccionarVoucher, separate from
            // FilaDocumento.SeleccionarVoucher, because GetType gives the runtime type. A
            // GameEventSO field named OffCargaScreen is the same asset in every component that has
            // one.
            if (!assets.TryGetValue(clave, out ScriptableObject so))
            {
                assets[clave] = so = (ScriptableObject)Activator.CreateInstance(t);
                so.name = clave;
            }
            return so;
        }
        // A field whose type matches a screen gets that screen. For example, the
        // ServicioOperadorHandler field of a row prefab gets the scene's handler.
        MonoBehaviour deLaEscena = componentes.FirstOrDefault(t.IsInstanceOfType);
        if (deLaEscena != null) return deLaEscena;
        // Every field of a Fila type points at the one prefab from Prefab, never at a fresh copy.
        if (t.Name.StartsWith("Fila")) return Prefab(t);
        // Anything else becomes a new child of the component, named after the field.
        GameObject go = Hijo(nombre, c.transform);
        if (t == typeof(GameObject)) return go;
        if (t == typeof(Transform))
        {
            // A Transform field gets a container that already holds one child, named Encabezado.
            Hijo("Encabezado", go.transform);
            return go.transform;
        }
        Component nuevo = Agregar(go, t);
        // The new component's own fields are filled the same way, recursing as deep as the types
        // go.
        if (nuevo is MonoBehaviour mb) Llenar(mb);
        return nuevo;
    }

    MonoBehaviour Prefab(Type t)
    {
        if (!prefabs.TryGetValue(t, out MonoBehaviour p))
        {
            // The prefab is stored before Llenar runs. A row with a field of its own type
            // therefore gets this same instance, instead of recursing without end.
            prefabs[t] = p = (MonoBehaviour)Agregar(Hijo(t.Name, prefabsRaiz.transform), t);
            Llenar(p);
        }
        return p;
    }

    T Prefab<T>() where T : MonoBehaviour => (T)Prefab(typeof(T));

    /// <summary>
    /// Reads a field by name, public or not, on the object's runtime type. If the name does not
    /// exist, GetField returns null and the call throws.
    /// </summary>
    static object Leer(object o, string campo) => o.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    static void Poner(object o, string campo, object valor) => o.GetType().GetField(campo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, valor);

    /// <summary>
    /// Rows without a button field get a Button on their own object, so a click on the row reaches
    /// the method wired below.
    /// </summary>
    static Button Boton(MonoBehaviour fila) => fila.gameObject.AddComponent<Button>();

    // Lo que una regla general no puede saber.
    void Ajustes()
    {
        foreach (MonoBehaviour login in new MonoBehaviour[] { Componente<LoginHandler>(), Componente<ModalAdmin>() })
        {
            // Llenar filled passwordInputField and Password_field separately. This masks the
            // screen's input and makes Password_field use that same input.
            var clave = (TMP_InputField)Leer(login, "passwordInputField");
            clave.contentType = TMP_InputField.ContentType.Password;
            Poner(Leer(login, "Password_field"), "inputField", clave);
        }

        // Los valores que se suman son otros que el resultado del cálculo.
        Componente<InpunfieldConCalculo>().valores = new[] { ScriptableObject.CreateInstance<SOFloat>(), ScriptableObject.CreateInstance<SOFloat>() };

        // These are the listeners the prefab would carry from the inspector. Without them, typing
        // in a row's inputs or clicking its buttons would do nothing.
        var factura = Prefab<FilaFactura>();
        factura.Cantidad_Input.onValueChanged.AddListener(factura.UpdateCantidad);
        factura.PrecioUnitario_Input.onValueChanged.AddListener(factura.UpdatePrecioUnitario);
        factura.Descuento_Porcentaje_Input.onValueChanged.AddListener(factura.UpdateDescuentoPorcentaje);
        factura.Valor_Input.onValueChanged.AddListener(factura.UpdateValor);
        factura.Buscar.onClick.AddListener(factura.BuscarProductoYActualizar);
        factura.Quitar.onClick.AddListener(factura.EliminarFila);

        var operador = Prefab<Fila_ServicioOperador>();
        // Four options in the order of the state ids, because Fila_ServicioOperador sends index
        // plus one: choosing Pausado sends state 3.
        operador.EstadoServicio.AddOptions(new List<string> { "Sin iniciar", "En proceso", "Pausado", "Finalizado" });
        operador.BotonOperador.onClick.AddListener(operador.ElegirOperador);
        operador.BotonQuitar.onClick.AddListener(operador.Quitar);
        var producto = Prefab<FilaFacturaProducto>();
        producto.boton.onClick.AddListener(producto.VerDocumento);
        // FilaVoucher derives from FilaDocumento, so both prefabs take the same Seleccionar.
        foreach (var fila in new FilaDocumento[] { Prefab<FilaDocumento>(), Prefab<FilaVoucher>() }) Boton(fila).onClick.AddListener(fila.Seleccionar);
        // Prefab returns the cached instance, so the button and the listener belong to the same
        // row.
        Boton(Prefab<FilaOrdenTrabajo>()).onClick.AddListener(Prefab<FilaOrdenTrabajo>().Seleccionar);
        Boton(Prefab<FilaServicio>()).onClick.AddListener(Prefab<FilaServicio>().Agregar);
        Boton(Prefab<FilaVenta>()).onClick.AddListener(Prefab<FilaVenta>().Seleccionar);
        // Filas de pantallas que esta escena no tiene: sus prefabs, para sus acciones.
        foreach (Type t in new[] { typeof(FilaCaja), typeof(FilaDescuento), typeof(FilaDescuentoProducto), typeof(FilaDescuentoSucursal),
            typeof(FilaDescuentoSucursalPOS), typeof(FilaDocumentoFactura), typeof(FilaCategoriaReporte) })
            Prefab(t);
    }

    /// <summary>
    /// Marks the name as handled and registers the listener. It throws KeyNotFoundException if no
    /// filled field created an asset with this name, and the cast fails if that asset is another
    /// event type.
    /// </summary>
    void Al(string evento, UnityAction accion)
    {
        registrados.Add(evento);
        ((GameEventSO)assets[evento]).RegisterListener(accion);
    }

    /// <summary>
    /// The same for id events, whose keys are TypeName.FieldName as built in Valor.
    /// </summary>
    void AlId(string evento, UnityAction<int> accion)
    {
        registrados.Add(evento);
        ((GameEventIntSO)assets[evento]).RegisterListener(accion);
    }

    void Eventos()
    {
        var login = Componente<LoginHandler>();
        var home = Componente<HomeHandler>();
        var modal = Componente<ModalHandler>();
        var operadores = Componente<ServicioOperadorHandler>();
        var facturas = Componente<FacturasNegocioHandler>();
        DataManager datos = Componente<DataManager>();

        // After the initial load, home takes over from login.
        Al("CargaInicialCompleta", () =>
        {
            home.Landing();
            home.gameObject.SetActive(true);
            login.gameObject.SetActive(false);
        });
        Al("CotizacionesRecibidas", Componente<CotizacionesHandler>().ActualizarListaCotizaciones);
        Al("DocumentosRecibidos", Componente<DocumentosHandler>().ActualizarListaDocumentos);
        // Lists the invoices, recomputes the stock total and closes the invoice loading panel, in
        // that order.
        Al("FacturasRecibidas", () =>
        {
            facturas.ListarFacturas();
            facturas.UpdateValorTotalStock();
            facturas.PanelCargaFactura.SetActive(false);
        });
        Al("OrdenesRecibidas", Componente<ListasOTHandler>().ActualizarListaOrdenes);
        Al("OrdenDeTrabajoRecibida", Componente<OTHandler>().MostrarOT);
        Al("OperadoresRecibidos", operadores.ActualizarListaOperadores);
        Al("ServiciosRecibidos", Componente<ServiciosHandler>().ListarServicios);
        // Both service lists redraw through the same method.
        Al("TiposServicioRecibidos", Componente<ServiciosHandler>().ListarServicios);
        Al("PagosDelDiaRecibidos", Componente<ReporteDelDia>().ActualizarListaVentas);
        Al("RetirosDelDiaRecibidos", Componente<ReporteDelDia>().SumarTotalEnRetiros);
        Al("TotalesDelMesRecibidos", Componente<ReporteDelMes>().ActualizarListaVentas);
        Al("RetirosDelMesRecibidos", Componente<ReporteDelMes>().SumarTotalEnRetiros);
        Al("StockRotacionRecibido", () =>
        {
            Componente<StockNegocioHandler>().MostrarStock();
            facturas.UpdateValorTotalStock();
        });
        // These two toggle the PantallaCarga root created in the constructor.
        Al("OnCargaScreen", () => carga.SetActive(true));
        Al("OffCargaScreen", () => carga.SetActive(false));
        // Modal carries a text, so it is registered by hand here and marked as handled.
        registrados.Add("Modal");
        ((GameEventStringSO)assets["Modal"]).RegisterListener(texto =>
        {
            Console.WriteLine("Modal: " + texto);
            modal.gameObject.SetActive(true);
            modal.UpdateOutText(texto);
        });

        AlId("FilaOrdenTrabajo.SeleccionarOT", Componente<OTHandler>().CargarOT);
        AlId("FilaVoucher.SeleccionarVoucher", Componente<CotizacionesHandler>().CargarCotizacion);
        AlId("FilaServicio.AgregarServicio", operadores.AgregarItemOperadorServicio);
        AlId("Fila_ServicioOperador.QuitarServicio", operadores.RemoverOperadorServicio);
        // Selecting a document looks it up once and stores it both as the consulted document and
        // as the one to print.
        AlId("FilaDocumento.SeleccionarVoucher", id => datos.documentoConsultado = datos.documentoParaImpresion = datos.ObtenerDocumentoPorId(id));

        // Eventos sin pantalla en esta escena: se muestra su nombre.
        foreach (var par in assets.Where(a => !registrados.Contains(a.Key)))
        {
            // Only plain events and id events get the fallback. Text events other than Modal, and
            // value assets such as SOFloat, receive nothing.
            string nombre = par.Key;
            if (par.Value is GameEventSO e) e.RegisterListener(() => Console.WriteLine("Evento: " + nombre));
            if (par.Value is GameEventIntSO i) i.RegisterListener(id => Console.WriteLine("Evento: " + nombre + " " + id));
        }
    }
}
