// Enumeraciones de tipos de ítem, documento y pago.
public enum TipoItemEnum
{
    /// <summary>
    /// The values are explicit because code stores them as ints, as in Item.IdTipoItem.
    /// </summary>
    Producto = 1,
    Servicio = 2
}

public enum TipoDocumentoEnum
{
    FacturaElectronica = 1,
    BoletaElectronica = 2,
    GuiaDespachoElectronica = 3,
    Cotizacion = 4,
    Voucher_VenSala = 5,
    ComprobanteDePago = 6,
    Proforma = 7,
    Compra = 8,
    /// <summary>
    /// Numbering jumps from 8 to 13, because these are fixed ids, not positions.
    /// </summary>
    Voucher_OT = 13,
    NotaCredito = 14,
    ReservaStock = 15,
    VoucherAnulado = 16
}

public enum BillingPaymentTypeEnum
{
    Cash = 1,
    CreditCard = 2,
    DebitCard = 3,
    BankTransfer = 4,
    Check = 5,
    Credit = 6,
    Exempt = 7
}
