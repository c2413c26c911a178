/*
 * Row showing one discount applied to a product. Quitar and Modificar raise their own events, each
 * with the same stored discount id, so SetId must be called before either button works.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaDescuentoProducto : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text Descuento;

  public TMP_Text Procentaje;

  public TMP_Text Fecha;

  public TMP_Text ValorConDescuento;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO QuitarDescuento;

  [SerializeField]
  private GameEventIntSO ModificarDescuento;

  int idDescuento;

  public void SetId(int _id)
  {
    idDescuento = _id;
  }

  public void Quitar()
  {
    QuitarDescuento.Raise(idDescuento);
  }

  public void Modificar()
  {
    ModificarDescuento.Raise(idDescuento);
  }

}
