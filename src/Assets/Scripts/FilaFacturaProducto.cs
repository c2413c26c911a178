/*
 * Row filled by FacturasNegocioHandler with one invoice's number, supplier, date, unit price and
 * quantity. VerDocumento raises VerDescuento with the document id. The handler sets that id
 * through SetId and enables boton only when the document has one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaFacturaProducto : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text NumeroFactura;

  public TMP_Text Proveedor;

  public TMP_Text PrecioUnitario;

  public TMP_Text Cantidad;

  public TMP_Text Fecha;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO VerDescuento;

  int idDocumento;

  public Button boton;

  public void SetId(int _id)
  {
    idDocumento = _id;
  }

  public void VerDocumento()
  {
    VerDescuento.Raise(idDocumento);
  }

}
