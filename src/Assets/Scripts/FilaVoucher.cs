// Fila de una cotización: la misma fila de documento, sin usar su tipo.
public class FilaVoucher : FilaDocumento
{
}
