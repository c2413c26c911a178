/*
 * Row in a list of cash registers. It holds the register's id and raises modificarCaja with that
 * id when Modificar is invoked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FilaCaja : MonoBehaviour
{
  public TMP_Text Numero;

  public TMP_Text IdCaja;

  public TMP_Text Sucursal;

  public TMP_Text Nombre;

  [SerializeField]
  public Image Background;
  [SerializeField]
  private GameEventIntSO modificarCaja;

  int id;

  public void SetId(int _id)
  {
    id = _id;
  }

  public void Modificar()
  {
    modificarCaja.Raise(id);
  }

}
