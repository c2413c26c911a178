/*
 * Shows one cash register's payments for a chosen day as a paged list of rows, with per-method
 * totals and the day's withdrawals subtracted from the grand total. Requests go out through
 * ApiController with the current register id and the DatePicker date. The answers are read back
 * from DataManager.importesDelDia and DataManager.retirosDelDia by ActualizarListaVentas and
 * SumarTotalEnRetiros, which this class never calls itself. ListarVentas builds a new Paginacion
 * from importesActuales, and ActualizarPagina then draws only the current page's slice under
 * ventasTransform. The totals cover the whole list, not just the visible page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Xml.Serialization;

/// <summary>
/// Holds the day report's state: the two payment lists, the current Paginacion and the UI
/// references set in the Inspector.
/// </summary>
public class ReporteDelDia : MonoBehaviour
{
    /// <summary>
    /// Raised when a sales request starts; OffCargaScreen is raised in this class only when the
    /// selected date can't be read.
    /// </summary>
    public GameEventSO OnCargaScreen;

    public GameEventSO OffCargaScreen;

    /// <summary>
    /// Receives the error text shown to the user when the DatePicker throws.
    /// </summary>
    public GameEventStringSO Modal;

    [SerializeField] private TMP_Text OutConsultaText;
    /// <summary>
    /// A new object is built on each InicializarPaginacion call; it is null until the first
    /// ListarVentas, and ActualizarTextoPaginacion needs it set.
    /// </summary>
    private Paginacion paginacion;
    /// <summary>
    /// Prefab instantiated once for each visible row.
    /// </summary>
    public FilaVenta filaVenta;

    /// <summary>
    /// A row's stripe color comes from its index in the whole list, not its position on the page.
    /// </summary>
    public Color oddColor;
    public Color evenColor;

    [Header("Textos Totales")]
    [Space()]
    [SerializeField] private TMP_Text TotalGeneral;
    [SerializeField] private TMP_Text TotalCredito;
    [SerializeField] private TMP_Text TotalDebito;
    [SerializeField] private TMP_Text TotalEfectivo;
    [SerializeField] private TMP_Text TotalCtaCorriente;
    [SerializeField] private TMP_Text TotalCheque;
    [SerializeField] private TMP_Text TotalTranferencias;
    [SerializeField] private TMP_Text TotalRetiros;
    [SerializeField] private TMP_Text TotalDiario;

    [Header("Paginacion Ventas")]
    [Space()]
    
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    /// <summary>
    /// Rows per page passed to Paginacion; defaults to 10.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;

    public Transform ventasTransform;

    /// <summary>
    /// After ActualizarListaVentas both fields refer to the same list object taken from
    /// DataManager, so neither holds a separate copy.
    /// </summary>
    public List<PagosPorCajaYDiaViewModel> importesRegistrados = new List<PagosPorCajaYDiaViewModel>();
    public List<PagosPorCajaYDiaViewModel> importesActuales = new List<PagosPorCajaYDiaViewModel>();

    public DatePicker date;
    private decimal Retiros;

    /// <summary>
    /// Subscribes the page buttons while enabled and blanks every total, so a reopened panel shows
    /// no old figures until new data is drawn.
    /// </summary>
    private void OnEnable()
    {
        // Agregar los listeners de los botones
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
        LimpiarTotales();
    }

    private void OnDisable()
    {
        // Limpiar los listeners al desactivar el objeto
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    private void Start()
    {
        StartCoroutine(EjecutarEnSiguienteFrame());
    }

    /// <summary>
    /// yield return null defers the first request to the next frame instead of sending it during
    /// Start.
    /// </summary>
    private IEnumerator EjecutarEnSiguienteFrame()
    {   
        yield return null;
        SolicitarListaVentas();
    }

    /// <summary>
    /// Destroys every child of ventasTransform except the first one, which stays. Unity's Destroy
    /// takes effect at the end of the frame, so childCount does not shrink during the loop and
    /// every index from 1 upward is visited.
    /// </summary>
    public void LimpiarListaVentas()
    {
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Asks the API for the register's withdrawals on the selected date. If the DatePicker throws,
    /// a modal shows the message, the loading screen is lowered and no request is sent.
    /// </summary>
    public void SolicitarRetirosDiarios()
    {
        DateTime fecha = new DateTime();

        try
        {
            // Intentar obtener la fecha seleccionada
            fecha = date.GetSelectedDate();
            Debug.Log("Fecha válida: " + fecha.ToShortDateString());
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error en fecha seleccionada: " + e.Message);
            Modal.Raise("Error en fecha seleccionada: " + e.Message);
            OffCargaScreen.Raise();
            return;
        }
        ApiController.Instance.TraerRetirosPorCajaYDia(DataManager.Instance.CajaActual.Id, fecha);
    }
    /// <summary>
    /// Redraws the list and the per-method totals, then CalcularTotalesConRetiros writes
    /// TotalGeneral again with the same sum and adds the withdrawal and remainder texts from
    /// DataManager.retirosDelDia.
    /// </summary>
    public void SumarTotalEnRetiros()
    {
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();
    }

    /// <summary>
    /// Raises the loading screen, then requests the register's payments for the selected date; an
    /// unreadable date ends with the modal and the loading screen lowered.
    /// </summary>
    public void SolicitarListaVentas()
    {
        OnCargaScreen.Raise();
        DateTime fecha = new DateTime();

        try
        {
            // Intentar obtener la fecha seleccionada
            fecha = date.GetSelectedDate();
            Debug.Log("Fecha válida: " + fecha.ToShortDateString());
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error en fecha seleccionada: " + e.Message);
            Modal.Raise("Error en fecha seleccionada: " + e.Message);
            OffCargaScreen.Raise();
            return;
        }
        ApiController.Instance.ObtenerPagosPorCajaYDia(DataManager.Instance.CajaActual.Id, fecha);
    }

    /// <summary>
    /// Sends the withdrawal request first, then draws the payments already stored in
    /// DataManager.importesDelDia; only the per-method sums are shown here, not withdrawals.
    /// </summary>
    public void ActualizarListaVentas()
    {
        
        SolicitarRetirosDiarios();
        importesRegistrados = DataManager.Instance.importesDelDia;
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();

    }

    /// <summary>
    /// Resets pagination to the current list size before drawing. With no payments it shows the
    /// empty message, disables both page buttons and still refreshes the page labels, which relies
    /// on the Paginacion just built.
    /// </summary>
    public void ListarVentas()
    {
        LimpiarListaVentas();
        InicializarPaginacion(importesActuales.Count);

        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("0 Ventas encontradas.");
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            ActualizarTextoPaginacion();
            return;
        }
        RespuestaConsulta("");
        ActualizarPagina();
    }


    /// <summary>
    /// The label shows the total row count, not the page count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }


    /// <summary>
    /// Redraws only the current page: it clears the old rows, enables the buttons according to the
    /// page position and creates one FilaVenta for each index in the page's range.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaVentas();

        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }

        // Actualizar botones de navegación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Obtener índices de inicio y fin para la página actual
        int startIndex = paginacion.ObtenerIndiceInicio();
        int endIndex = paginacion.ObtenerIndiceFinal();
        // Clamps the end to the list size: if ObtenerIndiceFinal gives 30 while 23 payments exist,
        // the loop stops at index 22.
        endIndex = Mathf.Min(endIndex, importesActuales.Count);

        for (int i = startIndex; i < endIndex; i++)
        {
            PagosPorCajaYDiaViewModel v = importesActuales[i];
            FilaVenta venta = Instantiate(filaVenta, ventasTransform);
            // Row numbers are 1-based and count across pages, so index 20 is shown as 21.
            int numero = i + 1;
            PopularDatosVenta(numero, venta, v);

            // Index 0, shown as row 1, gets evenColor.
            if (i % 2 == 0)
            {
                venta.Background.color = evenColor;
            }
            else
            {
                venta.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    public void SiguientePagina()
    {
        // The null check skips the page move when no list has been drawn yet; ActualizarPagina
        // runs anyway.
        paginacion?.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion?.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Fills one row. Amounts use N0 in es-ES, so 1234567.6 becomes 1.234.568, with no decimals and
    /// dots as thousands separators; the time is 24-hour HH:mm.
    /// </summary>
    private void PopularDatosVenta(int pos, FilaVenta f, PagosPorCajaYDiaViewModel p)
    {
        f.SetId(p.IdDocumento);
        f.Numero.text = pos.ToString();
        f.Hora.text = p.FechaHoraPago.ToString("HH:mm");
        f.Comprobantes.text = p.NumerosComprobante.ToString();
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void RespuestaConsulta(string mensaje)
    {
        OutConsultaText.text = mensaje;
    }

    /// <summary>
    /// Sums each payment method over all of importesActuales and writes the seven totals; the
    /// withdrawal and remainder texts are left as they were.
    /// </summary>
    public void CalcularYActualizarTotales()
    {
        decimal totalPagado = 0;
        decimal totalEfectivo = 0;
        decimal totalCredito = 0;
        decimal totalDebito = 0;
        decimal totalTransferencias = 0;
        decimal totalCheque = 0;
        decimal totalCuentaCorriente = 0;

        foreach (var venta in importesActuales)
        {
            totalPagado += venta.TotalPagado;
            totalEfectivo += venta.Efectivo;
            totalCredito += venta.TarjetaCredito;
            totalDebito += venta.TarjetaDebito;
            totalTransferencias += venta.TransferenciaBancaria;
            totalCheque += venta.Cheque;
            totalCuentaCorriente += venta.CuentaCorriente;
        }

        TotalGeneral.text = totalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = totalEfectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = totalCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = totalDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = totalTransferencias.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = totalCheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = totalCuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// The remainder is payments minus withdrawals and can be negative; for example, 150000 paid
    /// with 40000 withdrawn shows 110.000.
    /// </summary>
    public void CalcularTotalesConRetiros()
    {
        decimal totalPagado = 0;
        foreach (var venta in importesActuales)
        {
            totalPagado += venta.TotalPagado;
        }

        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelDia);
        decimal totalRestante = totalPagado - totalRetiros;

        TotalGeneral.text = totalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalRestante.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

    }

    /// <summary>
    /// Blanks all nine total texts, including withdrawals and remainder.
    /// </summary>
    public void LimpiarTotales()
    {
        TotalGeneral.text = "";
        TotalEfectivo.text = "";
        TotalCredito.text = "";
        TotalDebito.text = "";
        TotalTranferencias.text = "";
        TotalCheque.text = "";
        TotalCtaCorriente.text = "";
        TotalRetiros.text = "";
        TotalDiario.text = "";
    }

    /// <summary>
    /// Adds every Monto in the list; an empty list gives 0.
    /// </summary>
    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        decimal total = 0;

        foreach (RetiroResultViewModel retiro in retiros)
        {
            total += retiro.Monto;
        }

        return total;
    }
}
