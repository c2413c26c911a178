/*
 * One row of the service list. Other code fills its texts, and Agregar raises AgregarServicio with
 * the id given to SetId.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaServicio : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdServicio;
    public TMP_Text Categoria;
    public TMP_Text Nombre;
    public TMP_Text Descripcion;
    public TMP_Text Precio;
    public TMP_Text Bonificacion;
    public TMP_Text HH;
    [SerializeField] public Image Background;

    [SerializeField] private GameEventIntSO AgregarServicio;

    private int idServicio;

    public void SetId(int _id)
    {
        idServicio = _id;
    }

    public void Agregar()
    {
        AgregarServicio.Raise(idServicio);
    }
}
