/*
 * Row in a discount list. Editar raises EditarDescuento with the stored discount id. idProducto is
 * stored through SetIdProducto, but no event here uses it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaDescuento : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text NombreDescuento;

  public TMP_Text Procentaje;

  public TMP_Text DescripccionProducto;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO EditarDescuento;

  int idDescuento;
  int idProducto;

  public void SetIdDescuento(int _id)
  {
    idDescuento = _id;
  }

  public void SetIdProducto(int _id)
  {
    idProducto = _id;
  }


  public void Editar()
  {
    EditarDescuento.Raise(idDescuento);
  }

}
