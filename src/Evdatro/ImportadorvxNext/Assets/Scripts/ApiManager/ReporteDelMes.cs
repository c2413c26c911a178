/*
 * Shows a branch's collected totals for each day of a chosen month as a paged list, with
 * per-method totals and the month's withdrawals subtracted. SolicitarListaVentas and
 * SolicitarRetirosMes send the branch id and the DatePicker's month and year to ApiController.
 * ActualizarListaVentas and SumarTotalEnRetiros, which this class never calls itself, read the
 * answers back from DataManager.importesDelMesPorDia and DataManager.retirosDelMes. Paging works
 * as in the daily report: a new Paginacion on each ListarVentas and one FilaVentaMes row per day
 * on the current page. CalcularTotalesConRetiros also hands its figures to
 * DataManager.reporteMensualImpresion and only then shows the print button.
 */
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
/// Holds the monthly report's state and UI references. It has no Start, so nothing is requested
/// until SolicitarListaVentas is called.
/// </summary>
public class ReporteDelMes : MonoBehaviour
{
    [SerializeField] private TMP_Text OutConsultaText;
    /// <summary>
    /// Null until the first ListarVentas; ActualizarTextoPaginacion needs it set.
    /// </summary>
    private Paginacion paginacion;
    public FilaVentaMes filaVenta;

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

    [SerializeField] private int elementosPorPagina = 10;

    public Transform ventasTransform;

    /// <summary>
    /// After ActualizarListaVentas both lists refer to the same DataManager object.
    /// </summary>
    public List<TotalesRecaudadosPorDiaViewModel> importesRegistrados = new List<TotalesRecaudadosPorDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesActuales = new List<TotalesRecaudadosPorDiaViewModel>();
    public DatePicker date;
    private decimal Retiros;

    /// <summary>
    /// Hidden on enable and on each new request; shown only at the end of
    /// CalcularTotalesConRetiros, after the print data is set.
    /// </summary>
    public GameObject BotonImpresion;

    public GameEventSO OnCargaScreen;

    /// <summary>
    /// Subscribes the page buttons and hides the print button; unlike the daily report, the total
    /// texts are not cleared here.
    /// </summary>
    private void OnEnable()
    {
        // Agregar los listeners de los botones
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
        BotonImpresion.SetActive(false);
    }

    private void OnDisable()
    {
        // Limpiar los listeners al desactivar el objeto
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Keeps the first child and destroys the rest. Because Destroy is deferred to the end of the
    /// frame, childCount stays fixed during the loop.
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
    /// Redraws the list and per-method totals first, so the retiros step can write the grand total,
    /// withdrawals and remainder last.
    /// </summary>
    public void SumarTotalEnRetiros()
    {
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();
    }

    /// <summary>
    /// The remainder can go negative; for example, 900000 collected with 1000000 withdrawn shows
    /// -100.000. The print data receives a reference to importesActuales, not a copy, and the print
    /// button is shown only after both values are stored.
    /// </summary>
    public void CalcularTotalesConRetiros()
    {
        decimal totalRecaudado = 0;
        foreach (var venta in importesActuales)
        {
            totalRecaudado += venta.TotalRecaudado;
        }

        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelMes);
        decimal totalRestante = totalRecaudado - totalRetiros;

        TotalGeneral.text = totalRecaudado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = totalRestante.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        DataManager.Instance.reporteMensualImpresion.totalRetiros = totalRetiros;
        DataManager.Instance.reporteMensualImpresion.ventas = importesActuales;

        BotonImpresion.SetActive(true);
    }

    /// <summary>
    /// Hides the print button so the previous result can't be printed while a new one loads, raises
    /// the loading screen and asks for the month's daily totals.
    /// </summary>
    public void SolicitarListaVentas()
    {
        BotonImpresion.SetActive(false);
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerTotalesRecaudadosPorDia( DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear());
    }

    /// <summary>
    /// Sends the withdrawal request, then draws the daily totals already stored in DataManager; the
    /// withdrawal figures come later through SumarTotalEnRetiros.
    /// </summary>
    public void ActualizarListaVentas()
    {
        
        SolicitarRetirosMes();
        importesRegistrados = DataManager.Instance.importesDelMesPorDia;
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();

    }

    public void SolicitarRetirosMes()
    {
        ApiController.Instance.TraerRetirosPorMes(DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear());
    }

    /// <summary>
    /// With no days it shows the empty message, disables both page buttons and refreshes the page
    /// labels from the Paginacion just built.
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
        OutConsultaText.text = "";
        ActualizarPagina();
    }


    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }


    /// <summary>
    /// Clears the old rows, enables the buttons according to the page position and creates one
    /// FilaVentaMes per index in the current page's range.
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
        // Clamps the end to the list size, so a last page with fewer days than elementosPorPagina
        // stops at the final index.
        endIndex = Mathf.Min(endIndex, importesActuales.Count);

        for (int i = startIndex; i < endIndex; i++)
        {
            TotalesRecaudadosPorDiaViewModel v = importesActuales[i];
            FilaVentaMes venta = Instantiate(filaVenta, ventasTransform);
            // Numbering and stripes use the index in the whole month list, so they continue across
            // pages.
            int numero = i + 1;
            PopularDatosVenta(numero, venta, v);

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
        // Skips the page move while no Paginacion exists; ActualizarPagina still runs.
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
    /// The date is shown as a two-digit day and an abbreviated Spanish month name; amounts use N0
    /// in es-ES, so they have no decimals and use dots as thousands separators.
    /// </summary>
    private void PopularDatosVenta(int pos, FilaVentaMes f, TotalesRecaudadosPorDiaViewModel p)
    {
        f.Numero.text = pos.ToString();
        f.Fecha.text = p.Fecha.ToString("dd MMM", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalRecaudado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }

    /// <summary>
    /// Sums each method over every day in importesActuales, not only the visible page; TotalRetiros
    /// and TotalDiario are left untouched.
    /// </summary>
    public void CalcularYActualizarTotales() 
    {
        decimal totalRecaudado = 0;
        decimal totalEfectivo = 0;
        decimal totalCredito = 0;
        decimal totalDebito = 0;
        decimal totalTransferencias = 0;
        decimal totalCheque = 0;
        decimal totalCuentaCorriente = 0;

        foreach (var venta in importesActuales)
        {
            totalRecaudado += venta.TotalRecaudado;
            totalEfectivo += venta.Efectivo;
            totalCredito += venta.TarjetaCredito;
            totalDebito += venta.TarjetaDebito;
            totalTransferencias += venta.TransferenciaBancaria;
            totalCheque += venta.Cheque;
            totalCuentaCorriente += venta.CuentaCorriente;
        }

        TotalGeneral.text = totalRecaudado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = totalEfectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = totalCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = totalDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = totalTransferencias.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = totalCheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = totalCuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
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
