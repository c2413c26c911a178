/*
 * Replaces the cart with a copy of a quote's items. Each item is listed as quantity, code,
 * description and total, and the sum of ValorTotal is shown with es-ES grouping.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// Punto de venta: solo la parte que usan las cotizaciones (cargar sus ítems al carro).
public class PosHandler : MonoBehaviour
{
    public List<Item> Carro = new List<Item>();

    [SerializeField] private TMP_Text CarroText;
    [SerializeField] private TMP_Text TotalText;

    public void CargarListaCotizacion(ListaItem listaItem)
    {
        // A null list, or a null Items inside it, leaves an empty cart with a total of 0.
        Carro = new List<Item>(listaItem?.Items ?? new List<Item>());

        CarroText.text = string.Join("\n", Carro.Select(i => $"{i.Cantidad} x {i.CodigoInterno} {i.Descripcion} = {i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"))}"));
        TotalText.text = "Total : " + Carro.Sum(i => i.ValorTotal).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
}
