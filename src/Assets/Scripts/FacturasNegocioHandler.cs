/*
 * Lists the purchase invoices that contain one product at the current branch and derives that
 * product's costs from them. SolicitarFacturas stores the product id, shows the loading panel and
 * asks ApiController for the invoices. ListarFacturas then reads
 * DataManager.Instance.factrurasIngresadas, sorts it newest first into facturasConsultadas,
 * computes the weighted average cost, last unit price and last unit discount for idProducto, and
 * fills the read-only fields. ActualizarPagina draws one page of FilaFacturaProducto rows through
 * Paginacion. LimpiarFormulario resets every one of these values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FacturasNegocioHandler : MonoBehaviour
{
  [Header("Factura")]
  [Space]

  public TMP_InputField CostoUltimaFacturaText;

  public TMP_InputField CostoPromedioPonderadoText;

  public TMP_InputField ValorEnStockText;

  public GameObject PanelCargaFactura;

  public Transform facturasContent;

  public FilaFacturaProducto filaFacturaProducto;

  [SerializeField]
  TMP_Text facturasOutText;

  [Header("Paginacion Servicios")]
  [Space]

  [SerializeField]
  TMP_Text paginaActualText;
  [SerializeField]
  TMP_Text TotalPaginasText;

  [SerializeField]
  TMP_Text totalElementosText;
  [SerializeField]
  int elementosPorPagina = 50;

  [SerializeField]
  Button botonPaginaSiguiente;

  [SerializeField]
  Button botonPaginaAnterior;

  /// <summary>
  /// Replaced by InicializarPaginacion and LimpiarDatosPaginacion, so each new listing starts from
  /// a fresh page position.
  /// </summary>
  Paginacion paginacion;

  public Color oddColor;

  public Color evenColor;


  /// <summary>
  /// The cost calculations and the paging loop all index into this list.
  /// </summary>
  List<Documento> facturasConsultadas = new List<Documento>();


  /// <summary>
  /// Set by SolicitarFacturas and read later by ListarFacturas and the row filler, so a request
  /// must come before listing. LimpiarFormulario sets it back to 0.
  /// </summary>
  int idProducto;

  decimal DescuentoUnitarioUltimaFactura;

  decimal CostoUltimaFactura;

  decimal CostoPromedioPonderado;

  decimal ValorTotalEnStock;

  public StockNegocioHandler stockHandler;


  public decimal GetCostoPromedioPonderado()
  {
    return CostoPromedioPonderado;
  }

  public decimal GetDescuentosUltimaFactura()
  {
    return DescuentoUnitarioUltimaFactura;
  }

  public decimal GetCostoCostoUltimaFactura()
  {
    return CostoUltimaFactura;
  }

  void OnEnable()
  {
    // Listeners are added here and removed in OnDisable, so re-enabling the panel does not attach
    // a second handler to each button.
    botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
    botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    LimpiarFormulario();
  }

  void OnDisable()
  {
    botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
    botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
  }

  public void SolicitarFacturas(int id)
  {
    idProducto = id;
    PanelCargaFactura.SetActive(true);
    ApiController.Instance.ObtenerFacturasPorProductoYSucursal(DataManager.Instance.sucursalActual.id, id);
  }

  public void ListarFacturas()
  {
    LimpiarLista(facturasContent);
    // With no invoices the form is reset, and the costs keep their zeroed values.
    if (DataManager.Instance.factrurasIngresadas.Count == 0)
    {
      LimpiarFormulario();
      facturasOutText.text = $"0 Facturas de Compra encontradas.";
      return;
    }
    // The order matters: the three calculations below read facturasConsultadas, so it must be
    // filled first.
    facturasConsultadas = DataManager.Instance.factrurasIngresadas.OrderByDescending(f => f.FechaEmision).ToList();
    CostoPromedioPonderado = CalcularCostoPromedioPonderado(idProducto);
    CostoUltimaFactura = CalcularPrecioUltimaFactura(idProducto);
    DescuentoUnitarioUltimaFactura = CalcularDescuentoUltimaFactura(idProducto);
    UpdateCostoUltimaFactura();
    UpdateCostoPromedioPonderado();
    facturasOutText.text = "";
    InicializarPaginacion(facturasConsultadas.Count);
    ActualizarPagina();
  }


  /// <summary>
  /// Sums quantity × unit price over every matching item of every invoice and divides by the total
  /// quantity. For example, 10 units at 100 plus 30 at 200 gives 7000 / 40 = 175.
  /// </summary>
  decimal CalcularCostoPromedioPonderado(int idProducto)
  {
    // Inicializar variables
    decimal sumaTotalCostos = 0m;
    int cantidadTotal = 0;

    // Recorrer facturas de compra del producto
    foreach (var factura in facturasConsultadas)
    {
      // Encontrar el item correspondiente al producto
      var items = factura.ListaItem.Items.Where(item => item.Codigo == idProducto);
      // Sumar el costo total y la cantidad
      foreach (var i in items)
      {
        sumaTotalCostos += i.Cantidad * i.PrecioUnitario;
        // Several items with the same code in one invoice are all counted.
        cantidadTotal += i.Cantidad;
      }
    }

    // Evitar división por cero
    if (cantidadTotal <= 0)
      return 0m;

    // Calcular costo promedio ponderado
    return sumaTotalCostos / cantidadTotal;
  }

  /// <summary>
  /// Returns the unit price of the first matching item in the newest invoice that contains the
  /// product. Invoices with a null FechaEmision sort last in descending order.
  /// </summary>
  decimal CalcularPrecioUltimaFactura(int idProducto)
  {
    // Ordenar facturas por fecha de emisión en orden descendente
    foreach (var factura in facturasConsultadas.OrderByDescending(f => f.FechaEmision))
    {
      // Buscar el item en la lista de items de la factura
      var item = factura.ListaItem.Items.FirstOrDefault(i => i.Codigo == idProducto);

      // Si se encuentra el producto, retornar el precio unitario
      if (item != null)
        return item.PrecioUnitario;
    }

    // Si no se encuentra el producto en ninguna factura, retornar 0
    return 0m;
  }


  /// <summary>
  /// Takes the newest matching item and spreads its total discount over its quantity. A discount of
  /// 1500 on 3 units gives 500. A null DescuentoTotal counts as 0, and a Cantidad of 0 makes the
  /// decimal division throw DivideByZeroException.
  /// </summary>
  decimal CalcularDescuentoUltimaFactura(int idProducto)
  {
    // Ordenar facturas por fecha de emisión en orden descendente
    foreach (var factura in facturasConsultadas.OrderByDescending(f => f.FechaEmision))
    {
      // Buscar el item en la lista de items de la factura
      var item = factura.ListaItem.Items.FirstOrDefault(i => i.Codigo == idProducto);

      // Si se encuentra el producto, calcular y retornar el descuento unitario
      if (item != null)
      {
        decimal descuentoTotal = item.DescuentoTotal.GetValueOrDefault();
        Debug.Log("Descuento Total" + descuentoTotal);
        decimal descuentoUnitario = descuentoTotal / item.Cantidad;
        Debug.Log("Descuento Unitario" + descuentoUnitario);
        return descuentoUnitario;
      }
    }

    Debug.Log("Producto no encontrado para calcular Descuento");
    // Si no se encuentra el producto en ninguna factura, retornar 0
    return 0m;
  }

  /// <summary>
  /// Uses the CostoPromedioPonderado left by the last ListarFacturas, so it returns 0 until one has
  /// run. A stock of 12 at an average of 175 gives 2100.
  /// </summary>
  public decimal CalcularValorTotalStock()
  {
    int stockTotal = stockHandler.CalcularStockTotal();
    ValorTotalEnStock = stockTotal * CostoPromedioPonderado;
    return ValorTotalEnStock;
  }


  public void ActualizarPagina()
  {


    if (facturasConsultadas.Count == 0)
    {
      LimpiarFormulario();
      return;
    }

    LimpiarLista(facturasContent);

    // Each button is enabled only when a page exists in its direction.
    botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
    botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

    // The Min bounds the final page, which may hold fewer than elementosPorPagina rows.
    for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), facturasConsultadas.Count); i++)
    {
      var documento = facturasConsultadas[i];
      var fila = Instantiate(filaFacturaProducto, facturasContent);
      // The row number comes from the absolute index, so numbering continues across pages instead
      // of restarting at 1.
      int pos = i + 1;

      PopularDatosFactura(pos, fila, documento);
    }

    ActualizarTextoPaginacion();
  }

  private void PopularDatosFactura(int pos, FilaFacturaProducto f, Documento d)
  {

    // A row with no document Id gets its button disabled and is never given an id.
    if (d.Id.HasValue)
    {
      f.SetId(d.Id.Value);
      f.boton.interactable = true;
    }
    else
    {
      f.boton.interactable = false;
    }
    f.Numero.text = pos.ToString();

    f.NumeroFactura.text = d.NumeroDocumento.ToString();

    f.Proveedor.text = d.NombreEmisor;

    // A null FechaEmision makes .Value throw here.
    f.Fecha.text = d.FechaEmision.Value.ToString("dd-MM-yyyy");

    Item item = ObtenerItemPorCodigo(d, idProducto);
    // When the invoice has no item for the product, the price and quantity cells keep the prefab's
    // text.
    if (item != null)
    {
      f.PrecioUnitario.text = item.PrecioUnitario.ToString("N0", new CultureInfo("es-CL"));
      f.Cantidad.text = item.Cantidad.ToString();
    }
  }

  Item ObtenerItemPorCodigo(Documento documento, int idProducto)
  {
    return documento.ListaItem.Items.FirstOrDefault(item => item.Codigo == idProducto);
  }

  void ActualizarTextoPaginacion()
  {
    paginaActualText.text = paginacion.PaginaActual.ToString();
    TotalPaginasText.text = paginacion.TotalPaginas.ToString();
  }

  public void SiguientePagina()
  {
    paginacion.SiguientePagina();
    ActualizarPagina();
  }

  public void PaginaAnterior()
  {
    paginacion.PaginaAnterior();
    ActualizarPagina();
  }

  public void InicializarPaginacion(int total)
  {
    paginacion = new Paginacion(total, elementosPorPagina);
    totalElementosText.text = total.ToString();
  }


  public void LimpiarFormulario()
  {
    // Also called from OnEnable, so every time the panel opens it starts empty with product 0.
    facturasConsultadas = new List<Documento>();
    LimpiarLista(facturasContent);
    CostoUltimaFactura = 0;
    CostoPromedioPonderado = 0;
    ValorTotalEnStock = 0;
    DescuentoUnitarioUltimaFactura = 0;
    // The fields are blanked here, but the Update calls below then write the zeroed costs back as
    // "0".
    CostoUltimaFacturaText.text = "";
    CostoPromedioPonderadoText.text = "";
    idProducto = 0;
    UpdateCostoUltimaFactura();
    UpdateCostoPromedioPonderado();
    LimpiarDatosPaginacion();
  }

  public void LimpiarDatosPaginacion()
  {
    // A zero-total Paginacion keeps the paging calls valid until the next listing.
    paginacion = new Paginacion(0, elementosPorPagina);
    paginaActualText.text = "0";
    TotalPaginasText.text = "0";
    totalElementosText.text = "0";
    botonPaginaSiguiente.interactable = false;
    botonPaginaAnterior.interactable = false;
  }

  public void LimpiarLista(Transform content)
  {
    // Asegurarse de que hay más de un hijo en el panel antes de intentar eliminar
    if (content.childCount > 1)
    {
      // Comenzar desde el segundo hijo (índice 1) y eliminar todos los hijos subsiguientes
      for (int i = 1; i < content.childCount; i++)
      {
        Destroy(content.GetChild(i).gameObject);
      }
    }
  }

  public void UpdateCostoUltimaFactura()
  {
    // readOnly is lifted only while the text is written and is restored right after, so the user
    // can never edit the value.
    CostoUltimaFacturaText.readOnly = false;
    CostoUltimaFacturaText.text = FormatToThousands(CostoUltimaFactura);
    CostoUltimaFacturaText.readOnly = true;
  }

  public void UpdateCostoPromedioPonderado()
  {
    CostoPromedioPonderadoText.readOnly = false;
    CostoPromedioPonderadoText.text = FormatToThousands(CostoPromedioPonderado);
    CostoPromedioPonderadoText.readOnly = true;
  }

  public void UpdateValorTotalStock()
  {
    ValorEnStockText.readOnly = false;
    ValorEnStockText.text = FormatToThousands(CalcularValorTotalStock());
    ValorEnStockText.readOnly = true;
  }

  string FormatToThousands(decimal value)
  {
    // Chilean format with no decimals and dots between thousands. For example, 1234567.6 becomes
    // "1.234.568".
    return value.ToString("N0", new CultureInfo("es-CL"));
  }


}
