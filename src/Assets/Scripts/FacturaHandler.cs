/*
 * Keeps the product rows of a purchase invoice. AgregarFila clones the filaFactura template under
 * FilasTransform and binds it to a new product Item and to Tab navigation, and RemoverFila
 * destroys a row. After either change, Renumerar rewrites the 1-based numbers and alternating
 * colors and recomputes the totals, so the order of Filas is the displayed order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// Factura de compra: filas de productos y sus totales.
public class FacturaHandler : MonoBehaviour
{
    public NavegacionInputFields navigation;
    public FilaFactura filaFactura;
    public Transform FilasTransform;
    public List<FilaFactura> Filas = new List<FilaFactura>();

    public Color oddColor;
    public Color evenColor;

    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text DescuentosText;
    [SerializeField] private TMP_Text IvaText;
    [SerializeField] private TMP_Text TotalText;

    public void AgregarFila()
    {
        FilaFactura fila = Instantiate(filaFactura, FilasTransform);
        fila.Handler = this;
        fila.VincularItem(new Item { Cantidad = fila.cantidadItem, IdTipoItem = (int)TipoItemEnum.Producto });
        fila.AgregarNavegacion();
        Filas.Add(fila);
        Renumerar();
    }

    public void RemoverFila(FilaFactura fila)
    {
        Filas.Remove(fila);
        Destroy(fila.gameObject);
        Renumerar();
    }

    private void Renumerar()
    {
        for (int i = 0; i < Filas.Count; i++)
        {
            Filas[i].Number_Text.text = (i + 1).ToString();
            // The first row (i = 0) gets evenColor.
            Filas[i].Background.color = i % 2 == 0 ? evenColor : oddColor;
        }
        CalcularTotales();
    }

    public void CalcularTotales()
    {
        decimal neto = Filas.Sum(f => f.GetTotal());
        // VAT is 19% of the net, rounded to a whole amount with half-to-even rounding. For
        // example, a net of 1.050 gives 199,5, which rounds to 200.
        decimal iva = System.Math.Round(neto * 0.19m);
        CultureInfo cl = new CultureInfo("es-CL");

        NetoText.text = neto.ToString("N0", cl);
        DescuentosText.text = Filas.Sum(f => f.GetTotalDescuento()).ToString("N0", cl);
        IvaText.text = iva.ToString("N0", cl);
        TotalText.text = (neto + iva).ToString("N0", cl);
    }
}
