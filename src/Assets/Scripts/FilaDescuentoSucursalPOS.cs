/*
 * Point-of-sale row for a branch discount showing its discounted price. AplicarDescuento raises
 * EditarDescuento with the id given through SetIdDescuento.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaDescuentoSucursalPOS : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text NombreDescuento;

  public TMP_Text Porcentaje;

  public TMP_Text PrecioConDescuento;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO EditarDescuento;

  int idDescuento;
  public void SetIdDescuento(int _id)
  {
    idDescuento = _id;
  }


  public void AplicarDescuento()
  {
    EditarDescuento.Raise(idDescuento);
  }

}
