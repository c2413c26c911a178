/*
 * Row in a branch's discount list showing name, percentage and state. Editar raises
 * EditarDescuento with the id given through SetIdDescuento.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaDescuentoSucursal : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text NombreDescuento;

  public TMP_Text Porcentaje;

  public TMP_Text Estado;
  int idDescuento;

  [SerializeField]
  public Image Background;

  [SerializeField]
  private GameEventIntSO EditarDescuento;

  public void SetIdDescuento(int _id)
  {
    idDescuento = _id;
  }


  public void Editar()
  {
    EditarDescuento.Raise(idDescuento);
  }

}
