/*
 * Display-only row of a category report: number, category, total quantity and total value, with a
 * settable background.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class FilaCategoriaReporte : MonoBehaviour
{

  public TMP_Text Numero;

  public TMP_Text Categoria;

  public TMP_Text CantidadTotal;

  public TMP_Text ValorTotal;

  [SerializeField]
  public Image Background;

}
