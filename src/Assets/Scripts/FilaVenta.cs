using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVenta : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Hora;
    public TMP_Text Comprobantes;
    public TMP_Text TotalEfectivo;
    public TMP_Text TotalDebito;
    public TMP_Text TotalCredito;
    public TMP_Text TotalTranferencias;
    public TMP_Text TotalCtaCorriente;
    public TMP_Text TotalCheque;
    public TMP_Text TotalGeneral;
    [SerializeField] public Image Background;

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
