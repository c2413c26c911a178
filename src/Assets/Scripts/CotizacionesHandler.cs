/*
 * Lists quotation documents for the current branch in a paged, striped table and shows the details
 * of one when it is picked. SolicitarCotizaciones sends the request to ApiController.
 * ActualizarListaCotizaciones then takes DataManager.Instance.documentos as the current list, and
 * ListarVotizaciones rebuilds the pager and calls ActualizarPagina to draw one page of FilaVoucher
 * rows. AplicarFiltrosVoucher and LimpiarFiltrosVoucher replace the current list and redraw
 * through the same path, while the page buttons only move the pager and redraw. CargarCotizacion
 * publishes the chosen document to DataManager and loads its items into the POS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CotizacionesHandler : MonoBehaviour
{
    //Titulos
    [SerializeField]
    private TMP_Text TituloText;
    //Eventos
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    [Header("Textos Documento")]
    [Space]
    [SerializeField] 
    private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField]
    private TMP_Text Rut_Text;
    [SerializeField]
    private TMP_Text NombreCliente_Text;

    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Rows per page; it is read only when InicializarPaginacion builds a new pager.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;

    private Paginacion paginacion;
    /// <summary>
    /// Holds either the same list object as DataManager.Instance.documentos or a filtered copy made
    /// by AplicarFiltrosVoucher.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;
    public PosHandler POS;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;

    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;
    public GameObject BotonAnularVoucher;
    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling the object again does not
    /// stack duplicate handlers on the page buttons.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    void OnDisable()
    {
        // Resets the detail labels to "-" so the hidden screen does not keep showing the last
        // quotation.
        LimpiarTextos();
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarCotizaciones()
    {
        // The loading event is raised before the request, and the call returns nothing that is
        // used here; ActualizarListaCotizaciones picks up the list later from
        // DataManager.Instance.documentos.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosPorTipoYSucursal(DataManager.Instance.sucursalActual.id, (int)TipoDocumentoEnum.Cotizacion);
    }

    public void ActualizarListaCotizaciones()
    {
        // Only the reference is assigned, so both fields point to one list object until a filter
        // replaces it.
        documentosActuales = DataManager.Instance.documentos;
        ListarVotizaciones();
    }

    public void ListarVotizaciones()
    {
        LimpiarLista();
        // A new pager is built on every listing, so each new data set or filter discards the
        // previous page position.
        InicializarPaginacion(documentosActuales.Count);

        // With no documents the buttons are disabled here, because ActualizarPagina returns before
        // it sets them.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontrados.";
            botonPaginaAnterior.interactable = botonPaginaSiguiente.interactable = false;
            ActualizarTextoPaginacion();
            return;
        }

        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Cotizaciones encontradas.";
            return;
        }
        TituloText.text = ".";
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int start = paginacion.ObtenerIndiceInicio();
        int end = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Cotizaciones");
        for (int i = start; i < end; i++)
        {
            Documento datosVoucher = documentosActuales[i];

            FilaVoucher row = Instantiate(filaVoucher, ColumnTransform);

            int pos = i + 1;
            PopularDatosVoucher(pos, row, datosVoucher);

            // Parity uses i, the index in the whole list, not the row's place on the page: i=0
            // gets evenColor and i=1 gets oddColor.
            if (i % 2 == 0)
            {
                row.Background.color = evenColor;
            } else 
            {
                row.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion();
    }

    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        // FechaEmision and Id are nullable and are read with .Value, which throws
        // InvalidOperationException when empty, so every listed document needs both.
        DateTime dt = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = dt.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;

        // N0 with Spanish culture prints no decimals and groups digits with periods, so 1234567
        // becomes 1.234.567.
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        f.SetId(o.Id.Value);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Child 0 is kept and every later child is destroyed. Destroy takes effect at the end of
        // the frame, so childCount does not shrink while the loop runs.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }
    public void SiguientePagina()
    {
        // If nothing has been listed yet, paginacion is null and only the redraw runs. With the
        // initial empty list, ActualizarPagina returns before it reads paginacion.
        paginacion?.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion?.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }

    public void CargarCotizacion(int idVoucher)
    {
        // The document is stored both as the consulted one and as the one to print, so other code
        // can read it from DataManager.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;

        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();

        NumeroDocumentoText.text = "N. Documento : "+ documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : "+ documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : "+documentoConsultado.NombreReceptor;

        POS.CargarListaCotizacion(documentoConsultado.ListaItem);

        // Once a quotation is loaded, the voucher and modify buttons are shown and the quotation
        // and cancel buttons are hidden.
        BotonVoucher.SetActive(true);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(false);
    }

    public void AplicarFiltrosVoucher()
    {
        // The name and RUT filters are lowercased on both sides for a case-insensitive substring
        // match. The number filter is matched as typed against the text of NumeroDocumento.
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // The full DataManager.Instance.documentos is always filtered, not the current result, so
        // filters do not stack across calls. Every non-empty filter must match and empty ones pass
        // everything. For example, a number filter of "12" keeps document 3120, because the test
        // is a substring match.
        List<Documento> resultados = DataManager.Instance.documentos.Where(doc =>
            (string.IsNullOrEmpty(filtroNombre) ||
                (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))
            ) &&

            (string.IsNullOrEmpty(filtroNDocumento) ||
                doc.NumeroDocumento.ToString().Contains(filtroNDocumento)
            ) &&

            (string.IsNullOrEmpty(filtroNRut) ||
                (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))
            )
        ).ToList();

        documentosActuales = resultados;
        ListarVotizaciones();
    }

    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        documentosActuales = DataManager.Instance.documentos; // ← reinicia a los datos originales
        ListarVotizaciones();
    }
}
