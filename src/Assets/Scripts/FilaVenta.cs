using TMPro;
using UnityEngine;

// Fila de un pago del día: la fila del mes más la hora, los comprobantes y el documento.
public class FilaVenta : FilaVentaMes
{
    public TMP_Text Hora;
    public TMP_Text Comprobantes;

    [SerializeField] private GameEventIntSO SeleccionarDocumento;

    private int idDocumento;

    public void SetId(int _id)
    {
        idDocumento = _id;
    }

    public void Seleccionar()
    {
        SeleccionarDocumento.Raise(idDocumento);
    }
}
