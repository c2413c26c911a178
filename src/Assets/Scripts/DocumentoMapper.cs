/// <summary>
/// Builds an AltaOModificacionDocumentoViewModel from a Documento by copying fields one to one: the
/// id; the issuer and receiver RUT, name, business line, comuna, city, address, email and phone;
/// the seller; comments; amounts; due date; and the document type, branch and client type ids.
/// TotalDescuentos is the only field that is converted: when it has no value, GetValueOrDefault
/// supplies the default of its type. ListaItem is assigned directly rather than rebuilt. A null
/// documento throws NullReferenceException on the first field read.
/// </summary>
public static class DocumentoMapper
{
    public static AltaOModificacionDocumentoViewModel ConvertirADocumentoViewModel(Documento documento)
    {
        return new AltaOModificacionDocumentoViewModel
        {
            Id = documento.Id,
            RutEmisor = documento.RutEmisor,
            NombreEmisor = documento.NombreEmisor,
            RutReceptor = documento.RutReceptor,
            NombreReceptor = documento.NombreReceptor,
            GiroEmisor = documento.GiroEmisor,
            GiroReceptor = documento.GiroReceptor,
            ComunaEmisor = documento.ComunaEmisor,
            ComunaReceptor = documento.ComunaReceptor,
            CiudadEmisor = documento.CiudadEmisor,
            CiudadReceptor = documento.CiudadReceptor,
            DireccionEmisor = documento.DireccionEmisor,
            DireccionReceptor = documento.DireccionReceptor,
            EmailEmisor = documento.EmailEmisor,
            EmailReceptor = documento.EmailReceptor,
            TelefonoEmisor = documento.TelefonoEmisor,
            TelefonoReceptor = documento.TelefonoReceptor,
            IdVendedor = documento.IdVendedor,
            NombreVendedor = documento.NombreVendedor,
            Comentarios = documento.Comentarios,
            TotalDescuentos = documento.TotalDescuentos.GetValueOrDefault(),
            Neto = documento.Neto,
            Iva = documento.Iva,
            Total = documento.Total,
            FechaVencimiento = documento.FechaVencimiento,
            IdTipoDocumento = documento.IdTipoDocumento,
            IdSucursal = documento.IdSucursal,
            IdTipoCliente = documento.IdTipoCliente,
            ListaItem = documento.ListaItem
        };
    }
}
