/*
 * Lists electronic invoices and receipts for the current branch in a paged, striped table with a
 * type column, and searches them by name, document number, RUT and internal item code.
 * SolicitarDocumentos requests both document types from ApiController. ActualizarListaDocumentos
 * then takes DataManager.Instance.documentos as the current list, and ListarDocumentos rebuilds
 * the pager before ActualizarPagina draws one page of FilaDocumento rows. Filtering replaces the
 * current list and redraws through the same path, while the page buttons only move the pager.
 * TipoDocumentoParser turns a type id into the label shown in the type column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DocumentosHandler : MonoBehaviour
{
    //Titulos
    [SerializeField]
    private TMP_Text TituloText;
    //Eventos
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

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
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    public FilaDocumento filaDocumento;
    public Transform ColumnTransform;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    public TMP_InputField searchCodInterno;
    
    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling the object again does not
    /// stack duplicate handlers.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarDocumentos()
    {
        OnCargaScreen.Raise();
        // Both types are asked for in one call, and the call returns nothing that is used here;
        // ActualizarListaDocumentos reads the result later from DataManager.Instance.documentos.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { (int)TipoDocumentoEnum.FacturaElectronica, (int)TipoDocumentoEnum.BoletaElectronica });
    }

    public void ActualizarListaDocumentos()
    {
        // Only the reference is assigned, so both fields share one list object until a filter
        // replaces it.
        documentosActuales = DataManager.Instance.documentos;
        ListarDocumentos();
    }

    public void ListarDocumentos()
    {
        LimpiarLista();
        InicializarPaginacion(documentosActuales.Count);

        // With no documents the buttons are disabled here, because ActualizarPagina returns before
        // it sets them.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Documentos encontrados.";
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
            TituloText.text = "0 Documentos encontradas.";
            return;
        }
        TituloText.text = ".";
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int start = paginacion.ObtenerIndiceInicio();
        int end = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Documentos");
        for (int i = start; i < end; i++)
        {
            Documento datosVoucher = documentosActuales[i];

            FilaDocumento row = Instantiate(filaDocumento, ColumnTransform);

            int pos = i + 1;
            PopularDatosVoucher(pos, row, datosVoucher);

            // Parity uses i, the index in the whole list: i=0 gets evenColor and i=1 gets
            // oddColor.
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

    private void PopularDatosVoucher(int pos, FilaDocumento f, Documento o)
    {
        // FechaEmision and Id are read with .Value, which throws InvalidOperationException when
        // empty, so every listed document needs both.
        DateTime dt = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        // Any type id without a case in TipoDocumentoParser is shown as "Desconocido".
        f.Tipo.text = TipoDocumentoParser.ObtenerNombreTipoDocumento(o.IdTipoDocumento);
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
        // Child 0 is kept and every later child is destroyed. Destroy is deferred to the end of
        // the frame, so childCount stays fixed during the loop.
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
        // With no pager yet, only the redraw runs; with the initial empty list, ActualizarPagina
        // returns before it reads paginacion.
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
        // The previous pager and its page position are discarded.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void AplicarFiltrosVoucher()
    {
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        string filtroCodInterno = searchCodInterno.text.Trim().ToLower();

        // The full DataManager.Instance.documentos is always filtered, so filters do not stack.
        // Every non-empty filter must match. For the internal code, a document passes when any of
        // its items has a CodigoInterno containing the lowercased text. A document whose
        // ListaItem.Items is null is dropped, and ListaItem must be non-null whenever that filter
        // is set.
        List<Documento> resultados = DataManager.Instance.documentos.Where(doc =>
            // Filtro por nombre
            (string.IsNullOrEmpty(filtroNombre) ||
                (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))
            ) &&

            // Filtro por número de documento
            (string.IsNullOrEmpty(filtroNDocumento) ||
                doc.NumeroDocumento.ToString().Contains(filtroNDocumento)
            ) &&

            // Filtro por RUT en cualquier campo
            (string.IsNullOrEmpty(filtroNRut) ||
                (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))
            ) &&

            // Filtro por código interno en la lista de items
            (string.IsNullOrEmpty(filtroCodInterno) ||
                (doc.ListaItem.Items != null && doc.ListaItem.Items.Any(item =>
                    !string.IsNullOrEmpty(item.CodigoInterno) &&
                    item.CodigoInterno.ToLower().Contains(filtroCodInterno)
                ))
            )
        ).ToList();


        documentosActuales = resultados;
        ListarDocumentos();
    }

    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        searchCodInterno.text = "";
        documentosActuales = DataManager.Instance.documentos; // ← reinicia a los datos originales
        ListarDocumentos();
    }

    /// <summary>
    /// Maps a numeric document type id to its Spanish display label by switching over
    /// TipoDocumentoEnum values; any id not listed returns "Desconocido".
    /// </summary>
    public static class TipoDocumentoParser
    {
        public static string ObtenerNombreTipoDocumento(int idTipoDocumento)
        {
            switch (idTipoDocumento)
            {
                case (int)TipoDocumentoEnum.FacturaElectronica: return "Factura";
                case (int)TipoDocumentoEnum.BoletaElectronica: return "Boleta";
                case (int)TipoDocumentoEnum.GuiaDespachoElectronica: return "Guía de despacho";
                case (int)TipoDocumentoEnum.Cotizacion: return "Cotización";
                case (int)TipoDocumentoEnum.Voucher_VenSala: return "Voucher - Venta de Sala";
                case (int)TipoDocumentoEnum.ComprobanteDePago: return "Comprobante de pago";
                case (int)TipoDocumentoEnum.Proforma: return "Factura de Compra Guardada";
                case (int)TipoDocumentoEnum.Compra: return "Factura de Compra Ingresada";
                case (int)TipoDocumentoEnum.Voucher_OT: return "Voucher - Orden de trabajo";
                case (int)TipoDocumentoEnum.NotaCredito: return "Nota de Credito";
                case (int)TipoDocumentoEnum.ReservaStock: return "Reserva de Stock";
                case (int)TipoDocumentoEnum.VoucherAnulado: return "Voucher Anulado";
                default: return "Desconocido";
            }
        }
    }
    
}
