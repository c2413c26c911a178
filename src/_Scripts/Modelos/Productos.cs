// Productos, categorías y proveedores.
using System.Collections.Generic;

public class Producto
{
    public int Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string DescripcionProducto { get; set; }
}

public class Categoria
{
    public int Id { get; set; }
    public string NombreCategoria { get; set; }
}

public class IdProductoViewModel
{
    public int IdProducto { get; set; }
}

/// <summary>
/// Refers to its products only by their Id values in IdProductosProveedor, not by Producto objects,
/// and that list is null until something sets it.
/// </summary>
public class Proveedor
{
    public int Id { get; set; }
    public Empresa Empresa { get; set; }
    public List<int> IdProductosProveedor { get; set; }
    public bool Estado { get; set; }
}

/// <summary>
/// Has the same shape as Proveedor without Estado, but Id is nullable, so this model can carry no
/// Id at all.
/// </summary>
public class AgregarOModificarProveedorViewModel
{
    public int? Id { get; set; }
    public Empresa Empresa { get; set; }
    public List<int> IdProductosProveedor { get; set; }
}
