/*
 * Lets the user pick an installed printer, remembers that choice in PlayerPrefs, and turns records
 * held by DataManager.Instance into printed slips, A4 pages, or HTML and CSV files. Unity calls
 * Awake before the first OnEnable, so LoadPrinters fills the dropdown before
 * LoadLastSelectedPrinter restores the saved printer. selectedPrinter is the state shared by every
 * GDI+ print method, and each of them checks it first. The public Formulario methods write a
 * header label and show only the buttons for one document type, and those buttons then call the
 * matching Print, Imprimir or Generar method. GDI+ methods register a PrintPage lambda that lays
 * content out top to bottom by advancing a y coordinate. The HTML and CSV methods write a file
 * under persistentDataPath and open it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ZXing;
using ZXing.Common; // Para EncodingOptions y BitMatrix
using ZXing.Rendering; // Importar el espacio de nombres para IBarcodeRenderer
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;


/// <summary>
/// The individually named button fields are activated without null checks, so any button a
/// Formulario method shows must be assigned in the Inspector; only the entries of the Botones array
/// are checked for null.
/// </summary>
public class PrinterSelector : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that OnPrinterSelected writes the printer name under and
    /// LoadLastSelectedPrinter reads back on every enable.
    /// </summary>
    private const string PrinterPrefKey = "LastSelectedPrinter";
    /// <summary>
    /// Filled by LoadPrinters with the installed printer names, or with a single placeholder entry
    /// when none are installed.
    /// </summary>
    [SerializeField] private TMP_Dropdown printerDropdown; // Dropdown para seleccionar impresoras
    /// <summary>
    /// Label telling the user which document is about to print; the Formulario and Set*Header
    /// methods overwrite it with the current document type, number or name.
    /// </summary>
    [SerializeField] private TMP_Text Output_Text;

    /// <summary>
    /// Printer name assigned to PrinterSettings.PrinterName; set by LoadPrinters, OnPrinterSelected
    /// and LoadLastSelectedPrinter, and left null when no printer is installed, which makes every
    /// GDI+ print method log an error and return.
    /// </summary>
    private string selectedPrinter; // Variable para almacenar la impresora seleccionada
    [SerializeField] private string logoPath = "Assets/Resources/Logo.png"; // Ruta para el logo

    /// <summary>
    /// Line-length budget, in characters, that PrintRetiroDeBodega passes to PrintWrappedText; the
    /// other callers pass 40 directly instead of using this field.
    /// </summary>
    [SerializeField] private int maxCharsPerLine = 40; // Ajustar según el tamaño del papel y la fuente

    /// <summary>
    /// DesactivarBotones hides every non-null entry of this array; each Formulario method then
    /// re-enables the named buttons it needs, so those buttons must also be listed here to be
    /// hidden on other screens.
    /// </summary>
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonImprimirFlejeProducto;
    [SerializeField] private GameObject BotonImprimirVoucher;
    [SerializeField] private GameObject BotonImprimirVoucherEnCodigo;
    [SerializeField] private GameObject BotonImprimirOT;
    [SerializeField] private GameObject BotonImprimirOTWeb;
    [SerializeField] private GameObject BotonImprimirRetiroDeBodega;
    [SerializeField] private GameObject BotonImprimirPruebaLogo;
    [SerializeField] private GameObject BotonImprimirPruebaTexto;
    [SerializeField] private GameObject BotonImprimirCierreDeCaja;
    [SerializeField] private GameObject BotonImprimirCierreDeCajaWeb;
    [SerializeField] private GameObject BotonImprimirCotizacion;
    [SerializeField] private GameObject BotonImprimirRetiro;
    [SerializeField] private GameObject BotonImprimirComprobantePago;
    [SerializeField] private GameObject BotonImprimirComprobantePagoHTML;
    [SerializeField] private GameObject BotonImprimirVoucherHTML;
    [SerializeField] private GameObject BotonImprimirCotizacionHTML;
    [SerializeField] private GameObject BotonImprimirReporteMensualHTML;
    [SerializeField] private GameObject BotonImprimirReporteMensualExcel;

    /// <summary>
    /// Event raised with a message string when a header cannot be built because the record it
    /// describes is not loaded.
    /// </summary>
    public GameEventStringSO Modal;

    /// <summary>
    /// Product loaded by FormularioFlejeProducto and printed later by ImprimirFlejeProducto; it
    /// stays null when the id lookup finds nothing, and printing is then skipped.
    /// </summary>
    private Producto ProductoSeleccionado;

    private void Awake()
    {
        // Filling the dropdown here, before OnEnable runs, gives LoadLastSelectedPrinter real
        // options to search when it restores the saved name.
        LoadPrinters();
    }

    /// <summary>
    /// Hides every assigned button so that a caller can then show only the subset that applies;
    /// null slots in the array are skipped instead of throwing.
    /// </summary>
    public void DesactivarBotones()
    {
        // Este bucle recorre todos los botones y los desactiva
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false); // Desactivar el objeto (botón)
            }
        }
    }
    private void OnEnable()
    {
        // Each time the panel opens it falls back to showing only the voucher button, whatever
        // screen was shown last time.
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        // Intenta cargar la última impresora seleccionada
        LoadLastSelectedPrinter();
    }
    // Método cuando se selecciona una impresora
    private void OnPrinterSelected(int index)
    {
        // The option text is the exact printer name from PrinterSettings.InstalledPrinters, so it
        // can be used directly as PrinterName; when none are installed the placeholder text is the
        // only option and the dropdown is not interactable.
        selectedPrinter = printerDropdown.options[index].text;
        Debug.Log("Impresora seleccionada: " + selectedPrinter);

        // Guarda la impresora seleccionada en PlayerPrefs
        PlayerPrefs.SetString(PrinterPrefKey, selectedPrinter);
        // Writes PlayerPrefs to storage immediately rather than waiting for application quit, so
        // the choice is kept even if the app does not shut down normally.
        PlayerPrefs.Save();

    }
    // Método para cargar la última impresora seleccionada
    private void LoadLastSelectedPrinter()
    {
        // Restores the saved printer only when its exact name is still among the options;
        // otherwise selectedPrinter keeps the first installed printer that LoadPrinters chose.
        if (PlayerPrefs.HasKey(PrinterPrefKey))
        {
            string lastSelectedPrinter = PlayerPrefs.GetString(PrinterPrefKey);

            // Encuentra el índice de la impresora guardada en el dropdown
            int printerIndex = printerDropdown.options.FindIndex(option => option.text == lastSelectedPrinter);
            if (printerIndex != -1)
            {
                // Setting value moves the selection, and RefreshShownValue updates the caption so
                // it shows the restored printer name.
                printerDropdown.value = printerIndex;
                printerDropdown.RefreshShownValue();
                selectedPrinter = lastSelectedPrinter;
                Debug.Log("Impresora cargada desde PlayerPrefs: " + lastSelectedPrinter);
            }
            else
            {
                Debug.LogWarning("La impresora guardada no está disponible.");
            }
        }
        else
        {
            Debug.Log("No se encontró una impresora guardada.");
        }
    }


    public void PrintOT()
    {
        // Guards against a missing work order before any printer setup runs; the A4 layout
        // dereferences the order throughout.
        if (DataManager.Instance.OTActual == null)
        {
            Debug.LogError("Sin datos de OT.");
            return;
        }

        // GDI+ A4 print of the work order; PrintOTHTML produces the same content as a browser
        // page.
        PrintAltaOrdenDeTrabajo(DataManager.Instance.OTActual);

    }

    public void PrintOTHTML()
    {
        if (DataManager.Instance.OTActual == null)
        {
            Debug.LogError("Sin datos de OT.");
            return;
        }

        // Browser version of the work order; it also reads the order number from
        // DataManager.Instance.ordenConsultada rather than from this record.
        GenerarHTMLOrdenTrabajoYAbrir(DataManager.Instance.OTActual);

    }


    public void FormularioImprimirVoucher()
    {
        // The header is written before the buttons are reset; DesactivarBotones must run before
        // the SetActive(true) calls, or it would hide the buttons just shown.
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        BotonImprimirVoucherEnCodigo.SetActive(true);
        BotonImprimirVoucherHTML.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// Payment receipts offer the GDI+ print, the HTML version and the warehouse pick slip.
    /// </summary>
    public void FormularioImprimirComprobantePago()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirComprobantePago.SetActive(true);
        BotonImprimirComprobantePagoHTML.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// Quotes get only the printed and HTML versions; the pick slip button stays hidden.
    /// </summary>
    public void FormularioImprimirCotizacion()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirCotizacion.SetActive(true);
        BotonImprimirCotizacionHTML.SetActive(true);
    }


    public void FormularioImprimirOT()
    {
        // SetOTHeader raises the Modal message when no order is loaded, but the buttons are still
        // shown afterwards.
        SetOTHeader();
        DesactivarBotones();
        BotonImprimirOT.SetActive(true);
        BotonImprimirOTWeb.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// No header text is written here, so the label keeps whatever the previous screen left in it.
    /// </summary>
    public void FormularioImprimirReporteMensual()
    {
        DesactivarBotones();
        BotonImprimirReporteMensualHTML.SetActive(true);
        BotonImprimirReporteMensualExcel.SetActive(true);
    }

    public void FormularioImprimirRetiro()
    {
        SetRetiroHeader();
        DesactivarBotones();
        BotonImprimirRetiro.SetActive(true);
    }


    public void SetRetiroHeader()
    {
        // Only the label depends on the withdrawal record; when it is null the user is told
        // through Modal and the label is left unchanged.
        if (DataManager.Instance.retiroIngresado != null)
        {
            Output_Text.text = " Retiro de Efectivo ";
        }
        else
        {
            Modal.Raise("Retiro no econtrado");
        }
    }

    public void ImprimirRetiroEfectivo()
    {

        // No null check here: PrintRetiroDeEfectivo dereferences the record inside PrintPage, so
        // retiroIngresado must be loaded before this is called.
        PrintRetiroDeEfectivo(DataManager.Instance.retiroIngresado);

    }

    public void FormularioFlejeProducto(int _id)
    {
        DesactivarBotones();
        BotonImprimirFlejeProducto.SetActive(true);
        // The lookup result may be null; the label is then left as it was and
        // ImprimirFlejeProducto does nothing.
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        if (ProductoSeleccionado != null)
        {
            var desc = ProductoSeleccionado.DescripcionProducto ?? "";
            // Caps the label at 50 characters; for example, an 80-character description shows only
            // its first 50, and a null description shows as empty.
            var length = Math.Min(desc.Length, 50);
            Output_Text.text = "Cod: " + ProductoSeleccionado.CodigoInterno + " , Desc: " + desc.Substring(0, length);
        }
    }

    public void ImprimirFlejeProducto()
    {
        if (ProductoSeleccionado != null)
        {
            // The product description becomes the title above the barcode and the internal code is
            // the value encoded in CODE_128.
            ImprimCodigo(ProductoSeleccionado.DescripcionProducto, ProductoSeleccionado.CodigoInterno);
        }
    }

    public void ImprimirVoucherEnCodigo()
    {
        if (DataManager.Instance.documentoParaImpresion != null)
        {
            // The document type name becomes the title and the document number, as text, becomes
            // the barcode value.
            string nombreDocumento = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento);

            ImprimCodigo(nombreDocumento, DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString());

        }
    }

    /// <summary>
    /// Prints one label on 2.95 × 2.5 inch paper: a centred title, a CODE_128 barcode of
    /// codigoFleje, the code in plain text and the current date and time. The barcode bitmap comes
    /// from ZXing through MyBitmapRenderer and is scaled down to the printable width. Font and
    /// bitmap objects are disposed by using declarations when the page handler ends.
    /// </summary>
    public void ImprimCodigo(string titulo, string codigoFleje) // Titulo = Nombre Documento, codigoFleje = Número de Documento
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }
        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        // IsValid is false when the name no longer matches an installed printer, such as a printer
        // removed after it was saved in PlayerPrefs.
        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // PaperSize dimensions are in hundredths of an inch, so this is 2.95 × 2.50 inches; with
        // 5-unit margins the printable area is 285 wide and 240 tall.
        PaperSize customPaperSize = new PaperSize("Fleje", 295, 250); // Nombre, Ancho, Alto
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5); // Reducir márgenes

        // PrintPage runs inside Print() below and draws the single page; HasMorePages is never
        // set, so the job is always one page.
        printDocument.PrintPage += (sender, e) =>
        {
            // Fuente
            using Font font = new Font("Courier New", 12, FontStyle.Bold);
            using Font fontCode = new Font("Courier New", 12, FontStyle.Bold);
            using Font fontSmall = new Font("Courier New", 10, FontStyle.Bold);

            // Medir el tamaño del texto del título
            SizeF tituloSize = e.Graphics.MeasureString(titulo, font);

            // Crear escritor de código de barras
            var barcodeWriter = new BarcodeWriter<Bitmap>
            { /// Tipo de código de barras con num_doc
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = 75, // Ajustar según necesidad
                    Width = 500, // Ajustar según necesidad
                    Margin = 10 // Reducir margen para ahorrar espacio
                },
                Renderer = new MyBitmapRenderer(),

            };

            // Generar el código de barras
            using Bitmap barcodeBitmap = barcodeWriter.Write(codigoFleje);

            // Medir el texto de la tabla
            SizeF codigoFlejeSize = e.Graphics.MeasureString(codigoFleje, fontCode);

            // Calcular la posición vertical centrada
            float totalHeight = tituloSize.Height + 5 + barcodeBitmap.Height + 5 + codigoFlejeSize.Height;
            // Centres the estimated block vertically in the 240-unit margin height; the estimate
            // uses 5-unit gaps and the unscaled bitmap height, while drawing below uses 10-unit
            // gaps and the scaled height.
            float startY = e.MarginBounds.Top + (e.MarginBounds.Height - totalHeight) / 2;

            // Dibujar el título centrado
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - tituloSize.Width) / 2;
            e.Graphics.DrawString(titulo, font, Brushes.Black, tituloX, startY);
            // From here on startY is advanced by each drawn element plus a 10-unit gap, so every
            // element sits directly under the previous one.
            startY += tituloSize.Height + 10; // Espacio después del título

            // Dibujar el código de barras centrado
            int barcodeWidth = Math.Min(barcodeBitmap.Width, e.MarginBounds.Width); // Ajustar al ancho máximo del papel
            // Keeps the aspect ratio with integer arithmetic; for a 500 × 75 bitmap on the
            // 285-unit width, the height is 75 × 285 / 500 = 42 after truncating 42.75.
            int barcodeHeight = (barcodeBitmap.Height * barcodeWidth / barcodeBitmap.Width); // Mantener proporción
            float barcodeX = e.MarginBounds.Left + (e.MarginBounds.Width - barcodeWidth) / 2;
            // Drawing into a Rectangle scales the bitmap to barcodeWidth × barcodeHeight, so a
            // barcode wider than the paper is shrunk rather than clipped.
            e.Graphics.DrawImage(barcodeBitmap, new Rectangle((int)barcodeX, (int)startY, barcodeWidth, barcodeHeight));
            startY += barcodeHeight + 10; // Espacio después del código de barras

            //Dibujar el código FLEJE centrado
            float codigoFlejeX = e.MarginBounds.Left + (e.MarginBounds.Width - codigoFlejeSize.Width) / 2;
            // The human-readable code is printed under the bars so the label can still be keyed in
            // by hand if the barcode does not scan.
            e.Graphics.DrawString(codigoFleje, fontCode, Brushes.Black, codigoFlejeX, startY);
            startY += codigoFlejeSize.Height + 10;

            //Dibujar la fecha y hora de creación (centrada)
            string fechaCreacion = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            // The text is measured once to centre it and then drawn with the same string and font.
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString($"Fecha : {fechaCreacion}", fontSmall).Width) / 2;
            e.Graphics.DrawString($"Fecha : {fechaCreacion}", fontSmall, Brushes.Black, fechaX, startY);
        };

        try
        {
            // PrintPage handlers run inside Print(), so an exception thrown while drawing also
            // reaches the catch below and is only logged.
            printDocument.Print();
            Debug.Log("Fleje enviado a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir fleje: " + ex.Message);
        }
    }

    public void SetDocumentHeader()
    {
        // Shows the document type name and number, for example "Boleta N° Documento : 1520", in
        // the output label.
        if (DataManager.Instance.documentoConsultado != null)
        {
            Output_Text.text = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento) +
                                    " N° Documento : " + DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString();
        }
    }

    public void SetOTHeader()
    {
        // On success the label shows the order number taken from ordenConsultada; without a loaded
        // order the user gets a Modal message instead.
        if (DataManager.Instance.OTActual != null)
        {
            Output_Text.text = " N° OT : " + DataManager.Instance.ordenConsultada.NumeroOrden.ToString();
        }
        else
        {
            Modal.Raise("Documento no econtrado, Guarde OT y intentie imprimir denuevo");
        }
    }


    public void ModoDePrueba()
    {
        // Test mode shows only the plain-text test print button.
        DesactivarBotones();
        BotonImprimirPruebaTexto.SetActive(true);
    }

    // Método para cargar la lista de impresoras disponibles
    private void LoadPrinters()
    {
        printerDropdown.ClearOptions(); // Limpiar las opciones actuales

        // Obtener las impresoras instaladas
        List<string> printerNames = new List<string>();
        // InstalledPrinters yields the printer names registered with the operating system's print
        // system.
        foreach (string printer in PrinterSettings.InstalledPrinters)
        {
            printerNames.Add(printer);
        }

        // Si no se encuentran impresoras, agregar una opción por defecto y desactivar el dropdown
        if (printerNames.Count == 0)
        {
            // The placeholder option keeps the dropdown from being empty; selectedPrinter is not
            // set for it, so print methods still refuse to run.
            printerNames.Add("No se encontraron impresoras");
            printerDropdown.interactable = false; // Desactiva el dropdown
        }
        else
        {
            printerDropdown.interactable = true; // Activa el dropdown si hay impresoras
        }

        // AddOptions follows the Count check, so the placeholder is added only when the list was
        // empty; the first real printer becomes the default selection just below.
        printerDropdown.AddOptions(printerNames);

        // Selección por defecto: seleccionar la primera impresora en la lista (si hay alguna)
        if (printerNames.Count > 0 && printerNames[0] != "No se encontraron impresoras")
        {
            selectedPrinter = printerNames[0];
        }

        // Registrar el evento de cambio de selección
        printerDropdown.onValueChanged.AddListener(OnPrinterSelected);
    }

    public string GetSelectedPrinter()
    {
        // Returns the current printer name, or null when none has been chosen or found.
        return selectedPrinter;
    }


    public void FormularioCierreDeCaja()
    {
        // CajaActual is dereferenced without a check, so a current cash register must be loaded
        // before this form is shown.
        Output_Text.text = $"Imprimir Cierre de Caja {DataManager.Instance.CajaActual.NombreCaja}";
        DesactivarBotones();
        BotonImprimirCierreDeCaja.SetActive(true);
        BotonImprimirCierreDeCajaWeb.SetActive(true);
    }

    public void PrintCierreDeCaja()
    {
        // Acceder a la información total del día
        List<PagosPorCajaYDiaViewModel> pagos = DataManager.Instance.importesDelDia;

        // Prints only when there is at least one payment; with a null or empty list nothing
        // happens and nothing is logged.
        if (pagos != null && pagos.Count > 0)
        {
            PrintCierreDeCaja(DataManager.Instance.importesDelDia);
        }
    }

    public void PrintCierreDeCajaHTML()
    {
        if (DataManager.Instance.importesDelDia != null && DataManager.Instance.importesDelDia.Count > 0)
        {
            // Same non-empty guard as the printed version; an empty day produces no file.
            GenerarHTMLCierreDeCajaYAbrir(DataManager.Instance.importesDelDia);
        }
    }


    /// <summary>
    /// Builds the daily cash-closing report as a self-printing HTML page, with one table row per
    /// payment and totals for each payment method. The logo is embedded as a base64 data URI so the
    /// file does not depend on the Resources folder, and text taken from records goes through
    /// CodificarHtml before it is inserted.
    /// </summary>
    public void GenerarHTMLCierreDeCajaYAbrir(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        string nombreCaja = DataManager.Instance.CajaActual.NombreCaja;
        string nombreSucursal = DataManager.Instance.sucursalActual.Nombre;
        string nombreUsuario = DataManager.Instance.Credenciales.nombre;
        // The closing date is taken from the first payment; today's date is used only if the list
        // is empty.
        string fechaCierre = importesDelDia.FirstOrDefault()?.FechaHoraPago.ToString("dd/MM/yyyy") ?? DateTime.Now.ToString("dd/MM/yyyy");
        string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

        // Each total is summed independently over all payments; totalGeneral sums TotalPagado and
        // is not derived from the method totals.
        decimal totalEfectivo = importesDelDia.Sum(p => p.Efectivo);
        decimal totalTarjetaCredito = importesDelDia.Sum(p => p.TarjetaCredito);
        decimal totalTarjetaDebito = importesDelDia.Sum(p => p.TarjetaDebito);
        decimal totalTransferencia = importesDelDia.Sum(p => p.TransferenciaBancaria);
        decimal totalCheque = importesDelDia.Sum(p => p.Cheque);
        decimal totalCuentaCorriente = importesDelDia.Sum(p => p.CuentaCorriente);
        decimal totalGeneral = importesDelDia.Sum(p => p.TotalPagado);

        string logoBase64 = "";
        // Resources.Load takes the path without extension, so this finds a texture named Logo in
        // any Resources folder; when it is missing the image tag is simply omitted.
        Texture2D logoTexture = Resources.Load<Texture2D>("Logo");
        if (logoTexture != null)
        {
            logoBase64 = Convert.ToBase64String(logoTexture.EncodeToPNG());
        }

        var sb = new System.Text.StringBuilder();

        foreach (var pago in importesDelDia)
        {
            string hora = pago.FechaHoraPago.ToString("HH:mm");
            // Row amounts use es-ES grouping, for example 1234567 becomes "1.234.567", while the
            // totals further down use N0 in the current culture.
            string total = pago.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

            sb.Append(
                $"<tr><td>{hora}</td><td>{CodificarHtml(pago.NumerosComprobante)}</td><td style='text-align:right;'>${total}</td></tr>"
            );
        }

        // Interpolated verbatim string: doubled braces produce the literal CSS braces, and the
        // onload handler opens the browser's print dialog once the page loads.
        string html = $@"
        <!DOCTYPE html>
        <html lang='es'>
        <head>
            <meta charset='UTF-8'>
            <title>Cierre de Caja - {CodificarHtml(nombreCaja)}</title>
            <style>
                body {{ font-family: 'Courier New', monospace; font-size: 10pt; margin: 30px; }}
                h1 {{ text-align: center; font-size: 14pt; }}
                table {{ width: 100%; border-collapse: collapse; margin-top: 10px; }}
                th, td {{ border: 1px solid #000; padding: 4px; text-align: left; }}
                .totales td {{ border: none; padding: 2px; }}
                .footer {{ margin-top: 20px; }}
            </style>
        </head>
        <body onload='window.print()'>
            <div style='text-align: center;'>
                {(string.IsNullOrEmpty(logoBase64) ? "" : $"<img src='data:image/png;base64,{logoBase64}' width='120' height='120' />")}
            </div>

            <h1>CIERRE DE CAJA<br />Caja: {CodificarHtml(nombreCaja)}</h1>

            <strong>Sucursal:</strong> {CodificarHtml(nombreSucursal)}<br>
            <strong>Cajero:</strong> {CodificarHtml(nombreUsuario)}<br>
            <strong>Fecha:</strong> {fechaCierre}<br>

            <table>
                <thead>
                    <tr><th>HORA</th><th>COMPROBANTES</th><th>TOTAL</th></tr>
                </thead>
                <tbody>
                    {sb.ToString()}
                </tbody>
            </table>

            <table class='totales'>
                <tr><td><strong>TOTALES:</strong></td></tr>
                <tr><td>Efectivo: ${totalEfectivo:N0}</td></tr>
                <tr><td>Crédito: ${totalTarjetaCredito:N0}</td></tr>
                <tr><td>Débito: ${totalTarjetaDebito:N0}</td></tr>
                <tr><td>Transferencias: ${totalTransferencia:N0}</td></tr>
                <tr><td>Cheque: ${totalCheque:N0}</td></tr>
                <tr><td>Cta. Corriente: ${totalCuentaCorriente:N0}</td></tr>
                <tr><td><strong>Total del día: ${totalGeneral:N0}</strong></td></tr>
            </table>

            <div class='footer'>
                <strong>Fecha de Emisión:</strong> {fechaEmision}
            </div>
        </body>
        </html>";

        // Slashes in the date are replaced by dashes so the date can be part of a file name; a
        // second closing of the same register on the same day overwrites the earlier file.
        string fileName = $"CIERRE_{nombreCaja}_{fechaCierre.Replace("/", "-")}.html";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        // WriteAllText replaces any existing file with the same name.
        File.WriteAllText(filePath, html);

        Application.OpenURL("file:///" + filePath);
    }


    /// <summary>
    /// Prints the cash-closing slip on roll paper: logo, register name, branch and cashier, one
    /// line per payment with wrapped receipt numbers, then totals for each payment method. An empty
    /// list still prints the headers and zero totals, but the date line is left out.
    /// </summary>
    public void PrintCierreDeCaja(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // 275 hundredths of an inch gives 2.75 inches; after the 5-unit margins the printable
        // width is 265, which the fixed column offsets of 0, 80 and 200 rely on.
        PaperSize customPaperSize = new PaperSize("Custom75mm", 275, 0);
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        printDocument.PrintPage += (sender, e) =>
        {
            // x stays at the left margin; y is the running baseline that each block advances by
            // its own height plus a gap.
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Fuentes
            Font headerFont = new Font("Courier New", 12, FontStyle.Bold);
            Font sectionFont = new Font("Courier New", 10, FontStyle.Bold);
            Font smallFont = new Font("Courier New", 8);
            Font boldSmallFont = new Font("Courier New", 10, FontStyle.Bold);

            // Alturas de texto
            float headerHeight = headerFont.GetHeight(e.Graphics);
            // Line heights are taken from the printer's Graphics so that spacing follows the
            // printer's resolution and units.
            float sectionHeight = sectionFont.GetHeight(e.Graphics);
            float smallHeight = smallFont.GetHeight(e.Graphics);
            float boldSmallHeight = boldSmallFont.GetHeight(e.Graphics);

            // Cargar logo y centrarlo
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo"); // sin extensión
            if (logoTexture != null)
            {
                byte[] logoBytes = logoTexture.EncodeToPNG();
                using (MemoryStream ms = new MemoryStream(logoBytes))
                using (Image logoImage = Image.FromStream(ms))
                {
                    // Centres a 120-unit square logo; the image is decoded from the texture's PNG
                    // bytes, since System.Drawing cannot draw a Unity Texture2D directly.
                    float logoX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoY = e.MarginBounds.Top + 5;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    e.Graphics.DrawImage(logoImage, logoX, logoY, 120, 120);
                    // Text resumes 110 units below the logo's top edge instead of below the full
                    // 120-unit image.
                    y = logoY + 100 + 10;
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            // Encabezado
            string title = "CIERRE DE CAJA";
            // The register name is printed under the title on its own centred line, preceded by ":
            // ".
            string subtitle = $": {DataManager.Instance.CajaActual.NombreCaja}";
            float titleX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(title, headerFont).Width) / 2;
            e.Graphics.DrawString(title, headerFont, Brushes.Black, titleX, y);
            y += headerHeight;

            float subtitleX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(subtitle, headerFont).Width) / 2;
            e.Graphics.DrawString(subtitle, headerFont, Brushes.Black, subtitleX, y);
            y += headerHeight + 10;

            // Info general
            string sucursal = $"Sucursal: {DataManager.Instance.sucursalActual.Nombre}";
            e.Graphics.DrawString(sucursal, boldSmallFont, Brushes.Black, x, y);
            y += boldSmallHeight + 10;

            string cajero = $"Cajero: {DataManager.Instance.Credenciales.nombre}";
            e.Graphics.DrawString(cajero, boldSmallFont, Brushes.Black, x, y);
            y += boldSmallHeight + 10;

            // Fecha del cierre (tomamos del primer pago)
            if (importesDelDia.Any())
            {
                // Uses the first payment's date as the closing date; the Any() check keeps First()
                // from throwing on an empty list.
                string fechaCierre = importesDelDia.First().FechaHoraPago.ToString("dd/MM/yyyy");
                e.Graphics.DrawString($"Fecha: {fechaCierre}", sectionFont, Brushes.Black, x, y);
                y += sectionHeight + 5;
            }

            // Encabezados tabla
            e.Graphics.DrawString("HORA", sectionFont, Brushes.Black, x, y);
            // Fixed column offsets: HORA at 0, COMPROBANTES at 80 and TOTAL at 200 units from the
            // left margin.
            e.Graphics.DrawString("COMPROBANTES", sectionFont, Brushes.Black, x + 80, y);
            e.Graphics.DrawString("TOTAL", sectionFont, Brushes.Black, x + 200, y);
            y += sectionHeight + 5;

            foreach (var pago in importesDelDia)
            {
                string hora = pago.FechaHoraPago.ToString("HH:mm");
                string numerosComprobante = pago.NumerosComprobante;
                string total = pago.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

                e.Graphics.DrawString(hora, smallFont, Brushes.Black, x, y);

                // Wrap para la columna COMPROBANTES
                List<string> lines = WrapTextPorAncho(e.Graphics, numerosComprobante, smallFont, 120);
                // The receipt numbers are wrapped to 120 units so that they stay clear of the
                // TOTAL column 120 units further right; the first line shares a row with the time
                // and total.
                if (lines.Count > 0)
                {
                    e.Graphics.DrawString(lines[0], smallFont, Brushes.Black, x + 80, y);
                }

                e.Graphics.DrawString(total, smallFont, Brushes.Black, x + 200, y);
                y += smallHeight;

                // Continuation lines of the receipt list go under the COMPROBANTES column only,
                // and each one pushes y down by a line.
                for (int i = 1; i < lines.Count; i++)
                {
                    e.Graphics.DrawString(lines[i], smallFont, Brushes.Black, x + 80, y);
                    y += smallHeight;
                }
            }

            y += 10;

            // Totales por método de pago
            decimal totalGeneral = importesDelDia.Sum(p => p.TotalPagado);
            // Totals are recomputed from the list on every page render, with no state carried
            // between them.
            decimal totalEfectivo = importesDelDia.Sum(p => p.Efectivo);
            decimal totalTarjetaCredito = importesDelDia.Sum(p => p.TarjetaCredito);
            decimal totalTarjetaDebito = importesDelDia.Sum(p => p.TarjetaDebito);
            decimal totalTransferencia = importesDelDia.Sum(p => p.TransferenciaBancaria);
            decimal totalCheque = importesDelDia.Sum(p => p.Cheque);
            decimal totalCuentaCorriente = importesDelDia.Sum(p => p.CuentaCorriente);

            e.Graphics.DrawString("TOTALES:", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            // N0 in the current culture drops decimals and adds group separators; unlike the rows,
            // these lines carry no "$" sign.
            e.Graphics.DrawString($"Efectivo: {totalEfectivo:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Crédito: {totalTarjetaCredito:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Débito: {totalTarjetaDebito:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Transferencias: {totalTransferencia:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Cheque: {totalCheque:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Cta. Corriente: {totalCuentaCorriente:N0}", sectionFont, Brushes.Black, x, y);
            y += sectionHeight;

            e.Graphics.DrawString($"Total del día: {totalGeneral:N0}", sectionFont, Brushes.Black, x, y);

            // Fecha impresión
            string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            y += sectionHeight;
            e.Graphics.DrawString($"Fecha de Emisión: {fechaEmision}", smallFont, Brushes.Black, x, y);
        };

        try
        {
            // Print() runs the PrintPage lambda synchronously, so logging success here means the
            // job was handed to the spooler without a drawing error.
            printDocument.Print();
            Debug.Log("Cierre de caja enviado a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds a sales document (invoice, receipt, quote, voucher and so on) from
    /// documentoParaImpresion as a self-printing HTML page, with company and branch details, an
    /// item table and totals. CasaMatriz and sucursalActual must be loaded, because their fields
    /// are read without null checks.
    /// </summary>
    public void GenerarHTMLDocumentoYAbrir()
    {
        var doc = DataManager.Instance.documentoParaImpresion;
        var empresa = DataManager.Instance.CasaMatriz;
        var sucursal = DataManager.Instance.sucursalActual;
        // A document with no item list yields an empty table instead of throwing.
        var items = doc.ListaItem?.Items ?? new List<Item>();

        string nombreDocumento = ParsearIdTipoDocumento(doc.IdTipoDocumento);
        string numDocumento = doc.NumeroDocumento.ToString();
        // A payment type id of 0 means none is recorded, so the line shows an empty value instead
        // of "Tipo de Pago Desconocido".
        string modoPago = doc.IdTipoPago == 0 ? "" : ParsearTipoDePago(doc.IdTipoPago);

        // Logo base64 desde Resources
        string logoBase64 = "";
        Texture2D logoTexture = Resources.Load<Texture2D>("Logo"); // sin extensión
        if (logoTexture != null)
        {
            logoBase64 = Convert.ToBase64String(logoTexture.EncodeToPNG());
        }

        var sb = new System.Text.StringBuilder();

        foreach (var item in items)
        {
            string cantidad = FormatearDecimal(item.Cantidad);
            string unitario = FormatearDecimal(item.PrecioUnitario);
            // The discount cell is filled only for a positive discount; FormatearDecimal
            // truncates, so 1500.9 is shown as "-$ 1.500".
            string descuento = (item.DescuentoTotal.HasValue && item.DescuentoTotal > 0) ? "-$ " + FormatearDecimal(item.DescuentoTotal.Value) : "";
            string total = "$" + FormatearDecimal(item.ValorTotal);

            // Only the description goes through CodificarHtml; the other cells are numbers
            // formatted here.
            sb.Append($"<tr><td>{CodificarHtml(item.Descripcion)}</td><td>{cantidad}</td><td>{unitario}</td><td>{descuento}</td><td>{total}</td></tr>");
        }

        // The quote disclaimer at the end is added only when IdTipoDocumento is the quote type;
        // every other document type omits it.
        string html = $@"
        <!DOCTYPE html>
        <html lang='es'>
        <head>
            <meta charset='UTF-8'>
            <title>{nombreDocumento} Nº {numDocumento}</title>
            <style>
                body {{ font-family: 'Courier New', monospace; font-size: 10pt; margin: 20px; }}
                h1 {{ text-align: center; font-size: 14pt; }}
                table {{ width: 100%; border-collapse: collapse; margin-top: 10px; }}
                th, td {{ border: 1px solid #000; padding: 4px; text-align: left; }}
                .totales td {{ border: none; padding: 2px; text-align: right; }}
            </style>
        </head>
        <body onload='window.print()'>
            <div style='text-align: center;'>
                {(string.IsNullOrEmpty(logoBase64) ? "" : $"<img src='data:image/png;base64,{logoBase64}' width='120' height='120' />")}
            </div>

            <h1>{nombreDocumento} <br /> Nº {numDocumento}</h1>

            <strong>Tipo de Pago:</strong> {modoPago}<br />
            <strong>Empresa:</strong> {CodificarHtml(empresa.razon_social)} - RUT: {CodificarHtml(empresa.rut_empresa)}<br />
            <strong>Giro:</strong> {CodificarHtml(empresa.giro)}<br />
            <strong>Dirección:</strong> {CodificarHtml(empresa.direccion.direccion)}, {CodificarHtml(empresa.direccion.comuna)}, {CodificarHtml(empresa.direccion.ciudad)}<br />
            <strong>Teléfono:</strong> {CodificarHtml(empresa.contacto.telefono_principal)}<br />
            {(string.IsNullOrEmpty(empresa.contacto.email) ? "" : $"<strong>Email:</strong> {CodificarHtml(empresa.contacto.email)}<br />")}
            <strong>Sucursal:</strong> {CodificarHtml(sucursal.Nombre)} - {CodificarHtml(sucursal.Direccion?.direccion)}, {CodificarHtml(sucursal.Direccion?.comuna)}, {CodificarHtml(sucursal.Direccion?.ciudad)}<br />
            <strong>Vendedor:</strong> {CodificarHtml(doc.NombreVendedor)}<br />

            <table>
                <thead>
                    <tr><th>Item</th><th>Cantidad</th><th>V. Unidad</th><th>Desc.</th><th>V. Total</th></tr>
                </thead>
                <tbody>
                    {sb.ToString()}
                </tbody>
            </table>

            <table class='totales'>
                <tr><td>Total Descuentos: ${FormatearDecimal(doc.TotalDescuentos ?? 0)}</td></tr>
                <tr><td>Neto: ${FormatearDecimal(doc.Neto)}</td></tr>
                <tr><td>IVA 19%: ${FormatearDecimal(doc.Iva)}</td></tr>
                <tr><td><strong>TOTAL: ${FormatearDecimal(doc.Total)}</strong></td></tr>
            </table>

            <p style='text-align:center; margin-top:20px;'>Fecha de Emisión: {doc.FechaEmision:dd/MM/yyyy HH:mm}</p>
            {(doc.IdTipoDocumento == (int)TipoDocumentoEnum.Cotizacion ? "<p><em>Esta cotización no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.</em></p>" : "")}
        </body>
        </html>";

        // Archivo temporal
        string nombreSanitizado = nombreDocumento.Replace(" ", "_").ToUpper();
        // The type name is upper-cased with underscores for spaces, so "Guía de despacho" number
        // 42 is written as "GUÍA_DE_DESPACHO_42.html", and reprinting it overwrites that file.
        string fileName = $"{nombreSanitizado}_{numDocumento}.html";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        File.WriteAllText(filePath, html);

        // The page prints itself through its onload handler once the browser opens it.
        Application.OpenURL("file:///" + filePath);
    }








    /// <summary>
    /// GDI+ version of the sales document for roll paper: logo, type and number, payment type,
    /// company block, branch, seller, wrapped item lines with the line total right-aligned, totals
    /// and the issue date. The document is read inside PrintPage, so it reflects
    /// documentoParaImpresion at the moment Print() runs.
    /// </summary>
    public void PrintDocument()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // 275 hundredths of an inch of width; with the 5-unit margins the layout works in a
        // 265-unit column.
        PaperSize customPaperSize = new PaperSize("Custom75mm", 275, 0); // 275 
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5); // Márgenes reducidos

        printDocument.PrintPage += (sender, e) =>
        {
            // Read inside the handler rather than captured earlier, so any page render uses the
            // DataManager state current at print time.
            Documento doc = DataManager.Instance.documentoParaImpresion;
            Empresa emp = DataManager.Instance.CasaMatriz;

            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Fuentes con tamaños específicos
            Font titleFont = new Font("Courier New", 12, FontStyle.Bold); // Encabezado
            Font headerFont = new Font("Courier New", 10, FontStyle.Bold); // Resaltados
            Font paragraphFont = new Font("Courier New", 10, FontStyle.Regular); // Párrafos
            Font detailFont = new Font("Courier New", 8); // Detalles productos
            Font detailTitleFont = new Font("Courier New", 8, FontStyle.Bold); // Headers tabla

            // Most vertical steps below use the detail-font height, even after lines drawn in
            // larger fonts.
            float detailHeight = detailFont.GetHeight(e.Graphics);
            float headerHeight = headerFont.GetHeight(e.Graphics);

            // Logo handling matches the other roll-paper slips: a 120-unit centred image, with
            // text resuming 110 units below its top.
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo"); // sin extensión
            if (logoTexture != null)
            {
                byte[] logoBytes = logoTexture.EncodeToPNG();
                using (MemoryStream ms = new MemoryStream(logoBytes))
                using (Image logoImage = Image.FromStream(ms))
                {
                    float logoX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoY = e.MarginBounds.Top + 5;

                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    e.Graphics.DrawImage(logoImage, logoX, logoY, 120, 120);

                    y = logoY + 100 + 10; // deja espacio después del logo
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            // Encabezado centrado
            string titulo = ParsearIdTipoDocumento(doc.IdTipoDocumento);
            string numDoc = $"N° {doc.NumeroDocumento}";

            // This centre value is overwritten later, where width is reused to hold measured text
            // widths for the right-aligned totals.
            float width = (e.MarginBounds.Left + e.MarginBounds.Right) / 2;

            // Centrar título
            SizeF tituloSize = e.Graphics.MeasureString(titulo, titleFont);
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - tituloSize.Width) / 2;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, tituloX, y);
            y += detailHeight + 5;

            // Centrar número de documento
            SizeF numDocSize = e.Graphics.MeasureString(numDoc, titleFont);
            float numDocX = e.MarginBounds.Left + (e.MarginBounds.Width - numDocSize.Width) / 2;
            e.Graphics.DrawString(numDoc, titleFont, Brushes.Black, numDocX, y);
            y += detailHeight + 5;
            y += 5;

            // Payment type id 0 means none is recorded, so the whole line is left out.
            if (doc.IdTipoPago != 0)
            {
                string modoPago = ParsearTipoDePago(doc.IdTipoPago); // Centrar el texto
                SizeF modoPagoSize = e.Graphics.MeasureString("Tipo de pago: " + modoPago, headerFont);
                float modoPagoX = e.MarginBounds.Left + (e.MarginBounds.Width - modoPagoSize.Width) / 2;
                e.Graphics.DrawString("Tipo de pago: " + modoPago, headerFont, Brushes.Black, modoPagoX, y);
                y += detailHeight + 5;
            }

            // Each company line is wrapped at 40 characters by PrintWrappedText, which returns the
            // y below its last line.
            string[] empresaDetails = { $"RUT: {emp.rut_empresa}", emp.razon_social, emp.giro };
            foreach (var line in empresaDetails)
            {
                // The header font is used here, but the step per line is the detail-font height
                // passed as lineHeight.
                y = PrintWrappedText(e, line, headerFont, Brushes.Black, x, y, 40, detailHeight);
            }
            y += 5;

            // Casa Matriz
            e.Graphics.DrawString("Casa Matriz", headerFont, Brushes.Black, x, y);
            y += headerHeight;
            // PrintWrappedText wraps by character count, not by measured width, so 40 characters
            // is assumed to fit the 265-unit column in these fonts.
            y = PrintWrappedText(e, $"Dirección: {emp.direccion.direccion}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            y = PrintWrappedText(e, $"{emp.direccion.comuna}, {emp.direccion.ciudad}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            y = PrintWrappedText(e, $"Teléfono: {emp.contacto.telefono_principal}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            if (!string.IsNullOrEmpty(emp.contacto.email))
            {
                y = PrintWrappedText(e, $"Email: {emp.contacto.email}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            }
            y += 5;
            // Sucursal
            var sucursal = DataManager.Instance.sucursalActual; // o donde guardes tu sucursal activa
            // Branch address lines are printed only when the branch has an address record; the
            // name is always printed.
            y = PrintWrappedText(e, $"SUCURSAL: {sucursal.Nombre}", headerFont, Brushes.Black, x, y, 40, detailHeight);
            if (sucursal.Direccion != null)
            {
                y = PrintWrappedText(e, $"{sucursal.Direccion.direccion}", detailFont, Brushes.Black, x, y, 40, detailHeight);
                y = PrintWrappedText(e, $"{sucursal.Direccion.comuna}, {sucursal.Direccion.ciudad}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            }
            y += 5;

            y = PrintWrappedText(e, $"Vendedor: {doc.NombreVendedor}", detailFont, Brushes.Black, x, y, 40, detailHeight);
            y += 5;

            // Detalles productos encabezado de datos
            y = PrintWrappedText(e, "Item.Cantidad.V.Unidad.Desc. V.Total", detailTitleFont, Brushes.Black, x, y, 40, detailHeight);
            y += 5;

            // Detalles productos
            foreach (var item in doc.ListaItem?.Items ?? new List<Item>())
            {
                // Amounts are truncated to whole units and grouped in es-ES style by
                // FormatearDecimal.
                string cantidad = FormatearDecimal(item.Cantidad);
                string unitario = FormatearDecimal(item.PrecioUnitario);
                // The no-break space ties "-" and "$" to the amount; WrapTextPorAncho splits only
                // on ordinary spaces, so a discount is never split across lines.
                string descuento = (item.DescuentoTotal.HasValue && item.DescuentoTotal.Value > 0)
    ? "-" + "\u00A0$" + FormatearDecimal(item.DescuentoTotal.Value)
    : "";
                string total = "\u00A0$" + FormatearDecimal(item.ValorTotal);

                string combinedText = $"{item.Descripcion} x {cantidad} ${unitario} {descuento}".Trim();

                // The wrap width leaves room for the right-aligned total plus 10 units; for
                // example, a 45-unit total on the 265-unit width leaves 210 units for the
                // description.
                float maxWidth = e.MarginBounds.Width - e.Graphics.MeasureString(total, detailFont).Width - 10;
                List<string> lineas = WrapTextPorAncho(e.Graphics, combinedText, detailFont, maxWidth);

                // The first wrapped line shares its row with the total; if WrapTextPorAncho
                // returned no lines, indexing [0] would throw and the exception would surface at
                // Print().
                e.Graphics.DrawString(lineas[0], detailFont, Brushes.Black, x, y);

                // Right-aligns the total with a 5-unit gap to the right margin.
                float rightX = e.MarginBounds.Right - e.Graphics.MeasureString(total, detailFont).Width - 5;
                e.Graphics.DrawString(total, detailFont, Brushes.Black, rightX, y);

                // Extra lines of a long description go below the first, and each adds one detail
                // line to y.
                for (int i = 1; i < lineas.Count; i++)
                {
                    y += detailHeight;
                    e.Graphics.DrawString(lineas[i], detailFont, Brushes.Black, x, y);
                }

                // Half a line of extra space separates one item from the next.
                y += detailHeight * 1.5f;
            }

            y += 10;
            // Totales alineados a la derecha
            float rightAlign = e.MarginBounds.Right;

            // A null TotalDescuentos prints as 0; each total line is right-aligned by subtracting
            // its measured width from the right margin.
            string descuentoText = "Total Descuentos: $" + FormatearDecimal(doc.TotalDescuentos ?? 0);
            width = e.Graphics.MeasureString(descuentoText, paragraphFont).Width;
            float descX = rightAlign - width;
            e.Graphics.DrawString(descuentoText, headerFont, Brushes.Black, descX, y);
            y += detailHeight;

            string netoText = "Neto: $" + FormatearDecimal(doc.Neto);
            width = e.Graphics.MeasureString(netoText, paragraphFont).Width;
            float netoX = rightAlign - width;
            e.Graphics.DrawString(netoText, headerFont, Brushes.Black, netoX, y);
            y += detailHeight;

            string ivaText = "IVA 19%: $" + FormatearDecimal(doc.Iva);
            width = e.Graphics.MeasureString(ivaText, paragraphFont).Width;
            float ivaX = rightAlign - width;
            e.Graphics.DrawString(ivaText, headerFont, Brushes.Black, ivaX, y);
            y += detailHeight;

            string totalText = "TOTAL: $" + FormatearDecimal(doc.Total);
            width = e.Graphics.MeasureString(totalText, headerFont).Width;
            float totalX = rightAlign - width;
            e.Graphics.DrawString(totalText, headerFont, Brushes.Black, totalX, y);
            y += detailHeight;

            y += 10;

            // Fecha y hora de creación (centrada)
            string fechaCreacion = string.Format("Fecha de Emisión: {0:dd/MM/yyyy HH:mm}", doc.FechaEmision);
            // The issue date comes from the document itself, not from the time of printing.
            SizeF fechaSize = e.Graphics.MeasureString(fechaCreacion, detailFont);
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - fechaSize.Width) / 2;
            e.Graphics.DrawString(fechaCreacion, detailFont, Brushes.Black, fechaX, y);
            y += 10;
            // Only quotes get the no-stock-reservation disclaimer, wrapped at 40 characters.
            if (doc.IdTipoDocumento == (int)TipoDocumentoEnum.Cotizacion)
            {
                string aviso = "Esta cotizacion no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.";
                y = PrintWrappedText(e, aviso, detailTitleFont, Brushes.Black, x, y, 40, detailHeight);
                y += 10;
            }
        };

        try
        {
            printDocument.Print();
            Debug.Log("Documento enviado a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Greedy word wrap by measured width: words are added to the current line until adding the
    /// next one would make it wider than maxWidth, which then starts a new line. For example, if "A
    /// B" measures 110 and "A B C" measures 130, a maxWidth of 120 yields "A B" and "C".
    /// </summary>
    private List<string> WrapTextPorAncho(Graphics graphics, string text, Font font, float maxWidth)
    {
        var lines = new List<string>();
        var currentLine = new StringBuilder();

        // Splits only on ordinary spaces, so no-break spaces and other whitespace stay inside a
        // word, and a single word longer than maxWidth is never broken.
        var words = text.Split(' ');
        foreach (var word in words)
        {
            // The candidate line includes the joining space, so the measurement matches what would
            // actually be drawn.
            string testLine = currentLine.Length == 0 ? word : $"{currentLine} {word}";
            var size = graphics.MeasureString(testLine, font);
            // When the candidate is too wide, the current line is closed and the word starts the
            // next one.
            if (size.Width > maxWidth)
            {
                lines.Add(currentLine.ToString());
                currentLine.Clear().Append(word);
            }
            else
            {
                currentLine.Append((currentLine.Length == 0 ? "" : " ") + word);
            }
        }
        // Adds the final partial line; for an empty input the split gives one empty word, so
        // nothing is added and an empty list is returned.
        if (currentLine.Length > 0)
        {
            lines.Add(currentLine.ToString());
        }

        return lines;
    }



    /// <summary>
    /// Prints the warehouse pick slip for the current document: branch, then one two-column entry
    /// per product item with code and description on the left and quantity and stock location on
    /// the right. Service items and other non-product items are left out.
    /// </summary>
    public void PrintRetiroDeBodega()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Definir tamaño de papel personalizado (75mm de ancho y altura flexible)
        PaperSize customPaperSize = new PaperSize("Custom75mm", 295, 0); // 295 = 75mm, altura 0 (se ajusta automáticamente)
        // Per its comment, 295 hundredths of an inch is treated as 75 mm; the height is passed as
        // 0.
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        // Margins run left, right, top, bottom: 5, 7, 5 and 7, leaving 283 units of width.
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7); // Márgenes reducidos

        // Single page only: HasMorePages is never set, so a long list keeps drawing past the
        // page's printable area.
        printDocument.PrintPage += (sender, e) =>
        {
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Fuentes con tamaños específicos
            Font titleFont = new Font("Courier New", 14, FontStyle.Bold); // Encabezado
            Font headerFont = new Font("Courier New", 10, FontStyle.Bold); // Resaltados
            Font paragraphFont = new Font("Courier New", 8, FontStyle.Regular); // Párrafos
            Font detailBoldFont = new Font("Courier New", 8, FontStyle.Bold); // Detalles productos

            float titleHeight = titleFont.GetHeight(e.Graphics);
            float headerHeight = headerFont.GetHeight(e.Graphics);
            float paragraphHeight = paragraphFont.GetHeight(e.Graphics);

            // Obtener datos del documento y sucursal
            Documento doc = DataManager.Instance.documentoParaImpresion;
            // The branch is dereferenced for its name without a check; its address lines are
            // optional.
            Sucursal sucursal = DataManager.Instance.sucursalActual;

            // Encabezado
            string titulo = "Retiro de Bodega";
            SizeF tituloSize = e.Graphics.MeasureString(titulo, titleFont);
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - tituloSize.Width) / 2;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, tituloX, y);
            y += titleHeight + 5;

            // Info general
            y = PrintWrappedText(e, $"SUCURSAL: {sucursal.Nombre}", headerFont, Brushes.Black, x, y, maxCharsPerLine, headerHeight);
            // maxCharsPerLine here is the serialized field, passed into PrintWrappedText's
            // parameter of the same name.
            if (sucursal.Direccion != null)
            {
                y = PrintWrappedText(e, $"{sucursal.Direccion.direccion}", paragraphFont, Brushes.Black, x, y, maxCharsPerLine, paragraphHeight);
                y = PrintWrappedText(e, $"{sucursal.Direccion.comuna}, {sucursal.Direccion.ciudad}", paragraphFont, Brushes.Black, x, y, maxCharsPerLine, paragraphHeight);
            }
            y += 5;



            // Detalles productos encabezado de datos
            string detalleHeader = $"Código. Descrip. Cant. Ubicación";
            // The column heading is drawn once in bold, without wrapping.
            e.Graphics.DrawString(detalleHeader, headerFont, Brushes.Black, x, y);
            y += headerHeight;

            // Obtener solo ítems tipo producto
            List<Item> productos = doc.ListaItem?.Items?
                .FindAll(i => i.IdTipoItem == (int)TipoItemEnum.Producto) ?? new List<Item>();

            // With no product items a single notice line is printed instead of the table.
            if (productos.Count == 0)
            {
                y = PrintWrappedText(e, "No hay productos disponibles.", paragraphFont, Brushes.Black, x, y, 40, paragraphHeight);
            } 
            else
            {
                foreach (var item in productos)
                {
                    // Both columns are half of the printable width; with 283 units each is 141.5,
                    // and the right column starts 1 unit after the left one ends.
                    float codigoWidth = e.MarginBounds.Width * 0.5f; // 50% del ancho disponible
                    float ubicacionWidth = e.MarginBounds.Width * 0.5f; // 50% del ancho disponible

                    // Preparar el texto del código y descripción
                    string codigo = $"{item.CodigoInterno} {item.Descripcion}";
                    // Each column is wrapped on its own, and the entry takes as many rows as the
                    // longer column; for example, 3 code lines and 1 location line take 3 rows,
                    // with the location only on the first.
                    List<string> codigoLines = WrapTextPorAncho(e.Graphics, codigo, paragraphFont, codigoWidth);

                    // Preparar el texto de cantidad y ubicación
                    string ubicacion = $"x {item.Cantidad:N0} | {DataManager.Instance.ObtenerNombreUbicacionPorId(item.IdUbicacionStock.GetValueOrDefault())}";
                    List<string> ubicacionLines = WrapTextPorAncho(e.Graphics, ubicacion, paragraphFont, ubicacionWidth);

                    // Calcular la cantidad máxima de líneas necesarias
                    int maxLines = Math.Max(codigoLines.Count, ubicacionLines.Count);

                    // Dibujar las columnas con los datos divididos
                    for (int i = 0; i < maxLines; i++)
                    {
                        // Dibujar línea de código y descripción
                        if (i < codigoLines.Count)
                        {
                            // Rows past the end of one column's lines leave that column blank
                            // while the other continues.
                            e.Graphics.DrawString(codigoLines[i], paragraphFont, Brushes.Black, x, y);
                        }

                        // Dibujar línea de cantidad y ubicación
                        if (i < ubicacionLines.Count)
                        {
                            // The quantity is formatted with N0 and the location name is looked up
                            // by IdUbicacionStock, which becomes 0 when null.
                            float rightX = x + codigoWidth + 1; // 1 es el margen entre columnas
                            e.Graphics.DrawString(ubicacionLines[i], paragraphFont, Brushes.Black, rightX, y);
                        }

                        // Incrementar la posición Y para la siguiente línea
                        y += paragraphHeight;
                    }

                    // Espacio extra entre productos
                    y += paragraphHeight * 0.5f;
                }
            }


            // Fecha de emisión
            y += 10;
            // The date is the document's issue date, centred in the header font.
            string fechaCreacion = $"Fecha de Emisión: {doc.FechaEmision:dd/MM/yyyy HH:mm}";
            SizeF fechaSize = e.Graphics.MeasureString(fechaCreacion, headerFont);
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - fechaSize.Width) / 2;
            e.Graphics.DrawString(fechaCreacion, headerFont, Brushes.Black, fechaX, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("Guía de despacho enviada a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }



    public void PrintRetiroDeEfectivo(RetiroResultViewModel retiro)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Definir tamaño de papel personalizado (75mm de ancho y altura flexible)
        PaperSize customPaperSize = new PaperSize("Custom75mm", 295, 0); // 295 = 75mm, altura 0 (se ajusta automáticamente)
        printDocument.DefaultPageSettings.PaperSize = customPaperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7); // Márgenes reducidos

        // Each field line advances y by the paragraph font height plus 3 units.
        printDocument.PrintPage += (sender, e) =>
        {
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;

            // Fuentes con tamaños específicos
            Font titleFont = new Font("Courier New", 12, FontStyle.Bold); // Encabezado
            Font paragraphFont = new Font("Courier New", 10); // Párrafos
            Font boldFont = new Font("Courier New", 10, FontStyle.Bold); // Resaltados

            // Encabezado con logo centrado
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo");
            // The same logo block as the other slips: the PNG bytes of the Resources texture are
            // decoded into a System.Drawing image and drawn 120 units square.
            if (logoTexture != null)
            {
                byte[] logoBytes = logoTexture.EncodeToPNG();
                using (MemoryStream ms = new MemoryStream(logoBytes))
                using (Image logoImage = Image.FromStream(ms))
                {
                    float logoX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                    float logoY = e.MarginBounds.Top + 5;
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    e.Graphics.DrawImage(logoImage, logoX, logoY, 120, 120);
                    y = logoY + 100 + 10;
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
            }

            // Título
            string titulo = "COMPROBANTE RETIRO DE EFECTIVO";
            SizeF tituloSize = e.Graphics.MeasureString(titulo, titleFont);
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - tituloSize.Width) / 2;
            e.Graphics.DrawString(titulo, titleFont, Brushes.Black, tituloX, y);
            y += titleFont.GetHeight(e.Graphics) + 5;

            // Información del comprobante
            e.Graphics.DrawString($"Fecha: {retiro.Fecha:dd/MM/yyyy HH:mm}", paragraphFont, Brushes.Black, x, y);
            y += paragraphFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString($"Sucursal : {retiro.NombreSucursal}", paragraphFont, Brushes.Black, x, y);
            y += paragraphFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString($"Monto: ${retiro.Monto:N0}", paragraphFont, Brushes.Black, x, y);
            y += paragraphFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString($"Cajero: {retiro.NombreCajero}", paragraphFont, Brushes.Black, x, y);
            y += paragraphFont.GetHeight(e.Graphics) + 3;
            e.Graphics.DrawString($"Receptor: {retiro.Receptor}", paragraphFont, Brushes.Black, x, y);
            y += paragraphFont.GetHeight(e.Graphics) + 3;
            // The comment line appears only when there is comment text; it is drawn without
            // wrapping.
            if (!string.IsNullOrEmpty(retiro.Comentario))
            {
                e.Graphics.DrawString($"Comentario: {retiro.Comentario}", paragraphFont, Brushes.Black, x, y);
                y += paragraphFont.GetHeight(e.Graphics) + 3;
            }

            // Espacio final para firma
            y += 100;

            // Línea
            e.Graphics.DrawLine(Pens.Black, x, y, e.MarginBounds.Right, y);

            // Firma
            y += 5;
            // The line across the full printable width is where the signature goes; "Firma:" is
            // printed 5 units beneath it.
            e.Graphics.DrawString("Firma:", paragraphFont, Brushes.Black, x, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("Comprobante Retiro de Efectivo enviado a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir comprobante: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the work order as a self-printing HTML page: header data in two columns, vehicle
    /// data, ruled comment boxes, product, service and mechanic tables, and totals. The string is
    /// built by appending table rows between fixed HTML chunks, so every chunk must keep its tags
    /// balanced with the ones before and after it.
    /// </summary>
    public void GenerarHTMLOrdenTrabajoYAbrir(AltaOrdenDeTrabajoViewModel ot)
    {
        // The order number comes from ordenConsultada, not from the ot argument, so both must
        // describe the same order.
        int nroOT = DataManager.Instance.ordenConsultada.NumeroOrden;

        // MostrarValor replaces empty fields with a blank line for handwriting, and escapes
        // non-empty ones.
        string html = $@"
            <!DOCTYPE html>
            <html lang='es'>
            <head>
                <meta charset='UTF-8'>
                <title>Orden de Trabajo N° {nroOT}</title>
                <style>
                    body {{
                        font-family: 'Courier New', monospace;
                        font-size: 10pt;
                        margin: 30px;
                        line-height: 1.2;
                    }}
                    h1 {{
                        text-align: center;
                        font-size: 14pt;
                    }}
                    .seccion {{
                        margin-top: 20px;
                    }}
                    .datos {{
                        display: flex;
                        justify-content: space-between;
                    }}
                    .columna {{
                        width: 48%;
                    }}
                    .tabla {{
                        width: 100%;
                        border-collapse: collapse;
                        margin-top: 10px;
                    }}
                    .tabla th, .tabla td {{
                        border: 1px solid #000;
                        padding: 4px;
                        text-align: left;
                    }}
                    .subrayado {{
                        display: block;
                        margin-top: 4px;
                        font-family: monospace;
                    }}
                </style>
            </head>
            <body onload='window.print()'>
                <h1>Orden de Trabajo - N° {nroOT}</h1>
                <div class='datos'>
                    <div class='columna'>
                        <strong>Fecha Entrada:</strong> {ot.FechaEntrada:dd/MM/yyyy HH:mm}<br>
                        <strong>Estado:</strong> {ConvertirEstadoOT(ot.IdEstadoOT)}<br>
                        <strong>Solicitante:</strong> {MostrarValor(ot.Solicitante)}<br>
                        <strong>Supervisor:</strong> {CodificarHtml(DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor))}
                    </div>
                    <div class='columna'>
                        <strong>Fecha Salida:</strong> {(ot.FechaSalida.HasValue ? $"{ot.FechaSalida:dd/MM/yyyy HH:mm}" : "_________")}<br>
                        <strong>Cliente:</strong> {MostrarValor(ot.NombreCliente)} ({MostrarValor(ot.RutCliente)})<br>
                        <strong>Dirección:</strong> {MostrarValor(ot.DireccionCliente)}<br>
                        <strong>Teléfono:</strong> {MostrarValor(ot.TelefonoCliente)}<br>
                        <strong>Email:</strong> {MostrarValor(ot.EmailCliente)}
                    </div>
                </div>

                <div class='seccion'>
                    <strong>Vehículo:</strong><br>
                    Patente: {MostrarValor(ot.PatenteVehiculo)} Marca: {MostrarValor(ot.Marca)} Modelo: {MostrarValor(ot.Modelo)} Año: {MostrarValor(ot.Year?.ToString())}<br>
                    Kilometraje Entrada: {MostrarValor(ot.Kilometraje?.ToString())} Salida: {MostrarValor(ot.KilometrajeSalida?.ToString())}<br>
                    Chasis: {MostrarValor(ot.Chassis)} Motor: {MostrarValor(ot.Motor)}<br>
                    Aire: {MostrarValor(ot.Faire)} Aceite: {MostrarValor(ot.Faceite)} Comb.: {MostrarValor(ot.Fcomb)}<br>
                    Color: {MostrarValor(ot.Color)} Trasera: {MostrarValor(ot.Trasera)} Delantera: {MostrarValor(ot.Delantera)}<br>
                    Próximo Servicio: {MostrarValor(ot.ProximoServicio + " km")}
                </div>

                <div class='seccion'>
                    <strong>Comentarios de Entrada:</strong><br>
                    {FormatearComentarioConLineas(ot.Comentario)}
                </div>

                <div class='seccion'>
                    <strong>Comentarios de Salida:</strong><br>
                    {FormatearComentarioConLineas(ot.ComentarioSalida ?? "Sin comentarios de salida")}
                </div>
                <div class='seccion'>
                    <strong>Ítems - Productos</strong>
                    <table class='tabla'>
                        <tr><th>Código</th><th>Descripción</th><th>Cantidad</th><th>Total</th></tr>";

        // Products are all items that are not services, so any other item type is listed and
        // totalled here along with products.
        foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != (int)TipoItemEnum.Servicio))
        {
            html += $"<tr><td>{CodificarHtml(item.CodigoInterno)}</td><td>{CodificarHtml(item.Descripcion)}</td><td>{item.Cantidad}</td><td>${item.ValorTotal:N0}</td></tr>";
        }

        html += @"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Ítems - Servicios</strong>
                    <table class='tabla'>
                        <tr><th>Código</th><th>Descripción</th><th>Cantidad</th><th>Total</th></tr>";

        foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == (int)TipoItemEnum.Servicio))
        {
            html += $"<tr><td>{CodificarHtml(item.CodigoInterno)}</td><td>{CodificarHtml(item.Descripcion)}</td><td>{item.Cantidad}</td><td>${item.ValorTotal:N0}</td></tr>";
        }

        html += @"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Mecánicos</strong>
                    <table class='tabla'>
                        <tr><th>Servicio</th><th>Mecánico</th><th>Precio</th></tr>";

        // The service is looked up by id for both its name and its price; an unknown service shows
        // "No disponible" and a price of 0.
        foreach (var os in ot.OperadoresServicios)
        {
            string nombreServicio = DataManager.Instance.ObtenerServicioPorId(os.IdServicio)?.Nombre ?? "No disponible";
            // A missing operator id becomes 0 before the lookup; a null name prints as "No
            // disponible".
            string nombreOperador = DataManager.Instance.ObtenerNombreColaboradorPorId(os.IdOperador.GetValueOrDefault()) ?? "No disponible";
            decimal precio = DataManager.Instance.ObtenerServicioPorId(os.IdServicio)?.Precio ?? 0;

            html += $"<tr><td>{CodificarHtml(nombreServicio)}</td><td>{CodificarHtml(nombreOperador)}</td><td>${precio:N0}</td></tr>";
        }

        // Calculamos los totales antes de armar el HTML final
        decimal totalProductos = ot.ListaItem.Items.Where(i => i.IdTipoItem != (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        // Totals use the same product/service split as the tables, so the general total is their
        // sum.
        decimal totalServicios = ot.ListaItem.Items.Where(i => i.IdTipoItem == (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        decimal totalGeneral = totalProductos + totalServicios;

        html += $@"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Total Productos:</strong> ${totalProductos:N0}<br>
                    <strong>Total Servicios:</strong> ${totalServicios:N0}<br>
                    <strong>TOTAL GENERAL:</strong> ${totalGeneral:N0}
                </div>

                <div class='seccion'>
                    Esta OT no representa una boleta o voucher de pago, los valores señalados pueden variar.
                </div>

                <div class='seccion'>
                    Firma Cliente recibe conforme __________________________
                </div>

            </body>
            </html>";

        // One file per order number; printing the same order again overwrites it.
        string fileName = $"OT_{nroOT}.html";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        File.WriteAllText(filePath, html);

        Application.OpenURL("file:///" + filePath);
    }

    /// <summary>
    /// Empty or null values become a 10-underscore blank that can be filled in by hand on paper;
    /// other values are HTML-escaped.
    /// </summary>
    private string MostrarValor(string valor)
    {
        return string.IsNullOrEmpty(valor) ? "__________" : CodificarHtml(valor);
    }

    /// <summary>
    /// Convert.ToString turns null into an empty string, so any value, including numbers and nulls,
    /// can be passed and the result is always escaped text.
    /// </summary>
    private string CodificarHtml(object valor)
    {
        return System.Net.WebUtility.HtmlEncode(Convert.ToString(valor) ?? string.Empty);
    }

    /// <summary>
    /// Turns a comment into at least five ruled lines for the HTML page; each line is padded with
    /// underscores up to 90 characters so that it reads as a writing line.
    /// </summary>
    private string FormatearComentarioConLineas(string comentario)
    {
        // Splits only on '\n'; a null comment becomes one empty line before padding.
        var lineas = (comentario ?? string.Empty).Split('\n').ToList();

        // asegurar mínimo 5 líneas
        while (lineas.Count < 5)
        {
            // A single space, instead of an empty string, still pads out to a full 90-character
            // rule.
            lineas.Add(" ");
        }
        // construir el HTML completo
        var sb = new System.Text.StringBuilder();

        foreach (var linea in lineas)
        {
            // PadRight leaves lines of 90 characters or more unchanged; "Cambio de aceite", at 16
            // characters, is followed by 74 underscores.
            sb.Append("<div class='subrayado'>" + CodificarHtml(linea.PadRight(90, '_')) + "</div>");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Prints the work order on A4 over as many pages as needed. The PrintPage lambda redraws the
    /// whole order on every page, offset upward by desde, the height already printed, and clips to
    /// the margins so that only the current slice shows. NoCabe is checked before each table
    /// section, each table row and the totals block; it records where the next page must begin and
    /// requests another page.
    /// </summary>
    public void PrintAltaOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ot)
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }
        // The number comes from ordenConsultada, which must be loaded even though ot is passed
        // separately.
        int NumeroOT = DataManager.Instance.ordenConsultada.NumeroOrden;
        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }
        // Tamaño de papel A4 (21 x 29.7 cm ? 8.27 x 11.69 pulgadas ? 827 x 1169 pixeles a 100 dpi)
        PaperSize a4Paper = new PaperSize("A4", 827, 1169);
        // 827 × 1169 hundredths of an inch is 8.27 × 11.69 inches, the A4 size.
        printDocument.DefaultPageSettings.PaperSize = a4Paper;
        // With 20-unit margins the printable area is 787 wide, from 20 to 1149 vertically.
        printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20); // Márgenes de 20 píxeles

        if (ot != null)
        {
            // The spool job name uses today's date in dd-MM-yyyy form, not the order's entry date.
            string nroOT = NumeroOT.ToString() ?? "SinNumero";
            string fechaEntrada = System.DateTime.Now.ToString("dd-MM-yyyy");
            printDocument.DocumentName = $"OT_{nroOT}_{fechaEntrada}";
        }
        else
        {
            printDocument.DocumentName = $"OT_SinDatos";
        }

        // Declared outside the lambda so that it persists across PrintPage calls of one job; it
        // restarts at 0 on each call of this method.
        float desde = 0; // Alto de la OT ya impreso en las páginas anteriores
        // Called once per page; every call re-runs the full layout from the top, and only the
        // slice inside the margin clip is visible.
        printDocument.PrintPage += (sender, e) =>
        {
            
            float x = e.MarginBounds.Left;
            // Shifting the start up by desde makes content already printed on earlier pages land
            // above the top margin.
            float y = e.MarginBounds.Top - desde;
            // Clipping to MarginBounds hides both the earlier-page content shifted above the top
            // and anything past the bottom.
            e.Graphics.SetClip(e.MarginBounds);

            // Fuentes con tamaños específicos
            Font titleFont = new Font("Arial", 14, FontStyle.Bold); // Encabezado
            Font normalFont = new Font("Arial", 10); // Detalles normales
            Font boldFont = new Font("Arial", 10, FontStyle.Bold); // Resaltados
            float lineHeight = normalFont.GetHeight(e.Graphics);
            float titleHeight = titleFont.GetHeight(e.Graphics);
            // Si lo que sigue no cabe, la página siguiente comienza ahí
            bool NoCabe(float alto)
            {
                // Returns false while the next block of the given height still fits above the
                // bottom margin.
                if (y + alto <= e.MarginBounds.Bottom) return false;
                // The next page starts where this block would have started; for example, with Top
                // 20, Bottom 1149 and y 1130, desde grows by 1110, so the block is redrawn at 1130
                // − 1110 = 20 on the next page. Math.Min caps the step at the bottom edge when y
                // is already past it, so nothing clipped is skipped.
                desde += Math.Min(y, e.MarginBounds.Bottom) - e.MarginBounds.Top;
                // The assignment sets HasMorePages and also returns true; the callers then return,
                // ending this page.
                return e.HasMorePages = true;
            }
            // Encabezado y Datos
            string numeroOT = $"Orden de Trabajo - N° {NumeroOT}";
            // Centrar el texto del título
            float centerX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(numeroOT, titleFont).Width) / 2;
            e.Graphics.DrawString(numeroOT, titleFont, Brushes.Black, centerX, y);
            // This header section and the comment areas are not checked by NoCabe; their height is
            // assumed to fit on the first page.
            y += titleHeight + 5;
            e.Graphics.DrawString("Fecha Entrada:", boldFont, Brushes.Black, x, y);
            // Null dates print as a blank line that can be filled in by hand.
            e.Graphics.DrawString(ot.FechaEntrada?.ToString("dd/MM/yyyy HH:mm") ?? "_________", normalFont, Brushes.Black, x + 150, y);
            e.Graphics.DrawString("Fecha Salida:", boldFont, Brushes.Black, x + 400, y);
            e.Graphics.DrawString(ot.FechaSalida?.ToString("dd/MM/yyyy HH:mm") ?? "_________", normalFont, Brushes.Black, x + 550, y);
            y += lineHeight + 5;

            // Columnas
            float col1_X = x;
            // The right column starts at half of the printable width, 393 units after integer
            // division of 787.
            float col2_X = x + e.MarginBounds.Width / 2; // División en dos columnas
            float col1_Y = y, col2_Y = y;

            // Datos de la OT en dos columnas
            e.Graphics.DrawString("Estado:", boldFont, Brushes.Black, col1_X, col1_Y);
            e.Graphics.DrawString(ConvertirEstadoOT(ot.IdEstadoOT), normalFont, Brushes.Black, col1_X + 100, col1_Y);
            col1_Y += lineHeight + 5;

            e.Graphics.DrawString("Solicitante:", boldFont, Brushes.Black, col1_X, col1_Y);
            e.Graphics.DrawString(ot.Solicitante ?? "_________", normalFont, Brushes.Black, col1_X + 100, col1_Y);
            col1_Y += lineHeight;

            e.Graphics.DrawString("Supervisor:", boldFont, Brushes.Black, col1_X, col1_Y);
            string nombreSupervisor = DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor);
            e.Graphics.DrawString(nombreSupervisor, normalFont, Brushes.Black, col1_X + 100, col1_Y);
            col1_Y += lineHeight;

            e.Graphics.DrawString("Cliente:", boldFont, Brushes.Black, col2_X, col2_Y);
            // The client text wraps within the right column minus the 100-unit label space, and
            // the returned y places the next field under the last wrapped line.
            col2_Y = PrintWrappedTextWithMaxWidth(e, $"{ot.NombreCliente} ({ot.RutCliente})", normalFont, Brushes.Black, col2_X + 100, col2_Y, e.MarginBounds.Width / 2 - 100, lineHeight);
            if (!string.IsNullOrEmpty(ot.DireccionCliente))
            {
                e.Graphics.DrawString("Dirección:", boldFont, Brushes.Black, col2_X, col2_Y);
                col2_Y = PrintWrappedTextWithMaxWidth(e, ot.DireccionCliente, normalFont, Brushes.Black, col2_X + 100, col2_Y, e.MarginBounds.Width / 2 - 100, lineHeight);
            }
            if (!string.IsNullOrEmpty(ot.TelefonoCliente))
            {
                e.Graphics.DrawString("Teléfono:", boldFont, Brushes.Black, col2_X, col2_Y);
                e.Graphics.DrawString(ot.TelefonoCliente, normalFont, Brushes.Black, col2_X + 100, col2_Y);
                col2_Y += lineHeight;
            }
            if (!string.IsNullOrEmpty(ot.EmailCliente))
            {
                e.Graphics.DrawString("Email:", boldFont, Brushes.Black, col2_X, col2_Y);
                e.Graphics.DrawString(ot.EmailCliente, normalFont, Brushes.Black, col2_X + 100, col2_Y);
                col2_Y += lineHeight;
            }

            // The section continues below whichever column ended lower.
            y = Math.Max(col1_Y, col2_Y);
            y += 5;
            // Datos del Vehículo
            e.Graphics.DrawString("Vehículo:", boldFont, Brushes.Black, x, y);
            y += lineHeight;

            // Forma de datos
            var datosVehiculo = new[]
            {
                new[] { "Patente:", !string.IsNullOrEmpty(ot.PatenteVehiculo) ? ot.PatenteVehiculo : "__________" },
                new[] { "Marca:", !string.IsNullOrEmpty(ot.Marca) ? ot.Marca : "__________" },
                new[] { "Modelo:", !string.IsNullOrEmpty(ot.Modelo) ? ot.Modelo : "__________" },
                new[] { "Año:", ot.Year != null ? ot.Year.ToString() : "__________" },
                new[] { "Kilometraje Entrada:", ot.Kilometraje != null ? $"{ot.Kilometraje}" : "__________" },
                new[] { "Kilometraje Salida:", ot.KilometrajeSalida != null ? $"{ot.KilometrajeSalida}" : "__________" },
                new[] { "Chasis:", !string.IsNullOrEmpty(ot.Chassis) ? ot.Chassis : "__________" },
                new[] { "Versión:", !string.IsNullOrEmpty(ot.Version) ? ot.Version : "__________" },
                new[] { "Motor:", !string.IsNullOrEmpty(ot.Motor) ? ot.Motor : "__________" },
                new[] { "Filt.Aire:", !string.IsNullOrEmpty(ot.Faire) ? ot.Faire : "__________" },
                new[] { "Filt.Aceite:", !string.IsNullOrEmpty(ot.Faceite) ? ot.Faceite : "__________" },
                new[] { "Filt.Comb:", !string.IsNullOrEmpty(ot.Fcomb) ? ot.Fcomb : "__________" },
                new[] { "Color:", !string.IsNullOrEmpty(ot.Color) ? ot.Color : "__________" },
                new[] { "Trasera:", !string.IsNullOrEmpty(ot.Trasera) ? ot.Trasera : "__________" },
                new[] { "Delantera:", !string.IsNullOrEmpty(ot.Delantera) ? ot.Delantera : "__________" },
                new[] { "Próximo Servicio:", ot.ProximoServicio != null ? $"{ot.ProximoServicio} km" : "__________" }
            };
            // Integer division gives 196 units per column on the 787-unit width; the 16 vehicle
            // fields fill 4 rows of 4.
            float columnWidthVeh = e.MarginBounds.Width / 4;  // Dividimos en 4 columnas
            float x_Veh = x;
            float y_Veh = y;

            foreach (var fila in datosVehiculo)
            {
                string label = fila[0];
                string valor = fila[1];

                e.Graphics.DrawString(label, normalFont, Brushes.Black, x_Veh, y_Veh);
                e.Graphics.DrawString(valor, normalFont, Brushes.Black, x_Veh + e.Graphics.MeasureString(label, normalFont).Width + 5, y_Veh);

                x_Veh += columnWidthVeh;  // Mueve a la siguiente columna
                // The wrap happens after the fourth column, when a fifth would pass the right
                // margin; the row step is one normal line.
                if (x_Veh + columnWidthVeh > e.MarginBounds.Right) // Si se sale del ancho, va a la siguiente fila
                {
                    x_Veh = x;
                    y_Veh += lineHeight;
                }
            }

            // The last field always triggers a wrap, so y_Veh is already on the next row and this
            // adds one more line of space.
            y = y_Veh + lineHeight;  // Ajusta la posición de y para seguir imprimiendo el resto del contenido
            // Sección: Comentarios de Entrada y Salida
            y += 5;  // Ajusta un espacio adicional

            // Subtítulo: Comentarios de Entrada
            e.Graphics.DrawString("Comentarios de Entrada:", boldFont, Brushes.Black, x, y);
            y += lineHeight;

            // Texto: Comentarios de Entrada
            string comentarioEntrada = !string.IsNullOrEmpty(ot.Comentario) ? ot.Comentario : "Sin comentarios de Entrada";
            y = PrintWrappedTextWithMaxWidth(
                e,
                comentarioEntrada,
                normalFont,
                Brushes.Black,
                x,
                y,
                e.MarginBounds.Width,  // Ancho disponible
                lineHeight
            );
            // Steps back one line so the first of the 13 rule lines is drawn on the row of the
            // last comment line.
            y -= lineHeight;
            // 13 underscore rules give room for handwritten notes; each rule is 100 underscores
            // and is clipped at the right margin.
            for (int i = 0; i < 13; i++)
            {
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, x, y);
                y += lineHeight;
            }

            y += 5;  // Ajusta un espacio adicional
            // Subtítulo: Comentarios de Salida
            e.Graphics.DrawString("Comentarios de Salida:", boldFont, Brushes.Black, x, y);
            y += lineHeight;

            // Texto: Comentarios de Salida
            string comentarioSalida = !string.IsNullOrEmpty(ot.ComentarioSalida) ? ot.ComentarioSalida : "Sin comentarios de salida";
            y = PrintWrappedTextWithMaxWidth(
                e,
                comentarioSalida,
                normalFont,
                Brushes.Black,
                x,
                y,
                e.MarginBounds.Width,  // Ancho disponible
                lineHeight
            );
            y -= lineHeight;
            for (int i = 0; i < 13; i++)
            {
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, x, y);
                y += lineHeight;
            }
            y += lineHeight;
            // Detalles de productos y servicios
            if (NoCabe(lineHeight * 2)) return;
            // Products are the items that are not services, the same split used for the totals
            // below.
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem != (int)TipoItemEnum.Servicio))
            {
                e.Graphics.DrawString("Ítems - Productos", boldFont, Brushes.Black, x, y);
                y += lineHeight;
                string[] headers = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                // Column widths total 780 units, which fits within the 787-unit printable width.
                float[] columnWidths = { 150, 400, 80, 150 };
                
                DrawRow(e, headers, boldFont, Brushes.Black, x, y, columnWidths);
                y += lineHeight;

                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != (int)TipoItemEnum.Servicio))
                {
                    // Checked per row, so a long table breaks between rows and the next page
                    // starts with the row that did not fit.
                    if (NoCabe(lineHeight)) return;
                    // Truncar los textos para que no superen los anchos definidos
                    string[] values = {
                    TruncateText(item.CodigoInterno, e, columnWidths[0], normalFont),
                    TruncateText(item.Descripcion, e, columnWidths[1], normalFont),
                    item.Cantidad.ToString(),
                    $"${item.ValorTotal:N0}"
                };
                    // Code and description are shortened by TruncateText to their column widths;
                    // the quantity and amount are drawn as they are.
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, columnWidths);
                    y += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay productos en esta OT.", normalFont, Brushes.Black, x, y);
                y += lineHeight;
            }
            y += 5;
            // Detalles de productos y servicios
            if (NoCabe(lineHeight * 2)) return;
            // Same layout and per-row page check as the products table, for service items.
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem == (int)TipoItemEnum.Servicio))
            {
                e.Graphics.DrawString("Ítems - Servicios", boldFont, Brushes.Black, x, y);
                y += lineHeight;
                string[] headers = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                float[] columnWidths = { 150, 400, 80, 150 };

                DrawRow(e, headers, boldFont, Brushes.Black, x, y, columnWidths);
                y += lineHeight;

                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == (int)TipoItemEnum.Servicio))
                {
                    if (NoCabe(lineHeight)) return;
                    // Truncar los textos para que no superen los anchos definidos
                    string[] values = {
                    TruncateText(item.CodigoInterno, e, columnWidths[0], normalFont),
                    TruncateText(item.Descripcion, e, columnWidths[1], normalFont),
                    item.Cantidad.ToString(),
                    $"${item.ValorTotal:N0}"
                };
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, columnWidths);
                    y += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay servicios en esta OT.", normalFont, Brushes.Black, x, y);
                y += lineHeight;
            }
            y += 5;

            if (NoCabe(lineHeight * 2)) return;
            // The mechanics table is drawn when any operator-service assignment exists.
            if (ot.OperadoresServicios.Any())
            { 
                e.Graphics.DrawString("Mecanicos", boldFont, Brushes.Black, x, y);
                y += lineHeight;
                string[] headers = { "Nombre Servicio", "Mecanico", "Precio" };
                float[] columnWidths = { 300, 300, 150 };
                DrawRow(e, headers, boldFont, Brushes.Black, x, y, columnWidths);
                y += lineHeight;

                foreach (var item in ot.OperadoresServicios)
                {
                    if (NoCabe(lineHeight)) return;
                    var servicio = DataManager.Instance.ObtenerServicioPorId(item.IdServicio);
                    // A null operator id becomes 0 before the name lookup; unknown services and
                    // operators show "No disponible".
                    var operador = DataManager.Instance.ObtenerNombreColaboradorPorId(item.IdOperador.GetValueOrDefault());
                    // Truncar los textos para que no superen los anchos definidos
                    string[] values = {
                    TruncateText(servicio?.Nombre ?? "No disponible", e, columnWidths[0], normalFont),
                    TruncateText(operador ?? "No disponible", e, columnWidths[1], normalFont),
                    $"${servicio?.Precio.ToString("N0")}"
                };
                    // When the service is not found, the price cell prints as a lone "$".
                    DrawRow(e, values, normalFont, Brushes.Black, x, y, columnWidths);
                    y += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay Mecanicos asignados en esta OT.", normalFont, Brushes.Black, x, y);
                y += lineHeight;
            }
            y += 5;

            // Eight lines are reserved so the totals, the notice and the signature line stay
            // together on one page.
            if (NoCabe(lineHeight * 8)) return;
            var productos = ot.ListaItem.Items.Where(item => item.IdTipoItem != (int)TipoItemEnum.Servicio).ToList();
            var servicios = ot.ListaItem.Items.Where(item => item.IdTipoItem == (int)TipoItemEnum.Servicio).ToList();

            var totalProductos = productos.Sum(item => item.ValorTotal);
            var totalServicios = servicios.Sum(item => item.ValorTotal);
            var totalGeneral = totalProductos + totalServicios;

            e.Graphics.DrawString($"Total Productos: ${totalProductos:N0}", boldFont, Brushes.Black, x, y);
            y += lineHeight;
            e.Graphics.DrawString($"Total Servicios: ${totalServicios:N0}", boldFont, Brushes.Black, x, y);
            y += lineHeight;
            // The general total is drawn in the title font, but y still advances by normal line
            // heights.
            e.Graphics.DrawString($"TOTAL GENERAL: ${totalGeneral:N0}", titleFont, Brushes.Black, x, y);
            y += lineHeight * 2;

            // Mensaje final
            e.Graphics.DrawString("Esta OT no representa una boleta o voucher de pago, los valores señalados pueden variar.", normalFont, Brushes.Black, x, y);
            y += lineHeight * 3;

            // Firma
            e.Graphics.DrawString("Firma Cliente recibe conforme __________________________", boldFont, Brushes.Black, x, y);
        };

        try
        {
            printDocument.Print();
            Debug.Log("OT enviada a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir OT: " + ex.Message);
        }
    }

    public void ImprimirReporteMensualExcel()
    {
        // Reads the prepared monthly report from DataManager; reporteMensualImpresion must be set
        // before the button is used.
        var ventas = DataManager.Instance.reporteMensualImpresion.ventas;
        var totalRetiros = DataManager.Instance.reporteMensualImpresion.totalRetiros;
        GenerarExcelReporteMensual(ventas, totalRetiros);
    }

    public void ImprimirReporteMensualHtml()
    {
        var ventas = DataManager.Instance.reporteMensualImpresion.ventas;
        var totalRetiros = DataManager.Instance.reporteMensualImpresion.totalRetiros;
        GenerarHTMLReporteMensualYAbrir(ventas, totalRetiros);
    }

    /// <summary>
    /// Builds a monthly sales table with one row per day and a column per payment method, then the
    /// column totals, the month's withdrawals and the net total. The page prints itself when it
    /// opens.
    /// </summary>
    public void GenerarHTMLReporteMensualYAbrir(List<TotalesRecaudadosPorDiaViewModel> ventas, decimal totalRetiros)
    {
        string nombreSucursal = DataManager.Instance.sucursalActual.Nombre;
        string nombreUsuario = DataManager.Instance.Credenciales.nombre;
        string fechaActual = DateTime.Now.ToString("dd/MM/yyyy");
        string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
        // The heading's month comes from the first day's date in es-ES, for example "marzo"
        // followed by the year; an empty list leaves the heading without a month.
        string mesActual = ventas.FirstOrDefault()?.Fecha.ToString("MMMM yyyy", new CultureInfo("es-ES")) ?? "";

        decimal totalEfectivo = ventas.Sum(v => v.Efectivo);
        decimal totalTarjetaDebito = ventas.Sum(v => v.TarjetaDebito);
        decimal totalTarjetaCredito = ventas.Sum(v => v.TarjetaCredito);
        decimal totalTransferencia = ventas.Sum(v => v.TransferenciaBancaria);
        decimal totalCheque = ventas.Sum(v => v.Cheque);
        decimal totalCtaCte = ventas.Sum(v => v.CuentaCorriente);
        decimal totalMensual = ventas.Sum(v => v.TotalRecaudado);
        // The net monthly total subtracts withdrawals from the sum of TotalRecaudado; for example,
        // 1.500.000 − 200.000 gives 1.300.000.
        decimal totalNeto = totalMensual - totalRetiros;

        var sb = new StringBuilder();
        sb.AppendLine("<html><head><meta charset='UTF-8'><style>");
        // Cells are right-aligned for numbers; the date cells override this with left alignment.
        sb.AppendLine("body { font-family: 'Courier New'; font-size: 10pt; margin: 20px; } table { border-collapse: collapse; width: 100%; } th, td { border: 1px solid black; padding: 4px; text-align: right; } th { background-color: #ddd; }</style></head><body onload='window.print()'>");
        sb.AppendLine($"<h2>Reporte Mensual de Ventas - {mesActual}</h2>" +
                      $"<p><strong>Sucursal:</strong> {CodificarHtml(nombreSucursal)}<br/>" +
                      $"<strong>Solicita reporte:</strong> {CodificarHtml(nombreUsuario)}<br/>" +
                      $"<strong>Fecha de generación:</strong> {fechaEmision}</p>");

        sb.AppendLine("<table><thead><tr><th style='text-align:left;'>Fecha</th><th>Efectivo</th><th>Débito</th><th>Crédito</th><th>Transferencia</th><th>Cheque</th><th>Cta. Corriente</th><th>Total</th></tr></thead><tbody>");

        foreach (var dia in ventas)
        {
            sb.AppendLine($"<tr><td style='text-align:left;'>{dia.Fecha:dd/MM/yyyy}</td><td>{dia.Efectivo:N0}</td><td>{dia.TarjetaDebito:N0}</td><td>{dia.TarjetaCredito:N0}</td><td>{dia.TransferenciaBancaria:N0}</td><td>{dia.Cheque:N0}</td><td>{dia.CuentaCorriente:N0}</td><td>{dia.TotalRecaudado:N0}</td></tr>");
        }

        sb.AppendLine($"<tr><th style='text-align:left;'>TOTALES</th><th>{totalEfectivo:N0}</th><th>{totalTarjetaDebito:N0}</th><th>{totalTarjetaCredito:N0}</th><th>{totalTransferencia:N0}</th><th>{totalCheque:N0}</th><th>{totalCtaCte:N0}</th><th>{totalMensual:N0}</th></tr>");
        // colspan 7 places the amount under the Total column.
        sb.AppendLine($"<tr><td style='text-align:left;' colspan='7'><strong>Retiros del mes</strong></td><td>{totalRetiros:N0}</td></tr>");
        sb.AppendLine($"<tr><td style='text-align:left;' colspan='7'><strong>Total Mensual</strong></td><td>{totalNeto:N0}</td></tr>");
        sb.AppendLine("</tbody></table></body></html>");

        // One file per generation day; generating again on the same day overwrites it.
        string fileName = $"Reporte_Mensual_{fechaActual.Replace("/", "-")}.html";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        File.WriteAllText(filePath, sb.ToString());

        Application.OpenURL("file:///" + filePath);
    }

    /// <summary>
    /// Writes the same monthly data as a CSV file and opens it with the default program for .csv
    /// files. FormattableString.Invariant fixes '.' as the decimal separator with no grouping, so
    /// numbers never contain commas that would split fields.
    /// </summary>
    public void GenerarExcelReporteMensual(List<TotalesRecaudadosPorDiaViewModel> ventas, decimal totalRetiros)
    {
        var csv = new StringBuilder();
        csv.AppendLine("Fecha,Efectivo,Debito,Credito,Transferencia,Cheque,CtaCorriente,Total");

        foreach (var dia in ventas)
        {
            // The date keeps a dd/MM/yyyy order; under the invariant culture '/' stays a literal
            // slash.
            csv.AppendLine(FormattableString.Invariant($"{dia.Fecha:dd/MM/yyyy},{dia.Efectivo},{dia.TarjetaDebito},{dia.TarjetaCredito},{dia.TransferenciaBancaria},{dia.Cheque},{dia.CuentaCorriente},{dia.TotalRecaudado}"));
        }
        var totalMensual = ventas.Sum(v => v.TotalRecaudado);
        var totalNeto = totalMensual - totalRetiros;
        csv.AppendLine(FormattableString.Invariant($"TOTALES,{ventas.Sum(v => v.Efectivo)},{ventas.Sum(v => v.TarjetaDebito)},{ventas.Sum(v => v.TarjetaCredito)},{ventas.Sum(v => v.TransferenciaBancaria)},{ventas.Sum(v => v.Cheque)},{ventas.Sum(v => v.CuentaCorriente)},{totalMensual}"));
        // Seven commas put the net value in the eighth column, the Total column.
        csv.AppendLine(FormattableString.Invariant($"TOTAL MENSUAL (menos retiros),,,,,,,{totalNeto}"));

        // A fixed file name, so each export replaces the previous one.
        string fileName = $"ReporteMensual.csv";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        File.WriteAllText(filePath, csv.ToString());

        Application.OpenURL("file:///" + filePath);
    }


    public void GenerarResumenPorCategoriaHTML()
    {
    }

    public void GenerarResumenPorCategoriaExcel()
    {
    }

    /// <summary>
    /// Groups the sold items by category name and writes a self-printing HTML table with the
    /// quantity and value per category, then totals for products, services, other charges and
    /// everything. GroupBy keeps groups in the order their first item appears, so the row numbers
    /// follow the input order.
    /// </summary>
    public void GenerarHTMLResumenPorCategoriaYAbrir(List<ItemVendidoViewModel> ventasActuales)
    {
        string nombreSucursal = DataManager.Instance.sucursalActual.Nombre;
        string nombreUsuario = DataManager.Instance.Credenciales.nombre;
        string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

        // Products without a category, services without a type and every other item type all fall
        // into the same "Sin categoría" group.
        var agrupado = ventasActuales
    .GroupBy(item => ObtenerNombreCategoria(item));



        // Products and services are matched by exact type; every other type counts as an extra
        // charge, so the three partial totals add up to totalGeneral.
        decimal totalProductos = ventasActuales.Where(i => i.TipoItem == (int)TipoItemEnum.Producto).Sum(i => i.ValorTotal);
        decimal totalServicios = ventasActuales.Where(i => i.TipoItem == (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        decimal totalCargos = ventasActuales.Where(i => i.TipoItem != (int)TipoItemEnum.Producto && i.TipoItem != (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        decimal totalGeneral = ventasActuales.Sum(i => i.ValorTotal);

        var sb = new StringBuilder();
        sb.AppendLine("<html><head><meta charset='UTF-8'><style>");
        sb.AppendLine("body { font-family: 'Courier New'; font-size: 10pt; margin: 20px; }");
        sb.AppendLine("table { border-collapse: collapse; width: 100%; }");
        sb.AppendLine("th, td { border: 1px solid black; padding: 4px; text-align: right; }");
        sb.AppendLine("th { background-color: #ddd; }</style></head><body onload='window.print()'>");
        sb.AppendLine($"<h2>Resumen de Ventas por Categoría</h2>" +
                      $"<p><strong>Sucursal:</strong> {CodificarHtml(nombreSucursal)}<br/>" +
                      $"<strong>Solicita reporte:</strong> {CodificarHtml(nombreUsuario)}<br/>" +
                      $"<strong>Fecha de generación:</strong> {fechaEmision}</p>");

        sb.AppendLine("<table><thead><tr><th style='text-align:left;'>#</th><th style='text-align:left;'>Categoría</th><th>Cantidad</th><th>Total</th></tr></thead><tbody>");
        int contador = 1;
        foreach (var grupo in agrupado)
        {
            string categoria = grupo.Key;
            // Quantities are summed as integers and values as decimals within each group.
            int cantidad = grupo.Sum(i => i.Cantidad);
            decimal valorTotal = grupo.Sum(i => i.ValorTotal);
            sb.AppendLine($"<tr><td>{contador}</td><td style='text-align:left;'>{CodificarHtml(categoria)}</td><td>{cantidad}</td><td>{valorTotal:N0}</td></tr>");
            contador++;
        }
        sb.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Productos</th><td>{totalProductos:N0}</td></tr>");
        sb.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Servicios</th><td>{totalServicios:N0}</td></tr>");
        sb.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Cargos Extra</th><td>{totalCargos:N0}</td></tr>");
        sb.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total General</th><td>{totalGeneral:N0}</td></tr>");
        sb.AppendLine("</tbody></table></body></html>");

        // The file name includes the date and minute, so exports in different minutes do not
        // overwrite each other.
        string fileName = $"Resumen_Ventas_Categorias_{DateTime.Now:yyyyMMdd_HHmm}.html";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        File.WriteAllText(filePath, sb.ToString());

        Application.OpenURL("file:///" + filePath);

    }

    /// <summary>
    /// CSV form of the same category summary; the numbers are written with the invariant culture.
    /// </summary>
    public void GenerarExcelResumenPorCategoria(List<ItemVendidoViewModel> ventasActuales)
    {
        var agrupado = ventasActuales
            .GroupBy(item => ObtenerNombreCategoria(item));

        decimal totalProductos = ventasActuales.Where(i => i.TipoItem == (int)TipoItemEnum.Producto).Sum(i => i.ValorTotal);
        decimal totalServicios = ventasActuales.Where(i => i.TipoItem == (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        decimal totalCargos = ventasActuales.Where(i => i.TipoItem != (int)TipoItemEnum.Producto && i.TipoItem != (int)TipoItemEnum.Servicio).Sum(i => i.ValorTotal);
        decimal totalGeneral = ventasActuales.Sum(i => i.ValorTotal);

        var csv = new StringBuilder();
        csv.AppendLine("N°,Categoría,Cantidad Total,Valor Total");

        int contador = 1;
        foreach (var grupo in agrupado)
        {
            string categoria = grupo.Key;
            int cantidad = grupo.Sum(i => i.Cantidad);
            decimal valorTotal = grupo.Sum(i => i.ValorTotal);

            // Category text is written as it is, without quoting.
            csv.AppendLine(FormattableString.Invariant($"{contador},{categoria},{cantidad},{valorTotal}"));
            contador++;
        }

        // An empty row separates the category rows from the totals.
        csv.AppendLine($",,,");
        csv.AppendLine(FormattableString.Invariant($",Total Productos,,{totalProductos}"));
        csv.AppendLine(FormattableString.Invariant($",Total Servicios,,{totalServicios}"));
        csv.AppendLine(FormattableString.Invariant($",Total Cargos Extra,,{totalCargos}"));
        csv.AppendLine(FormattableString.Invariant($",TOTAL GENERAL,,{totalGeneral}"));

        string fileName = $"Resumen_Ventas_Categorias_{DateTime.Now:yyyyMMdd_HHmm}.csv";
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        File.WriteAllText(filePath, csv.ToString());

        Application.OpenURL("file:///" + filePath);
    }

    /// <summary>
    /// Category names are looked up through DataManager in upper case: product categories by id,
    /// and service types for services.
    /// </summary>
    private string ObtenerNombreCategoria(ItemVendidoViewModel item)
    {
        if (item.TipoItem == (int)TipoItemEnum.Producto)
            return item.Categoria.HasValue ? DataManager.Instance.ObtenerNombreCategoriaPorId(item.Categoria.Value).ToUpper() : "Sin categoría";

        if (item.TipoItem == (int)TipoItemEnum.Servicio)
            return item.Categoria.HasValue ? DataManager.Instance.ObtenerNombreTipoServicioPorId(item.Categoria.Value).ToUpper() : "Sin categoría";

        // Items of any other type have no category lookup.
        return "Sin categoría";
    }


    /// <summary>
    /// Draws the values left to right, advancing by the matching column width; columnWidths must
    /// have at least as many entries as values.
    /// </summary>
    void DrawRow(PrintPageEventArgs e, string[] values, Font font, Brush brush, float x, float y, float[] columnWidths)
    {
        float currentX = x;
        for (int i = 0; i < values.Length; i++)
        {
            e.Graphics.DrawString(values[i], font, brush, currentX, y);
            currentX += columnWidths[i];
        }
    }
    /// <summary>
    /// Shortens text to fit maxWidth, ending it with "...". Characters are removed one at a time
    /// until the text plus "..." fits; if nothing fits, only "..." is returned.
    /// </summary>
    string TruncateText(string text, PrintPageEventArgs e, float maxWidth, Font font)
    {
        // Text that already fits is returned unchanged, without an ellipsis.
        if (e.Graphics.MeasureString(text, font).Width <= maxWidth)
        {
            return text;
        }

        // Si el texto está demasiado largo, agregar "..."
        while (e.Graphics.MeasureString(text + "...", font).Width > maxWidth && text.Length > 0)
        {
            // Each pass remeasures the whole string, so very long texts cost one measurement per
            // removed character.
            text = text.Substring(0, text.Length - 1);
        }

        return text + "...";
    }







    /// <summary>
    /// Método para imprimir texto con salto de línea y limitar el ancho máximo
    /// </summary>
    float PrintWrappedTextWithMaxWidth(PrintPageEventArgs e, string text, Font font, Brush brush, float x, float y, float maxWidth, float lineHeight)
    {
        // Word wrap by measured width that draws as it goes and returns the y below the last drawn
        // line, so callers can continue from there.
        string[] words = text.Split(' ');
        string currentLine = "";

        foreach (string word in words)
        {
            // The trailing space is part of the measured text, so a line counts as full slightly
            // before its visible words reach maxWidth.
            string testLine = currentLine + word + " ";
            float testWidth = e.Graphics.MeasureString(testLine, font).Width;

            // When the word would overflow, the line so far is drawn and the word starts a new
            // line.
            if (testWidth > maxWidth)
            {
                // Si excede el ancho máximo, imprime la línea actual y cambia de línea
                e.Graphics.DrawString(currentLine, font, brush, x, y);
                y += lineHeight;
                currentLine = word + " ";
            }
            else
            {
                currentLine = testLine;
            }
        }

        // Imprime la última línea
        if (!string.IsNullOrEmpty(currentLine))
        {
            // The last partial line is always drawn, since it holds at least the trailing space.
            e.Graphics.DrawString(currentLine, font, brush, x, y);
            y += lineHeight;
        }

        // The returned y is one line below the last line drawn.
        return y;
    }

    private string ConvertirEstadoOT(int idEstado)
    {
        // Order states 1 to 4 have labels; any other id shows as "Desconocido".
        switch (idEstado)
        {
            case 1: return "Sin Iniciar";
            case 2: return "Iniciado";
            case 3: return "Cerrado";
            case 4: return "Cancelado";
            default: return "Desconocido";
        }
    }

    /// <summary>
    /// Método para imprimir texto con salto de línea según cantidad de caracteres
    /// </summary>
    private float PrintWrappedText(PrintPageEventArgs e, string text, Font font, Brush brush, float x, float y, int maxCharsPerLine, float lineHeight)
    {
        // Draws each line from WrapText at one fixed line step; the maxCharsPerLine parameter
        // shadows the field of the same name, so the limit is whatever the caller passes.
        foreach (string line in WrapText(text, maxCharsPerLine))
        {
            e.Graphics.DrawString(line, font, brush, x, y);
            y += lineHeight;
        }
        return y;
    }

    private string FormatearDecimal(decimal value)
    {
        // Truncates toward zero and then groups thousands the es-ES way; 1234567.89 becomes
        // "1.234.567" and −5.7 becomes "-5".
        return Math.Truncate(value).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Wraps by character count. A word goes on the current line unless the line, with its trailing
    /// space, plus the word would exceed the limit. With a limit of 10, "uno dos tres cuatro" gives
    /// "uno dos", "tres" and "cuatro".
    /// </summary>
    private List<string> WrapText(string text, int maxCharsPerLine)
    {
        List<string> lines = new List<string>();
        string[] words = text.Split(' ');
        string currentLine = "";

        foreach (string word in words)
        {
            // A single word longer than the limit is kept whole on its own line.
            if ((currentLine + word).Length > maxCharsPerLine)
            {
                lines.Add(currentLine.TrimEnd());
                currentLine = word + " ";
            }
            else
            {
                currentLine = currentLine + word + " ";
            }
        }

        if (!string.IsNullOrEmpty(currentLine))
        {
            lines.Add(currentLine.TrimEnd());
        }

        return lines;
    }

    private void DrawTableWithCenteredColumns(PrintPageEventArgs e, string[] headers, List<string[]> rows, Font font, float x, float y, float tableWidth, float[] columnWidths, float rowHeight, int[] centeredColumns)
    {
        float currentY = y;
        float currentX = x;

        // Encabezados
        foreach (string header in headers)
        {
            e.Graphics.DrawString(header, font, Brushes.Black, currentX, currentY);
            currentX += columnWidths[Array.IndexOf(headers, header)];
        }
        currentY += rowHeight;
        e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);

        // Filas
        foreach (string[] row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                if (centeredColumns.Contains(i))
                {
                    SizeF textSize = e.Graphics.MeasureString(row[i], font);
                    float centeredX = currentX + (columnWidths[i] - textSize.Width) / 2;
                    e.Graphics.DrawString(row[i], font, Brushes.Black, centeredX, currentY);
                }
                else
                {
                    e.Graphics.DrawString(row[i], font, Brushes.Black, currentX, currentY);
                }
                currentX += columnWidths[i];
            }
            currentY += rowHeight;
            e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        // Líneas verticales
        float lineX = x;
        for (int i = 0; i < columnWidths.Length; i++)
        {
            e.Graphics.DrawLine(Pens.Black, lineX, y, lineX, currentY);
            lineX += columnWidths[i];
        }
        e.Graphics.DrawLine(Pens.Black, x + tableWidth, y, x + tableWidth, currentY);
    }

    private void DrawTable(PrintPageEventArgs e, string[] headers, List<string[]> rows, Font font, float x, float y, float tableWidth, float[] columnWidths, float rowHeight)
    {
        float currentY = y;
        float currentX = x;

        // Encabezados
        for (int i = 0; i < headers.Length; i++)
        {
            e.Graphics.DrawString(headers[i], font, Brushes.Black, currentX, currentY);
            currentX += columnWidths[i];
        }
        currentY += rowHeight;
        e.Graphics.DrawLine(Pens.Black, x, currentY - rowHeight, x + tableWidth, currentY - rowHeight);
        e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);

        currentX = x;
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths.Length > i ? columnWidths[i] : 0f;
        }

        // Filas
        foreach (string[] row in rows)
        {
            currentX = x;
            for (int i = 0; i < row.Length; i++)
            {
                e.Graphics.DrawString(row[i], font, Brushes.Black, currentX, currentY);
                currentX += columnWidths[i];
            }
            currentY += rowHeight;
            e.Graphics.DrawLine(Pens.Black, x, currentY, x + tableWidth, currentY);
        }

        // Líneas verticales
        currentX = x;
        for (int i = 0; i <= headers.Length; i++)
        {
            e.Graphics.DrawLine(Pens.Black, currentX, y, currentX, currentY);
            currentX += columnWidths.Length > i ? columnWidths[i] : 0f;
        }
    }

    /// <summary>
    /// ZXing renderer that paints the encoded BitMatrix into a System.Drawing Bitmap, one pixel per
    /// matrix cell, so the image has the matrix's exact size.
    /// </summary>
    public class MyBitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Bitmap Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            // The matrix size already includes ZXing's scaling to the requested width and height
            // and the quiet-zone margin.
            Bitmap bitmap = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Set cells are bars and are painted black; all other cells are white.
                    bitmap.SetPixel(x, y, matrix[x, y] ? System.Drawing.Color.Black : System.Drawing.Color.White);
                }
            }
            return bitmap;
        }
        /// <summary>
        /// The overload without options forwards null options; Render ignores them anyway.
        /// </summary>
        public Bitmap Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }
    }

    private string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        // Maps document type ids to printed titles; unlisted ids print "Documento Desconocido".
        switch (idTipoDocumento)
        {
            case (int)TipoDocumentoEnum.FacturaElectronica: return "Factura";
            case (int)TipoDocumentoEnum.BoletaElectronica: return "Boleta";
            case (int)TipoDocumentoEnum.GuiaDespachoElectronica: return "Guía de despacho";
            case (int)TipoDocumentoEnum.Cotizacion: return "Cotización";
            case (int)TipoDocumentoEnum.Voucher_VenSala: return "Voucher - Venta de Sala";
            case (int)TipoDocumentoEnum.ComprobanteDePago: return "Comprobante de pago";
            case (int)TipoDocumentoEnum.Proforma: return "Factura de Compra";
            case (int)TipoDocumentoEnum.Compra: return "Factura de Compra Ingresada";
            case (int)TipoDocumentoEnum.Voucher_OT: return "Voucher - Orden de trabajo";
            case (int)TipoDocumentoEnum.NotaCredito: return "Nota de Credito";
            case (int)TipoDocumentoEnum.ReservaStock: return "Reserva de Stock";
            default: return "Documento Desconocido";
        }
    }

    private string ParsearTipoDePago(int idTipoPago)
    {
        // Maps payment type ids to Spanish labels; callers skip id 0 before calling this.
        switch (idTipoPago)
        {
            case (int)BillingPaymentTypeEnum.Cash: return "Efectivo";
            case (int)BillingPaymentTypeEnum.CreditCard: return "Tarjeta de Crédito";
            case (int)BillingPaymentTypeEnum.DebitCard: return "Tarjeta de Débito";
            case (int)BillingPaymentTypeEnum.BankTransfer: return "Transferencia Bancaria";
            case (int)BillingPaymentTypeEnum.Check: return "Cheque";
            case (int)BillingPaymentTypeEnum.Credit: return "Cuenta Corriente";
            case (int)BillingPaymentTypeEnum.Exempt: return "Exenta";
            default: return "Tipo de Pago Desconocido";
        }
    }


    /// <summary>
    /// Test print with a fixed text and timestamp, used to check that the selected printer accepts
    /// GDI+ jobs. Each step is wrapped in its own try/catch, so a failure while drawing is logged
    /// separately from a failure to start the job.
    /// </summary>
    public void PrintTextoPlanoDefensivo()
    {
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError("La impresora seleccionada no es válida: " + selectedPrinter);
            return;
        }

        // Seleccionamos un tamaño de papel disponible de la impresora
        var defaultPaper = printDocument.PrinterSettings.PaperSizes
            .Cast<PaperSize>()
            .FirstOrDefault(p => p.Kind == PaperKind.A4); // Buscamos el tamaño 'A4'

        // Si el papel A4 está disponible, lo seleccionamos
        if (defaultPaper != null)
        {
            // A4 is chosen only when the printer reports it; otherwise the printer's default paper
            // is kept.
            printDocument.DefaultPageSettings.PaperSize = defaultPaper;
        }

        // Márgenes mínimos (puedes ajustarlos si es necesario)
        printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

        printDocument.PrintPage += (sender, e) =>
        {
            try
            {
                // Usamos una fuente genérica que no requiera instalación adicional
                Font font;
                // Falls back to the generic sans-serif family if Arial cannot be created.
                try
                {
                    font = new Font("Arial", 12); // Intentamos Arial
                }
                catch
                {
                    font = new Font(FontFamily.GenericSansSerif, 12); // Fallback
                }

                // DrawString honours the '\n', so the date appears on a second line.
                string text = "PRUEBA DE IMPRESIÓN SEGURA\nFecha: " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                try
                {
                    // Drawn at a fixed point 50 units from the page's top-left corner, independent
                    // of the margins.
                    e.Graphics.DrawString(text, font, Brushes.Black, new PointF(50, 50));
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error al usar e.Graphics: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error general en PrintPage: " + ex.Message);
            }
        };


        try
        {
            printDocument.Print();


            Debug.Log("Impresión de prueba enviada a: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al intentar imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes a small text file and asks Notepad to print it with /p, which sends it to the system
    /// default printer rather than to selectedPrinter. This bypasses System.Drawing printing
    /// entirely, so it can show whether problems come from that layer.
    /// </summary>
    public void PrintPruebaBasicaPorNotepad()
    {
        try
        {
            string text = "TEST DE IMPRESIÓN BÁSICA\nFecha: " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            // A fixed file name, overwritten on each test.
            string path = Path.Combine(Application.persistentDataPath, "prueba.txt");

            // The file is written before Notepad is started, so the path it receives already
            // exists.
            File.WriteAllText(path, text);
            Debug.Log("Archivo de prueba creado en: " + path);

            // Imprime ese archivo con Notepad
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("notepad.exe", $"/p \"{path}\"")
            {
                CreateNoWindow = true,
                UseShellExecute = false
            });

            // Process.Start does not wait for Notepad to finish, so this log only confirms that
            // the process was launched.
            Debug.Log("Impresión básica enviada mediante Notepad.");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error en impresión básica: " + ex.Message);
        }
    }

}
