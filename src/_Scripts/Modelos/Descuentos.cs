// Descuentos de sucursal, producto y servicio.
using System;

/// <summary>
/// A branch discount with its percentage, validity dates, modification date and active flag.
/// </summary>
public class Descuento
{
    public int Id { get; set; }
    public int IdSucursal { get; set; }
    public string NombreDescuento { get; set; }
    /// <summary>
    /// The percentage is a float, while the amounts in documents are decimal.
    /// </summary>
    public float PorcentajeDescuento { get; set; }
    /// <summary>
    /// Both dates are nullable here, unlike in the product and service view models, where they are
    /// always present.
    /// </summary>
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
    public bool SinTermino { get; set; }
    public bool Estado { get; set; }
}

/// <summary>
/// A discount linked to one product, with the product's name and description copied in.
/// </summary>
public class DescuentoProductoViewModel
{
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    public int IdProducto { get; set; }
    public string NombreProducto { get; set; }
    public string DescripcionProducto { get; set; }
}

/// <summary>
/// The same structure as the product version, for a service.
/// </summary>
public class DescuentoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    public int IdServicio { get; set; }
    public string NombreServicio { get; set; }
    public string DescripcionServicio { get; set; }
}

/// <summary>
/// Base for discounts that are active on a single product or service. The subclasses add the id of
/// that link.
/// </summary>
public class DescuentoActivoViewModel
{
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime FechaInicio { get; set; }
    public DateTime FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}

public class DescuentoProductoSucursalViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
}

public class IdDescuentoViewModel
{
    public int IdDescuento { get; set; }
}

/// <summary>
/// Fields for creating a branch discount. Unlike Descuento, it has no Id, Estado or modification
/// date.
/// </summary>
public class ViewModelDescuentoSucursal
{
    public int IdSucursal { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
}

/// <summary>
/// The creation fields plus the product that the new discount is related to.
/// </summary>
public class CrearDescuentoYRelacionarProductoViewModel : ViewModelDescuentoSucursal
{
    public int IdProducto { get; set; }
}

/// <summary>
/// The creation fields plus the service that the new discount is related to.
/// </summary>
public class CrearDescuentoYRelacionarServicioViewModel : ViewModelDescuentoSucursal
{
    public int IdServicio { get; set; }
}

/// <summary>
/// IdDescuentoProducto identifies the link between discount and product, separate from IdDescuento.
/// </summary>
public class DescuentoActivoProductoViewModel : DescuentoActivoViewModel
{
    public int IdDescuentoProducto { get; set; }
}

public class DescuentoActivoServicioViewModel : DescuentoActivoViewModel
{
    public int IdDescuentoServicio { get; set; }
}
