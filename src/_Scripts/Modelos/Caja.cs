// Pagos, totales y retiros de caja (reportes diario y mensual).
using System;
using System.Collections.Generic;

// Importes por medio de pago.
public class ImportesPorMedioDePago
{
    public decimal Efectivo { get; set; }
    public decimal TarjetaCredito { get; set; }
    public decimal TarjetaDebito { get; set; }
    public decimal TransferenciaBancaria { get; set; }
    public decimal Cheque { get; set; }
    public decimal CuentaCorriente { get; set; }
}

/// <summary>
/// One payment in a cash register's day, split by payment method, with its document id and its
/// receipt numbers joined in one string.
/// </summary>
public class PagosPorCajaYDiaViewModel : ImportesPorMedioDePago
{
    public int IdDocumento { get; set; }
    public DateTime FechaHoraPago { get; set; }
    public string NumerosComprobante { get; set; }
    public decimal TotalPagado { get; set; }
}

/// <summary>
/// One day of the monthly report: totals for each method plus the day's overall total.
/// </summary>
public class TotalesRecaudadosPorDiaViewModel : ImportesPorMedioDePago
{
    public DateTime Fecha { get; set; }
    public decimal TotalRecaudado { get; set; }
}

public class RetiroResultViewModel
{
    public DateTime Fecha { get; set; }
    public decimal Monto { get; set; }
    public string NombreSucursal { get; set; }
    public string NombreCajero { get; set; }
    public string Receptor { get; set; }
    public string Comentario { get; set; }
}

/// <summary>
/// Data for printing the month. DataManager starts with an empty instance whose ventas is null
/// until it is set.
/// </summary>
public class ReporteMensualImpresion
{
    public List<TotalesRecaudadosPorDiaViewModel> ventas { get; set; }
    public decimal totalRetiros { get; set; }
}
