// Documentos (ventas, cotizaciones, facturas de compra) y sus ítems.
using System;
using System.Collections.Generic;

/// <summary>
/// A stored document: the shared data plus its number, payment type, issue date and an optional
/// discount total.
/// </summary>
public class Documento : DatosDocumento
{
    public int NumeroDocumento { get; set; }
    public int IdTipoPago { get; set; }
    public DateTime? FechaEmision { get; set; }
    /// <summary>
    /// Nullable here, but required in AltaOModificacionDocumentoViewModel.
    /// </summary>
    public decimal? TotalDescuentos { get; set; }
}

// Datos comunes del documento y de su alta o modificación.
public class DatosDocumento
{
    /// <summary>
    /// Nullable. DataManager.ObtenerDocumentoPorId compares it with an int, so a document with a
    /// null Id is never found.
    /// </summary>
    public int? Id { get; set; }
    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public string RutEmisor { get; set; }
    public string NombreEmisor { get; set; }
    public string GiroEmisor { get; set; }
    public string ComunaEmisor { get; set; }
    public string CiudadEmisor { get; set; }
    public string DireccionEmisor { get; set; }
    public string EmailEmisor { get; set; }
    public string TelefonoEmisor { get; set; }
    public string RutReceptor { get; set; }
    public string NombreReceptor { get; set; }
    public string GiroReceptor { get; set; }
    public string ComunaReceptor { get; set; }
    public string CiudadReceptor { get; set; }
    public string DireccionReceptor { get; set; }
    public string EmailReceptor { get; set; }
    public string TelefonoReceptor { get; set; }
    public int IdVendedor { get; set; }
    public string NombreVendedor { get; set; }
    public string Comentarios { get; set; }
    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Items are wrapped in ListaItem, whose Items can also be null. PosHandler treats either null
    /// as an empty cart.
    /// </summary>
    public ListaItem ListaItem { get; set; }
}

public class ListaItem
{
    public List<Item> Items { get; set; }
}

public class Item
{
    public int? Codigo { get; set; }
    public string CodigoInterno { get; set; }
    public string Descripcion { get; set; }
    /// <summary>
    /// FacturaHandler fills this with the int value of TipoItemEnum.Producto.
    /// </summary>
    public int IdTipoItem { get; set; }
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    /// <summary>
    /// The percentage is a float, next to an optional total amount discounted.
    /// </summary>
    public float DescuentoPorcentaje { get; set; }
    public decimal? DescuentoTotal { get; set; }
    /// <summary>
    /// PosHandler sums this field for the cart total.
    /// </summary>
    public decimal ValorTotal { get; set; }
    public int? IdUbicacionStock { get; set; }
}

// Lo que se envía al dar de alta o modificar: los datos del documento, con el total de descuentos ya resuelto.
public class AltaOModificacionDocumentoViewModel : DatosDocumento
{
    public decimal TotalDescuentos { get; set; }
}

/// <summary>
/// Summary of a sold line by item type, with an optional category, quantity and value.
/// </summary>
public class ItemVendidoViewModel
{
    public int TipoItem { get; set; }
    public int? Categoria { get; set; }
    public int Cantidad { get; set; }
    public decimal ValorTotal { get; set; }
}
