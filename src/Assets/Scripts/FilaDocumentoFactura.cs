/*
 * Row of an invoice document list showing date and issuer data. Seleccionar raises
 * SeleccionarDocumentoFactura with the id given through SetId.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaDocumentoFactura : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text Fecha;

  public TMP_Text RutEmisor;

  public TMP_Text NombreEmisor;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO SeleccionarDocumentoFactura;

  int idVoucher;

  public void SetId(int _id)
  {
    idVoucher = _id;
  }


  public void Seleccionar()
  {
    SeleccionarDocumentoFactura.Raise(idVoucher);
  }

}
