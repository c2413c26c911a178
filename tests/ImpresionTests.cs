// PrinterSelector desde la escena del ejemplo: lo impreso llega a la impresora PDF de CUPS
// (cups-pdf) con el texto que el código dibujó (pdftotext); de los recibos en papel térmico (alto 0), que la
// impresión de Mono deja en blanco, se comprueba que el trabajo llegó ("... enviado a la impresora", sin error).
// Los HTML y CSV se escriben bajo Application.persistentDataPath con las cifras de los datos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ImpresionTests : IDisposable
{
    /// <summary>
    /// One scene per test instance: xUnit builds a new class for each test and calls Dispose after
    /// it.
    /// </summary>
    readonly EscenaDePrueba e = new EscenaDePrueba();
    /// <summary>
    /// Holds the messages Unity logs after the constructor, in the form Anotar gives them.
    /// </summary>
    readonly List<string> logs = new List<string>();
    /// <summary>
    /// Output of the selector's first activation, kept so a test can check what it loaded from
    /// PlayerPrefs.
    /// </summary>
    readonly string inicio;

    public ImpresionTests()
    {
        e.Entrar();
        // The preference is saved before the selector is activated, so activation finds it as a
        // printer chosen earlier.
        PlayerPrefs.SetString("LastSelectedPrinter", "PDF"); // la elegida en una sesión anterior
        inicio = e.Correr("PrinterSelector.gameObject.SetActive true");
        // The log handler is attached only after activation, so the start-up messages are in
        // inicio and not in logs.
        Application.logMessageReceived += Anotar;
    }

    /// <summary>
    /// Plain logs are stored as they are, and other types get a "[Type] " prefix, which is the same
    /// form as the "[Error] ..." lines in the Correr output.
    /// </summary>
    void Anotar(string texto, string traza, LogType tipo) => logs.Add(tipo == LogType.Log ? texto : "[" + tipo + "] " + texto);

    public void Dispose()
    {
        Application.logMessageReceived -= Anotar;
        e.Dispose();
    }

    // El texto del PDF que la línea mandó a la impresora.
    string Imprimir(string linea) => Impresora.Imprimir(() => e.Correr(linea));

    // Un recibo en papel térmico: llegó a la impresora, sin error.
    void Enviado(string linea, string log)
    {
        // The list is cleared first, so the assertion sees only this print job. It expects exactly
        // one message: the given text followed by the printer name PDF.
        logs.Clear();
        Imprimir(linea);
        Assert.Equal(new[] { log + "PDF" }, logs);
    }

    // El archivo que el código escribió y abrió (OpenURL).
    static string Archivo(string salida)
    {
        string url = salida.Split('\n').Last(l => l.StartsWith("OpenURL: file:///"));
        Assert.StartsWith(Application.persistentDataPath, url.Substring(17));
        return File.ReadAllText(url.Substring(17));
    }

    [Fact]
    public void ListaLasImpresorasInstaladasYRecuerdaLaElegida()
    {
        Assert.EndsWith("Impresora cargada desde PlayerPrefs: PDF\n", inicio);
        // Choosing index 0 saves PDF. Deactivating and reactivating the selector reloads it from
        // PlayerPrefs, and GetSelectedPrinter returns it.
        string s = e.Correr("ver PrinterSelector.printerDropdown.options", "ver PrinterSelector", "PrinterSelector.printerDropdown.onValueChanged.Invoke 0",
            "PrinterSelector.gameObject.SetActive false", "PrinterSelector.gameObject.SetActive true", "PrinterSelector.GetSelectedPrinter");
        Assert.Equal("[{\"text\":\"PDF\"}]\nprinterDropdown: PDF\n[BotonImprimirVoucher]\nImpresora seleccionada: PDF\nImpresora cargada desde PlayerPrefs: PDF\n= \"PDF\"\n", s);
    }

    [Fact]
    public void ImprimeLaCotizacionElegidaSuRetiroDeBodegaYSuCodigo()
    {
        // Opening the first quotation in the list makes 101 the document that the next print calls
        // use.
        Assert.Contains("Output_Text: Cotización N° Documento : 101\n[BotonImprimirCotizacion]\n", e.Correr("CotizacionesHandler.gameObject.SetActive true",
            "CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.1.onClick.Invoke", "PrinterSelector.FormularioImprimirCotizacion", "ver PrinterSelector"));
        Enviado("PrinterSelector.PrintDocument", "Documento enviado a la impresora: ");
        Enviado("PrinterSelector.PrintRetiroDeBodega", "Guía de despacho enviada a la impresora: ");
        // Unlike the thermal receipts, the coded voucher prints text that pdftotext can read back,
        // so its content is checked.
        Assert.StartsWith("Cotización\n\n101\n\nFecha : ", Imprimir("PrinterSelector.ImprimirVoucherEnCodigo"));
    }

    [Fact]
    public void EscribeElHtmlDelDocumentoElegidoYLoAbre()
    {
        string html = Archivo(e.Correr("DocumentosHandler.gameObject.SetActive true", "DocumentosHandler.SolicitarDocumentos",
            "DocumentosHandler.ColumnTransform.1.onClick.Invoke", "PrinterSelector.GenerarHTMLDocumentoYAbrir"));
        foreach (string texto in new[] { "<h1>Factura <br /> Nº 5001</h1>", "Taller y Repuestos Andes SpA - RUT: 76.543.210-3", "<strong>Vendedor:</strong> Pedro Soto",
            "<tr><td>Aceite 5W30 4 litros</td><td>4</td><td>28.990</td><td></td><td>$115.960</td></tr><tr><td>Filtro de aceite</td><td>4</td><td>5.990</td><td></td><td>$23.960</td></tr>",
            "Neto: $117.580", "IVA 19%: $22.340", "TOTAL: $139.920" })
            Assert.Contains(texto, html);
    }

    [Fact]
    public void CierreDeCajaSeImprimeYSeEscribeConLosTotalesDelDia()
    {
        Assert.Contains("Output_Text: Imprimir Cierre de Caja Caja Providencia\n", e.Correr("ReporteDelDia.gameObject.SetActive true", "PrinterSelector.FormularioCierreDeCaja", "ver PrinterSelector"));
        Enviado("PrinterSelector.PrintCierreDeCaja", "Cierre de caja enviado a la impresora: ");
        string html = Archivo(e.Correr("PrinterSelector.PrintCierreDeCajaHTML"));
        Assert.Contains("<tr><td>11:30</td><td>TRF-1001</td><td style='text-align:right;'>$139.920</td></tr><tr><td>12:30</td><td>BOL-7001</td><td style='text-align:right;'>$20.990</td></tr>", html);
        // The amounts built with N0 use the test's current culture, so they expect the same group
        // separator that the code writes.
        foreach (string texto in new[] { $"Efectivo: ${10495m:N0}<", "Crédito: $0<", $"Débito: ${10495m:N0}<", $"Transferencias: ${139920m:N0}<", $"Total del día: ${160910m:N0}<" })
            Assert.Contains(texto, html);
    }

    [Fact]
    public void LaOTElegidaSeImprimeEnA4YSeEscribeSuHtml()
    {
        // Before an OT has been selected, PrintOT only logs an error.
        Assert.Equal("[Error] Sin datos de OT.\n", e.Correr("PrinterSelector.PrintOT"));
        e.Correr("ListasOTHandler.gameObject.SetActive true", "ListasOTHandler.ColumnTransform.4.Seleccionar");
        string pdf = Imprimir("PrinterSelector.PrintOT");
        foreach (string texto in new[] { "Orden de Trabajo - N° 1004\n", "Cerrado\n", "Camila Rivas\n", "Patente: DFGH78\n", "Mantención de los 49000 km\n", "No hay productos en esta OT.\n", "SRV-2\n" })
            Assert.Contains(texto, pdf);
        string html = Archivo(e.Correr("PrinterSelector.PrintOTHTML"));
        Assert.Contains($"<tr><td>Cambio de aceite</td><td>Luis Mu&#241;oz</td><td>${15000m:N0}</td></tr><tr><td>Cambio de filtro de aire</td><td>Carla D&#237;az</td><td>${10000m:N0}</td></tr>", html);
        Assert.Contains("<strong>Total Productos:</strong> $0<br>", html);
        Assert.Contains($"<strong>TOTAL GENERAL:</strong> ${25000m:N0}\n", html);

        e.Correr("ListasOTHandler.ColumnTransform.1.Seleccionar");
        // Adding 45 copies of the second item to the selected OT makes the list long enough to run
        // past one A4 page. pdftotext puts a form feed between pages, so the split gives one
        // string per page.
        var items = e.Componente<DataManager>().OTActual.ListaItem.Items;
        items.AddRange(Enumerable.Repeat(items[1], 45));
        string[] paginas = Imprimir("PrinterSelector.PrintOT").Split('\f');
        // The "No disponible" text may fall on either of the first two pages. The client signature
        // has to come after the item list, on the second page.
        Assert.Contains("No disponible\n", paginas[0] + paginas[1]);
        Assert.Contains("Firma Cliente recibe conforme", paginas[1]);
    }

    [Fact]
    public void ImprimeElRetiroQueLeEntreganYAvisaSiNoHayUno()
    {
        // Without a withdrawal selected, the form shows the not-found modal. The print call then
        // receives the second withdrawal of the day directly.
        Assert.Contains("Modal: Retiro no econtrado\n", e.Correr("ReporteDelDia.gameObject.SetActive true", "PrinterSelector.FormularioImprimirRetiro"));
        Enviado("PrinterSelector.PrintRetiroDeEfectivo DataManager.retirosDelDia.1", "Comprobante Retiro de Efectivo enviado a la impresora: ");
    }

    [Fact]
    public void ReporteMensualEnHtmlYCsvConLosTotalesDelMesMenosRetiros()
    {
        DateTime hoy = DateTime.Today;
        // The sample sales are dated by days before today, so only the days that fall in the
        // current month are expected. Near the start of a month, some of them drop out.
        var dias = new[] { (0, 160910m), (-1, 15980m), (-2, 110980m), (-5, 17990m) }.Where(p => hoy.AddDays(p.Item1).Month == hoy.Month).ToArray();
        decimal total = dias.Sum(p => p.Item2), retiros = new[] { (0, 80000m), (-2, 20000m) }.Where(p => hoy.AddDays(p.Item1).Month == hoy.Month).Sum(p => p.Item2);
        e.Correr("ReporteDelMes.gameObject.SetActive true", "ReporteDelMes.SolicitarListaVentas");

        string html = Archivo(e.Correr("PrinterSelector.ImprimirReporteMensualHtml"));
        // One row per day, not counting the colspan rows for withdrawals and the monthly total.
        // Example: if all four days are in this month, the total is 160910 + 15980 + 110980 +
        // 17990 = 305860, and with withdrawals of 100000 the monthly figure is 205860.
        Assert.Equal(dias.Length, html.Split('\n').Count(l => l.StartsWith("<tr><td style='text-align:left;'>") && !l.Contains("colspan")));
        Assert.Contains($"<th>{total:N0}</th></tr>\n<tr><td style='text-align:left;' colspan='7'><strong>Retiros del mes</strong></td><td>{retiros:N0}</td></tr>\n" +
            $"<tr><td style='text-align:left;' colspan='7'><strong>Total Mensual</strong></td><td>{total - retiros:N0}</td></tr>", html);

        string[] csv = Archivo(e.Correr("PrinterSelector.ImprimirReporteMensualExcel")).Split('\n');
        // The CSV has four more lines than days. The day total is at index days + 1 and the net
        // after withdrawals is at index days + 2.
        Assert.Equal(dias.Length + 4, csv.Length);
        Assert.Equal(total, decimal.Parse(csv[dias.Length + 1].Split(',').Last()));
        Assert.Equal(total - retiros, decimal.Parse(csv[dias.Length + 2].Split(',').Last()));

        // Con coma decimal en la cultura del equipo, los montos con decimales no abren columnas.
        CultureInfo cultura = CultureInfo.CurrentCulture;
        // In es-CL the decimal separator is a comma, so 1500.5 would split a field if written as
        // text. The original culture is restored in finally, even if generating the file throws.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("es-CL");
        try { e.Componente<PrinterSelector>().GenerarExcelReporteMensual(new List<TotalesRecaudadosPorDiaViewModel> { new TotalesRecaudadosPorDiaViewModel { Fecha = hoy, Efectivo = 1500.5m, TotalRecaudado = 1500.5m } }, 0.5m); }
        finally { CultureInfo.CurrentCulture = cultura; }
        Assert.All(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "ReporteMensual.csv")), l => Assert.Equal(8, l.Split(',').Length));
    }

    [Fact]
    public void ResumenPorCategoriaDeLoVendidoEnHtmlYCsv()
    {
        var vendidos = new List<ItemVendidoViewModel>
        {
            new ItemVendidoViewModel { TipoItem = (int)TipoItemEnum.Producto, Categoria = 1, Cantidad = 2, ValorTotal = 11980 },
            new ItemVendidoViewModel { TipoItem = (int)TipoItemEnum.Producto, Categoria = 2, Cantidad = 2, ValorTotal = 55081 },
            new ItemVendidoViewModel { TipoItem = (int)TipoItemEnum.Producto, Categoria = 1, Cantidad = 1, ValorTotal = 7990 },
            new ItemVendidoViewModel { TipoItem = (int)TipoItemEnum.Servicio, Categoria = 2, Cantidad = 1, ValorTotal = 25000 },
            new ItemVendidoViewModel { TipoItem = 3, Cantidad = 1, ValorTotal = 3000 }
        };
        var impresora = e.Componente<PrinterSelector>();
        impresora.GenerarHTMLResumenPorCategoriaYAbrir(vendidos);
        impresora.GenerarExcelResumenPorCategoria(vendidos);

        // Single fails if the pattern matches no file or more than one.
        string html = File.ReadAllText(Directory.GetFiles(Application.persistentDataPath, "Resumen_Ventas_Categorias_*.html").Single());
        // Category 1 adds 11980 + 7990 = 19970 over 3 units. The item with TipoItem 3 and no
        // category becomes "Sin categoría". Products add up to 11980 + 55081 + 7990 = 75051, and
        // adding the 25000 service and the 3000 extra gives 103051.
        Assert.Contains($"<tr><td>1</td><td style='text-align:left;'>FILTROS</td><td>3</td><td>{19970m:N0}</td></tr>\n" +
            $"<tr><td>2</td><td style='text-align:left;'>LUBRICANTES</td><td>2</td><td>{55081m:N0}</td></tr>\n" +
            $"<tr><td>3</td><td style='text-align:left;'>FRENOS</td><td>1</td><td>{25000m:N0}</td></tr>\n" +
            $"<tr><td>4</td><td style='text-align:left;'>Sin categor&#237;a</td><td>1</td><td>{3000m:N0}</td></tr>\n", html);
        Assert.Contains($"Total Productos</th><td>{75051m:N0}</td></tr>", html);
        Assert.Contains($"Total General</th><td>{103051m:N0}</td></tr>", html);

        string csv = File.ReadAllText(Directory.GetFiles(Application.persistentDataPath, "Resumen_Ventas_Categorias_*.csv").Single());
        Assert.Equal("N°,Categoría,Cantidad Total,Valor Total\n1,FILTROS,3,19970\n2,LUBRICANTES,2,55081\n3,FRENOS,1,25000\n4,Sin categoría,1,3000\n,,,\n" +
            ",Total Productos,,75051\n,Total Servicios,,25000\n,Total Cargos Extra,,3000\n,TOTAL GENERAL,,103051\n", csv.Replace("\r", ""));
    }

    [Fact]
    public void MuestraElProductoEImprimeSuFlejeConCodigoDeBarras()
    {
        // The argument 3 is the product code, and the form shows that product's code and
        // description.
        Assert.Contains("Output_Text: Cod: AC-5W30 , Desc: Aceite 5W30 4 litros\n[BotonImprimirFlejeProducto]\n", e.Correr("PrinterSelector.FormularioFlejeProducto 3", "ver PrinterSelector"));
        Assert.Matches("^Aceite 5W30.*\n\nAC-5W30\n", Imprimir("PrinterSelector.ImprimirFlejeProducto"));
    }

    [Fact]
    public void PaginaDePruebaYLaPruebaPorNotepadQueAvisaSuError()
    {
        Assert.Contains("[BotonImprimirPruebaTexto]\n", e.Correr("PrinterSelector.ModoDePrueba", "ver PrinterSelector"));
        Assert.StartsWith("PRUEBA DE IMPRESIÓN SEGURA\nFecha: ", Imprimir("PrinterSelector.PrintTextoPlanoDefensivo"));
        // The Notepad route is expected to log an error here, yet prueba.txt is still written with
        // the test text.
        string s = e.Correr("PrinterSelector.PrintPruebaBasicaPorNotepad");
        Assert.Contains("[Error] Error en impresión básica: ", s);
        Assert.StartsWith("TEST DE IMPRESIÓN BÁSICA\nFecha: ", File.ReadAllText(Path.Combine(Application.persistentDataPath, "prueba.txt")));
    }
}
