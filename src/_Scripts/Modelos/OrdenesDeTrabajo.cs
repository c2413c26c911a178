// Órdenes de trabajo (OT), servicios y operadores de servicio.
using System;
using System.Collections.Generic;

/// <summary>
/// Summary of a work order as listed. OTHandler reads its Id and NumeroOrden, while the full
/// details come as AltaOrdenDeTrabajoViewModel.
/// </summary>
public class OrdenDeTrabajo
{
    public int Id { get; set; }
    public int NumeroOrden { get; set; }
    /// <summary>
    /// The full model also carries IdEstadoOT, and that is the one OTHandler.IdEstadoOT reads.
    /// </summary>
    public int IdEstadoOT { get; set; }
    public int? IdEstadoNotificacionOT { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int IdSupervisor { get; set; }
    public string RutCliente { get; set; }
    public string Solicitante { get; set; }
    public string Patente { get; set; }
    public string Marca { get; set; }
    public string Modelo { get; set; }
    public int? Year { get; set; }
    public string Version { get; set; }
    public string Motor { get; set; }
    public string Faire { get; set; }
    public string Faceite { get; set; }
    public string FCabina { get; set; }
    public string FComb { get; set; }
    /// <summary>
    /// The order's items, in the same ListaItem wrapper that documents use.
    /// </summary>
    public ListaItem Carro { get; set; }
}

/// <summary>
/// The full data of an order. OTHandler shows its plate and client from this object, not from the
/// summary.
/// </summary>
public class AltaOrdenDeTrabajoViewModel
{
    public DateTime? FechaEntrada { get; set; }
    public DateTime? FechaSalida { get; set; }
    public int IdEstadoOT { get; set; }
    public int IdSupervisor { get; set; }
    public string Solicitante { get; set; }
    public string NombreCliente { get; set; }
    public string RutCliente { get; set; }
    public string DireccionCliente { get; set; }
    public string TelefonoCliente { get; set; }
    public string EmailCliente { get; set; }
    /// <summary>
    /// The plate is PatenteVehiculo here but Patente in OrdenDeTrabajo.
    /// </summary>
    public string PatenteVehiculo { get; set; }
    public string Marca { get; set; }
    public string Modelo { get; set; }
    public int? Year { get; set; }
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; }
    public string Chassis { get; set; }
    public string Version { get; set; }
    public string Motor { get; set; }
    public string Faire { get; set; }
    public string Faceite { get; set; }
    public string Fcomb { get; set; }
    public string Color { get; set; }
    public string Trasera { get; set; }
    public string Delantera { get; set; }
    public int? ProximoServicio { get; set; }
    public string Comentario { get; set; }
    public string ComentarioSalida { get; set; }
    public ListaItem ListaItem { get; set; }
    /// <summary>
    /// The order's services with their assigned operators, the same type that
    /// DataManager.operadoresConsultados holds.
    /// </summary>
    public List<OperadorServicio> OperadoresServicios { get; set; }
}

/// <summary>
/// A service in the catalog. DataManager keeps a general list and a list for the current branch.
/// </summary>
public class Servicio
{
    public int Id { get; set; }
    public int IdTipoServicio { get; set; }
    public string Nombre { get; set; }
    public string Descripcion { get; set; }
    public decimal Precio { get; set; }
    /// <summary>
    /// Optional, while Precio is always present.
    /// </summary>
    public decimal? BonificacionTotal { get; set; }
    public int Minutos { get; set; }
}

public class TipoServicio
{
    public int Id { get; set; }
    public string TipoServicioNombre { get; set; }
}

/// <summary>
/// A service assigned within an order, with its name and value copied in.
/// </summary>
public class OperadorServicio
{
    public int? Id { get; set; }
    /// <summary>
    /// Nullable, so an entry can exist without an operator.
    /// </summary>
    public int? IdOperador { get; set; }
    public int IdServicio { get; set; }
    public int? IdEstadoServicio { get; set; }
    public string NombreServicio { get; set; }
    public decimal ValorServicio { get; set; }
}
