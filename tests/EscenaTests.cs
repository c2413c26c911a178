// Las pantallas desde la escena del ejemplo, con líneas escritas como en el programa, contra el reemplazo del
// back end; lo que se comprueba es lo que muestran "ver", la Modal y los eventos.
using System;
using System.Globalization;
using System.Linq;
using Xunit;

/// <summary>
/// Runs the screens of the sample scene through EscenaDePrueba. Each test starts a fresh scene and
/// server, usually logs in, then feeds lines written as in the program: field assignments, method
/// calls, button clicks, keys, and ver to print a component. The tests then check the printed
/// output. Assertions match exact fragments of that output, so the row layout, the dot thousands
/// and the dd-MM-yyyy dates are all part of what is tested. Expected dates are built from
/// DateTime.Today with day offsets, as the rows show them.
/// </summary>
public class EscenaTests
{
    /// <summary>
    /// Spanish formatting writes thousands with a dot, so 176890m with N0 gives 176.890, matching
    /// how the reports print totals.
    /// </summary>
    static readonly CultureInfo Es = CultureInfo.GetCultureInfo("es-ES");

    /// <summary>
    /// Keeps only modal messages and raised events from the output, in the order printed, so a test
    /// can compare the whole sequence.
    /// </summary>
    static string[] Avisos(string salida) => salida.Split('\n').Where(l => l.StartsWith("Modal:") || l.StartsWith("Evento:")).ToArray();

    /// <summary>
    /// Each table row is printed as a line starting with fila:, so this counts the rows shown.
    /// </summary>
    static int Filas(string salida) => salida.Split('\n').Count(l => l.StartsWith("fila:"));

    [Fact]
    public void LoginAvisaRechazaRecuerdaElRutYCargaLaSesion()
    {
        using var e = new EscenaDePrueba();
        // The first RUT differs from the accepted one only in its check digit, and the password is
        // empty; the modal lists both fields at once.
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut, Ingrese su clave de acceso.", e.Entrar("12.345.678-4", ""));
        Assert.Contains("Modal: RUT o contraseña incorrectos.", e.Entrar("12.345.678-5", "mala"));
        // Text typed while the screen was hidden is replaced on reactivation by the RUT entered in
        // the last login attempt.
        Assert.Contains("inputField: 12.345.678-5", e.Correr("LoginHandler.gameObject.SetActive false",
            "LoginHandler.Rut_field.inputField = otro", "LoginHandler.gameObject.SetActive true", "ver LoginHandler"));

        e.Entrar();
        // After a good login the session fields are read back one per line; ver prints strings in
        // quotes and booleans in lowercase.
        Assert.Equal("1\n0\n6\n4\n\"Taller y Repuestos Andes SpA\"\ntrue\nfalse\n", e.Correr("ver DataManager.Credenciales.id", "ver DataManager.tareasPendientes",
            "ver DataManager.colaboradores.Count", "ver DataManager.sucursales.Count", "ver DataManager.CasaMatriz.razon_social",
            "ver HomeHandler.gameObject.activeSelf", "ver LoginHandler.gameObject.activeSelf"));
    }

    [Fact]
    public void HomeMuestraLaSesionLaHoraYLaVersion()
    {
        using var e = new EscenaDePrueba();
        // A second user checks that the home screen shows that user's id, role, branch and city.
        // The time line shows today's date in the short d format, and only the Version prefix is
        // checked.
        e.Entrar("13.456.789-9", "clave123");
        string home = e.Correr("ver HomeHandler");
        foreach (string texto in new[] { "Id : 5", "Cargo : Vendedor", "Sucursal : Maipú", "Plaza : Santiago", "Nombre : Jorge Pérez",
            "Hora : " + DateTime.Today.ToString("d"), "Version: " })
            Assert.Contains(texto, home);
    }

    [Fact]
    public void ModalAdminValidaAdministradoresPorTipoYRechazaAlResto()
    {
        using var e = new EscenaDePrueba();
        string s = e.Correr("ModalAdmin.gameObject.SetActive true", "ModalAdmin.Rut_field.inputField = 12.345.678-5", "ModalAdmin.passwordInputField = admin123",
            "ModalAdmin.ValidarRetiro", "ModalAdmin.Login", "ModalAdmin.ValidarDescuentoEnValor", "ModalAdmin.Login", "ModalAdmin.ValidarOtros", "ModalAdmin.Login",
            "ModalAdmin.Rut_field.inputField = 15.678.901-1", "ModalAdmin.passwordInputField = clave123", "ModalAdmin.Login");
        // Each Validar call sets what the next Login means: with an administrator, the three
        // Logins raise three different events in order. A user who is not an administrator gets
        // the modal instead.
        Assert.Equal(new[] { "Evento: RetiroAutorizado", "Evento: DescuentoEnValorAutorizado", "Evento: AdministradorValidado",
            "Modal: El colaborador no es administrador." }, Avisos(s));
    }

    [Fact]
    public void ListaDeOTsPorPeriodoConPaginasFiltrosEstadosYColores()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("ListasOTHandler.elementosPorPagina = 2", "ListasOTHandler.gameObject.SetActive true",
            "ListasOTHandler.botonPaginaSiguiente.onClick.Invoke", "ver ListasOTHandler", "ver ListasOTHandler.ColumnTransform.2.Estado.color");
        // With 2 per page, the 5 orders take 3 pages (5 / 2 rounded up), and one press of next
        // shows page 2.
        Assert.Contains("paginaActualText: 2\nTotalPaginasText: 3\ntotalElementosText: 5\n", s);
        Assert.Contains("fila: 3 | " + DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy") + " | 1003 | CDFG56 | Accent | 9.876.543-3 | Transportes Lagos Ltda. | Ana Rojas | En Proceso | Cliente avisado vehículo listo\n", s);
        // Page 2 ends with order 1004, Cerrado, and the status color read from ColumnTransform
        // child 2 prints as red (r 1, g 0, b 0).
        Assert.Contains("| 1004 | DFGH78 | Rio | 18.765.432-7 | Camila Rivas | Ana Rojas | Cerrado | Cliente avisado y vehículo recibido\n{\"r\":1.0,\"g\":0.0,\"b\":0.0,\"a\":1.0}", s);

        string dia = e.Correr("ListasOTHandler.elementosPorPagina = 10", "ListasOTHandler.SolicitarOTsDia", "ver ListasOTHandler.ColumnTransform");
        string semana = e.Correr("ListasOTHandler.SolicitarOTsSemana", "ver ListasOTHandler.ColumnTransform");
        // Ten per page keeps the day and week lists on one page. Today's list has 2 orders,
        // including 1002; the week's list includes 1001 but not 1005.
        Assert.Equal(2, Filas(dia));
        Assert.Contains("| 1002 |", dia);
        Assert.Contains("| 1001 |", semana);
        Assert.DoesNotContain("| 1005 |", semana);

        s = e.Correr("ListasOTHandler.SolicitarTodasOTs", "ListasOTHandler.Descripcion_Input = pastillas", "ListasOTHandler.Rut_Input = 11.111.111",
            "tecla Return", "ver ListasOTHandler.ColumnTransform", "tecla Delete", "ver ListasOTHandler.totalElementosText");
        // Return applies the description and partial RUT filters together, leaving order 1005.
        // Delete then clears them, and the total goes back to 5.
        Assert.Equal(1, Filas(s));
        Assert.Contains("| 1005 | FGHJ90 | Versa | 11.111.111-1 | Juan Pérez | Ana Rojas | Cancelado | Cliente no responde\n", s);
        Assert.EndsWith("totalElementosText: 5\n", s);
        // A filter matching nothing shows 0 pages and disables both page buttons.
        Assert.Contains("TotalPaginasText: 0\ntotalElementosText: 0\nbotonPaginaSiguiente: deshabilitado\nbotonPaginaAnterior: deshabilitado\n",
            e.Correr("ListasOTHandler.Descripcion_Input = ninguna", "tecla Return", "ver ListasOTHandler"));
    }

    [Fact]
    public void ServiciosDeUnaOTConOperadoresEstadosTotalesYBloqueo()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("ListasOTHandler.gameObject.SetActive true", "ServicioOperadorHandler.gameObject.SetActive true", "ServiciosHandler.gameObject.SetActive true",
            "ListasOTHandler.ColumnTransform.1.Seleccionar", "ServiciosHandler.ColumnTransform.3.onClick.Invoke", "ver ServicioOperadorHandler");
        // Three services of 30, 20 and 90 minutes give 140 minutes, shown as 2 Horas 20 min.
        Assert.Contains("TiempoTotalEstimado: 2 Horas 20 min\nCantidadTotalServicios: 3\n", s);
        Assert.Contains("fila: 3 | Cambio de pastillas | Sin Operador Asignado! | 1 Hora 30 min | Sin iniciar\n", s);
        s = e.Correr("ServiciosHandler.ColumnTransform.3.onClick.Invoke", "ServicioOperadorHandler.ItemsTransform.4.EstadoServicio = En proceso", "ServicioOperadorHandler.elementosPorPagina = 2",
            "ServicioOperadorHandler.ActualizarLista", "ServicioOperadorHandler.botonPaginaSiguiente.onClick.Invoke", "ver ServicioOperadorHandler.ItemsTransform",
            "ServicioOperadorHandler.elementosPorPagina = 50", "ServicioOperadorHandler.RemoverOperadorServicio 3");
        // Clicking service row 3 again adds a second entry for the same service. With 2 per page,
        // the second page holds both entries for service 3, and the fourth item shows En proceso.
        Assert.StartsWith("AgregarOperadorServicio\n[Encabezado]\nfila: 3 | Cambio de pastillas | Sin Operador Asignado! | 1 Hora 30 min | Sin iniciar\n" +
            "fila: 3 | Cambio de pastillas | Sin Operador Asignado! | 1 Hora 30 min | En proceso\nRemoverOperadorServicio", s);

        s = e.Correr("ServicioOperadorHandler.ItemsTransform.3.BotonQuitar.onClick.Invoke", "ServicioOperadorHandler.ItemsTransform.1.BotonOperador.onClick.Invoke",
            "ServicioOperadorHandler.AsignarOperarioAServicio 3 1", "ServicioOperadorHandler.ItemsTransform.2.EstadoServicio = En proceso",
            "ver ServicioOperadorHandler", "ver OTHandler", "ServicioOperadorHandler.GetOperarios");
        // Two services remain, 30 + 20 = 50 minutes; service 1 has an operator and service 2 does
        // not.
        Assert.Contains("TiempoTotalEstimado: 50 min\nCantidadTotalServicios: 2\n[Encabezado]\n" +
            "fila: 1 | Cambio de aceite | Luis Muñoz | 30 min | Sin iniciar\nfila: 2 | Cambio de filtro de aire | Sin Operador Asignado! | 20 min | En proceso\n", s);
        Assert.Contains("NumeroOTText: N° OT : 1001\n", s);
        // The service list was changed and not saved, and the notice says so.
        Assert.Contains("AvisoCambiosText: Cambios sin guardar\n", s);
        // While service 2 has no operator, the modal asks for one operator per service.
        Assert.Contains("Modal: Debe asignar un operador por servicio.\n", s);

        s = e.Correr("ServicioOperadorHandler.FinalizarServicios", "ver ServicioOperadorHandler.ItemsTransform");
        // Finishing marks both remaining services Finalizado.
        Assert.Equal(2, s.Split('\n').Count(l => l.EndsWith("| Finalizado")));
        s = e.Correr("ServiciosHandler.PlazasDropdown.dropdown = Valparaíso", "ServiciosHandler.RecargarSucursales",
            "ListasOTHandler.ColumnTransform.4.Seleccionar", "ver ServicioOperadorHandler");
        // In the order selected here, a finished service has both row buttons disabled, and the
        // supervisor cannot be changed.
        Assert.Contains("fila: 2 | Cambio de filtro de aire | Carla Díaz | 20 min | Finalizado | deshabilitado | deshabilitado\nCambiarSupervisor: deshabilitado", s);
        // Selecting the first order again leaves CambiarSupervisor enabled.
        Assert.DoesNotContain("deshabilitado\n", e.Correr("ListasOTHandler.ColumnTransform.1.Seleccionar", "ver ServicioOperadorHandler.CambiarSupervisor"));
        // Removing the first item twice empties the list, and the page counters fall to 0.
        Assert.Contains("TotalPaginasText: 0\ntotalElementosText: 0\n", e.Correr("ServicioOperadorHandler.ItemsTransform.1.BotonQuitar.onClick.Invoke",
            "ServicioOperadorHandler.ItemsTransform.1.BotonQuitar.onClick.Invoke", "ver ServicioOperadorHandler"));
    }

    [Fact]
    public void CotizacionesSeListanFiltranYCarganEnElPOS()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("CotizacionesHandler.gameObject.SetActive true", "CotizacionesHandler.elementosPorPagina = 2", "CotizacionesHandler.SolicitarCotizaciones",
            "CotizacionesHandler.botonPaginaSiguiente.onClick.Invoke", "ver CotizacionesHandler.ColumnTransform", "ver CotizacionesHandler.TotalPaginasText");
        // The second page ends with quote 103, dated six days ago at 13:15, with its second column
        // empty.
        Assert.EndsWith("[Encabezado]\nfila: 103 |  | " + DateTime.Today.AddDays(-6).ToString("dd-MM-yyyy") + " 13:15 | 9.876.543-3 | Transportes Lagos Ltda. | Ana Rojas | 57.990\nTotalPaginasText: 2\n", s);

        s = e.Correr("CotizacionesHandler.searchNombre = maría", "CotizacionesHandler.AplicarFiltrosVoucher", "CotizacionesHandler.ColumnTransform.1.onClick.Invoke",
            "ver CotizacionesHandler", "ver PosHandler");
        // Lowercase maría finds María González's quote, and clicking its row loads quote 102 into
        // the POS.
        Assert.Equal(1, Filas(s));
        Assert.Contains("NumeroDocumentoText: N. Documento : 102\nRut_Text: Rut : 22.222.222-2\nNombreCliente_Text: Cliente : María González\n", s);
        // The POS total 63.071 is 55.081 + 7.990, the two cart lines.
        Assert.EndsWith("[BotonVoucher]\n[BotonModificarVoucher]\nCarroText: 2 x AC-5W30 Aceite 5W30 4 litros = 55.081\n1 x FR-010 Filtro de aire = 7.990\nTotalText: Total : 63.071\n", s);

        // Sin receptor, la cotización igual se carga; un filtro sin resultados deja las páginas en cero.
        e.Componente<DataManager>().documentos.ForEach(d => d.RutReceptor = d.NombreReceptor = null);
        s = e.Correr("CotizacionesHandler.ColumnTransform.1.onClick.Invoke", "ver CotizacionesHandler", "ver PosHandler.TotalText",
            "CotizacionesHandler.searchNombre = nadie", "CotizacionesHandler.AplicarFiltrosVoucher", "ver CotizacionesHandler.TotalPaginasText");
        // With null receptor fields, the labels keep their prefixes with nothing after them.
        Assert.Contains("Rut_Text: Rut : \nNombreCliente_Text: Cliente : \n", s);
        // The missing receptor leaves the POS total unchanged, and a filter without results gives
        // 0 pages.
        Assert.EndsWith("TotalText: Total : 63.071\nTotalPaginasText: 0\n", s);
    }

    [Fact]
    public void DocumentosFacturasYBoletasConSusTiposYFiltroPorCodigoInterno()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("DocumentosHandler.gameObject.SetActive true", "DocumentosHandler.botonPaginaSiguiente.onClick.Invoke",
            "DocumentosHandler.SolicitarDocumentos", "ver DocumentosHandler.ColumnTransform");
        // Pressing next before the documents are requested must not throw.
        Assert.DoesNotContain("Exception", s);
        // Substring(6, 5) takes the document number and its trailing space right after fila:, and
        // column 1 gives the type, e.g. 5001 Factura. Facturas are listed before boletas.
        Assert.Equal(new[] { "5001 Factura", "5002 Factura", "7001 Boleta", "7002 Boleta", "7003 Boleta" },
            s.Split('\n').Where(l => l.StartsWith("fila:")).Select(l => l.Substring(6, 5) + l.Split('|')[1].Trim()));
        s = e.Correr("DocumentosHandler.searchCodInterno = pf-200", "DocumentosHandler.AplicarFiltrosVoucher", "ver DocumentosHandler.ColumnTransform",
            "DocumentosHandler.LimpiarFiltrosVoucher", "ver DocumentosHandler.totalElementosText");
        // The internal code filter, given in lowercase, keeps only factura 5002; clearing the
        // filters brings back all 5.
        Assert.Equal(1, Filas(s));
        Assert.Contains("fila: 5002 | Factura |", s);
        Assert.EndsWith("totalElementosText: 5\n", s);
        Assert.Contains("TotalPaginasText: 0\ntotalElementosText: 0\nbotonPaginaSiguiente: deshabilitado\nbotonPaginaAnterior: deshabilitado\n",
            e.Correr("DocumentosHandler.searchNombre = nadie", "DocumentosHandler.AplicarFiltrosVoucher", "ver DocumentosHandler"));
    }

    [Fact]
    public void FacturasDeCompraDeUnProductoConCostosYValorEnStock()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("FacturasNegocioHandler.gameObject.SetActive true", "FacturasNegocioHandler.SolicitarFacturas 1", "StockNegocioHandler.SolicitarStock 1",
            "ver FacturasNegocioHandler", "FacturasNegocioHandler.GetDescuentosUltimaFactura");
        Assert.Contains("CostoUltimaFacturaText: 3.650\nCostoPromedioPonderadoText: 3.607\nValorEnStockText: 93.786\n", s);
        // The invoice rows for product 1 start with invoice 3350 at 3.650, the cost shown above as
        // the last one.
        Assert.Contains("fila: 1 | 3350 | Distribuidora Filtros Chile Ltda. | 3.650 | 6 |", s);
        Assert.Contains("fila: 3 | 3301 | Distribuidora Filtros Chile Ltda. | 3.500 | 24 |", s);
        Assert.Equal(3, Filas(s));
        // The invoice upload panel does not appear in this screen's output.
        Assert.DoesNotContain("[PanelCargaFactura]", s);
        // The output ends with the line printed by GetDescuentosUltimaFactura, whose amount 182.5
        // has a point and no thousands format.
        Assert.EndsWith("= 182.5\n", s);

        s = e.Correr("FacturasNegocioHandler.SolicitarFacturas 4", "ver FacturasNegocioHandler");
        // Product 4 has no invoices, so the costs and all page counters show 0.
        Assert.Contains("CostoUltimaFacturaText: 0\nCostoPromedioPonderadoText: 0\n", s);
        Assert.Contains("paginaActualText: 0\nTotalPaginasText: 0\ntotalElementosText: 0\n", s);
        // Product 2's last invoice cost is 4.200.
        Assert.Contains("CostoUltimaFacturaText: 4.200\n", e.Correr("FacturasNegocioHandler.SolicitarFacturas 2", "ver FacturasNegocioHandler"));
    }

    [Fact]
    public void ServiciosDeLaSucursalConFiltrosHorasYCambioDePlazaYSucursal()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("ServiciosHandler.gameObject.SetActive true", "ServiciosHandler.searchCategoria = frenos", "ServiciosHandler.searchCategoria.ActivateInputField",
            "tecla Delete", "ver ServiciosHandler.ColumnTransform");
        // Typing frenos filters by category. Delete pressed while that field is focused does not
        // clear the filter, so one row remains.
        Assert.Equal("[Encabezado]\nfila: 1 | 3 | Frenos | Cambio de pastillas | Cambio de pastillas delanteras | 25.000 | 5.000 | 1 Hora 30 min\n", s);

        s = e.Correr("ServiciosHandler.LimpiarFiltros", "ServiciosHandler.PlazasDropdown.dropdown = Valparaíso", "ServiciosHandler.SucursalDropdown.dropdown = Quilpué",
            "ServiciosHandler.RecargarSucursales", "ver ServiciosHandler");
        // Quilpué in Valparaíso has no services, so the count message and zero pages are shown.
        Assert.Contains("0 Servicios encontrados.\n", s);
        Assert.Contains("TotalPaginasText: 0\ntotalElementosText: 0\n", s);
        s = e.Correr("ServiciosHandler.SucursalDropdown.dropdown = Viña del Mar", "ServiciosHandler.RecargarSucursales", "ver ServiciosHandler");
        Assert.DoesNotContain("0 Servicios encontrados.", s);
        // Viña del Mar has one service, with a missing value shown as No ingresada, and the two
        // dropdowns show the selected plaza and branch.
        Assert.Contains("[Encabezado]\nfila: 1 | 7 | Mantención | Cambio de aceite | Cambio de aceite y filtro | 15.500 | No ingresada | 30 min\n" +
            "dropdown: Valparaíso\ndropdown: Viña del Mar\n", s);
    }

    [Fact]
    public void ReporteDelDiaConMediosDePagoYRetirosDeOtroDia()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("ReporteDelDia.gameObject.SetActive true", "ver ReporteDelDia");
        // TotalGeneral 160.910 is 10.495 debit + 10.495 cash + 139.920 transfers. TotalDiario is
        // that total minus the 80.000 withdrawn: 80.910.
        Assert.Contains("TotalGeneral: 160.910\nTotalCredito: 0\nTotalDebito: 10.495\nTotalEfectivo: 10.495\nTotalCtaCorriente: 0\nTotalCheque: 0\n" +
            "TotalTranferencias: 139.920\nTotalRetiros: 80.000\nTotalDiario: 80.910\n", s);
        Assert.Contains("fila: 2 |  | 10.495 | 10.495 | 0 | 0 | 0 | 0 | 20.990 | 12:30 | BOL-7001\n", s);

        DateTime antes = DateTime.Today.AddDays(-2);
        s = e.Correr("ReporteDelDia.date.Dia = " + antes.Day, "ReporteDelDia.date.Mes = " + antes.Month, "ReporteDelDia.date.Año = " + antes.Year,
            "ReporteDelDia.SolicitarListaVentas", "ver ReporteDelDia");
        Assert.Contains("TotalGeneral: 110.980\nTotalCredito: 66.588\n", s);
        // Two days ago: 110.980 in sales minus 20.000 withdrawn gives 90.980, from one sale.
        Assert.Contains("TotalRetiros: 20.000\nTotalDiario: 90.980\n", s);
        Assert.Equal(1, Filas(s));

        // A year without sales shows the 0 message; going back to a year with sales leaves
        // OutConsultaText out of the ver output.
        Assert.Contains("OutConsultaText: 0 Ventas encontradas.\ntotalElementosText: 0\n",
            e.Correr("ReporteDelDia.date.Año = 2020", "ReporteDelDia.SolicitarListaVentas", "ver ReporteDelDia.OutConsultaText", "ver ReporteDelDia.totalElementosText"));
        Assert.DoesNotContain("OutConsultaText", e.Correr("ReporteDelDia.date.Año = " + antes.Year, "ReporteDelDia.SolicitarListaVentas", "ver ReporteDelDia.OutConsultaText"));

        // 31 February is not a date, so the request shows an error modal instead.
        Assert.Contains("Modal: Error en fecha seleccionada: ", e.Correr("ReporteDelDia.date.Mes = 2", "ReporteDelDia.date.Dia = 31", "ReporteDelDia.SolicitarListaVentas"));
    }

    [Fact]
    public void ReporteDelMesSumaLosDiasMenosLosRetirosYMuestraLaImpresion()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        DateTime hoy = DateTime.Today;
        // The fixture's payments and withdrawals are listed by day offset from today, and only
        // those in the current month count, so the expected totals hold on any day. On the 2nd,
        // offsets 0 and -1 give 176.890 in sales and an 80.000 withdrawal.
        var pagos = new[] { (0, 160910m), (-1, 15980m), (-2, 110980m), (-5, 17990m) }.Where(p => hoy.AddDays(p.Item1).Month == hoy.Month).ToArray();
        decimal total = pagos.Sum(p => p.Item2), retiros = new[] { (0, 80000m), (-2, 20000m) }.Where(p => hoy.AddDays(p.Item1).Month == hoy.Month).Sum(p => p.Item2);

        string s = e.Correr("ReporteDelMes.gameObject.SetActive true", "ReporteDelMes.SolicitarListaVentas", "ver ReporteDelMes");
        Assert.Contains($"TotalGeneral: {total.ToString("N0", Es)}\n", s);
        Assert.Contains($"TotalRetiros: {retiros.ToString("N0", Es)}\nTotalDiario: {(total - retiros).ToString("N0", Es)}\n", s);
        // Today's row sums 10.495 + 10.495 + 139.920 = 160.910, and its number equals how many
        // payment days fall in the month.
        Assert.Contains($"fila: {pagos.Length} | {hoy.ToString("dd MMM", Es)} | 10.495 | 10.495 | 0 | 139.920 | 0 | 0 | 160.910\n", s);
        // The output ends with the print button.
        Assert.EndsWith("[BotonImpresion]\n", s);

        Assert.Contains("OutConsultaText: 0 Ventas encontradas.\ntotalElementosText: 0\n",
            e.Correr("ReporteDelMes.date.Año = 2020", "ReporteDelMes.SolicitarListaVentas", "ver ReporteDelMes.OutConsultaText", "ver ReporteDelMes.totalElementosText"));
        Assert.DoesNotContain("OutConsultaText", e.Correr("ReporteDelMes.date.Año = " + hoy.Year, "ReporteDelMes.SolicitarListaVentas", "ver ReporteDelMes.OutConsultaText"));
    }

    [Fact]
    public void FilasLanzanSusEventosConSusIds()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        string s = e.Correr("ReporteDelDia.gameObject.SetActive true", "ReporteDelDia.ventasTransform.2.onClick.Invoke",
            "FacturasNegocioHandler.gameObject.SetActive true", "FacturasNegocioHandler.SolicitarFacturas 1", "FacturasNegocioHandler.facturasContent.1.boton.onClick.Invoke",
            "DocumentosHandler.gameObject.SetActive true", "DocumentosHandler.SolicitarDocumentos", "DocumentosHandler.ColumnTransform.4.onClick.Invoke",
            "ver DataManager.documentoParaImpresion.NumeroDocumento", "Prefabs.FilaCaja.SetId 1", "Prefabs.FilaCaja.Modificar",
            "Prefabs.FilaDescuento.SetIdDescuento 2", "Prefabs.FilaDescuento.Editar", "Prefabs.FilaDescuentoProducto.SetId 3", "Prefabs.FilaDescuentoProducto.Quitar",
            "Prefabs.FilaDescuentoProducto.Modificar", "Prefabs.FilaDescuentoSucursal.SetIdDescuento 4", "Prefabs.FilaDescuentoSucursal.Editar",
            "Prefabs.FilaDescuentoSucursalPOS.SetIdDescuento 5", "Prefabs.FilaDescuentoSucursalPOS.AplicarDescuento", "Prefabs.FilaDocumentoFactura.SetId 6",
            "Prefabs.FilaDocumentoFactura.Seleccionar");
        // Each row raises its event with its own id. Clicked rows carry the id from the fixture
        // data, and the prefab rows carry the id set by SetId or SetIdDescuento;
        // FilaDescuentoProducto raises two events with the same id.
        Assert.Equal(new[] { "Evento: FilaVenta.SeleccionarDocumento 6", "Evento: FilaFacturaProducto.VerDescuento 10", "Evento: FilaCaja.modificarCaja 1",
            "Evento: FilaDescuento.EditarDescuento 2", "Evento: FilaDescuentoProducto.QuitarDescuento 3", "Evento: FilaDescuentoProducto.ModificarDescuento 3",
            "Evento: FilaDescuentoSucursal.EditarDescuento 4", "Evento: FilaDescuentoSucursalPOS.EditarDescuento 5",
            "Evento: FilaDocumentoFactura.SeleccionarDocumentoFactura 6" }, Avisos(s));
        // Clicking document row 4 sets documentoParaImpresion to that document, 7002, without
        // raising an event printed here.
        Assert.Contains("\n7002\n", s);
    }
}
