/*
 * Asks ApiController for a product's stock in DataManager.sucursalActual, which must already be
 * set. MostrarStock later reads DataManager.stockProductoConsultado, writes one line per location
 * and sums the quantities.
 */
using System.Linq;
using TMPro;
using UnityEngine;

// Stock del producto en la sucursal actual, por ubicación.
public class StockNegocioHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text StockText;
    [SerializeField] private TMP_Text StockTotalText;

    public void SolicitarStock(int idProducto)
    {
        ApiController.Instance.ObtenerStockPorProductoYSucursal(idProducto, DataManager.Instance.sucursalActual.id);
    }

    public void MostrarStock()
    {
        // If a result has no location name, the name is looked up by id in
        // DataManager.ubicacionesStock, and it can still come out blank.
        StockText.text = string.Join("\n", DataManager.Instance.stockProductoConsultado.Select(s =>
            $"{s.UbicacionStockNombre ?? DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock)} : {s.Cantidad}"));
        StockTotalText.text = CalcularStockTotal().ToString();
    }

    public int CalcularStockTotal()
    {
        return DataManager.Instance.stockProductoConsultado.Sum(s => s.Cantidad);
    }
}
