// Stock por producto, sucursal y ubicación.
using System;
using System.Collections.Generic;

/// <summary>
/// Combines a stock row with fields describing a change: date, old, changed and current quantities,
/// operation, document, collaborator and comment. Nothing here keeps Cantidad, CantidadAnterior and
/// CantidadModificada consistent with each other, so whoever fills the object decides how they
/// relate.
/// </summary>
public class StockResultado
{
    public int Id { get; set; }
    public int IdUbicacionStock { get; set; }
    public string UbicacionStockNombre { get; set; }
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int Cantidad { get; set; }
    public int StockCritico { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int CantidadModificada { get; set; }
    public int CantidadAnterior { get; set; }
    public int IdTipoOperacion { get; set; }
    public string NombreOperacion { get; set; }
    /// <summary>
    /// The document and collaborator fields are nullable, so a record may come with none of them,
    /// and readers must handle null.
    /// </summary>
    public int? IdDocumento { get; set; }
    public int? NumeroDocumento { get; set; }
    public string NombreDocumento { get; set; }
    public int? IdColaborador { get; set; }
    public string Comentario { get; set; }
}

public class UbicacionStock
{
    public int Id { get; set; }
    public string NombreUbicacion { get; set; }
    public int IdSucursal { get; set; }
}

public class IdProductoSucursalViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
}

public class IdProductoSucursalUbicacionViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int IdUbicacionStock { get; set; }
}

/// <summary>
/// ListaStock is null rather than empty unless it is set, so code that loops over it needs a null
/// check first.
/// </summary>
public class ListaStockParaActualizarViewModel
{
    public List<StockParaActualizarViewModel> ListaStock { get; set; }
}

public class StockParaActualizarViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int IdUbicacionStock { get; set; }
    public int Cantidad { get; set; }
}
