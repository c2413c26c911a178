/*
 * One row of the work order list. Other code fills its texts, and Seleccionar raises SeleccionarOT
 * with the id given to SetId, which is 0 if SetId was never called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaOrdenTrabajo : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text NumeroOT;
    public TMP_Text Patente;
    public TMP_Text Modelo;
    public TMP_Text Cliente;
    public TMP_Text Solicitante;
    public TMP_Text Supervisor;
    public TMP_Text Estado;
    public TMP_Text Aviso;
    [SerializeField] public Image Background;

    [SerializeField] private GameEventIntSO SeleccionarOT;

    private int idOrden;

    public void SetId(int _id)
    {
        idOrden = _id;
    }

    public void Seleccionar()
    {
        SeleccionarOT.Raise(idOrden);
    }
}
