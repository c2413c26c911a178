/*
 * One row of the monthly sales report: a text for each payment method, the day's total and a
 * background, with no logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaVentaMes : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text Fecha;
    public TMP_Text TotalEfectivo;
    public TMP_Text TotalDebito;
    public TMP_Text TotalCredito;
    public TMP_Text TotalTranferencias;
    public TMP_Text TotalCtaCorriente;
    public TMP_Text TotalCheque;
    public TMP_Text TotalGeneral;
    [SerializeField] public Image Background;
}
