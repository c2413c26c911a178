using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Globalization;

/// <summary>
/// One editable invoice line. Every price, quantity or discount change recomputes the line and then
/// calls Handler.CalcularTotales, so Handler must be assigned.
/// </summary>
public class FilaFactura : MonoBehaviour
{

  public TMP_Text Number_Text;

  public TMP_InputField CodInterno_Input, CodProveedor_Input, Descripcion_Input;

  public TMP_InputField PrecioUnitario_Input;

  public TMP_InputField Descuento_Porcentaje_Input;

  public TMP_InputField Cantidad_Input;

  public TMP_InputField Valor_Input;

  public TMP_InputField[] Inputs;
  string descripcion = "";
  string codInterno = "";
  string codProveedor = "";

  public int? idProducto = null;

  decimal precioUnitario = 0;

  decimal totalDescuento = 0;

  decimal totalDescuentoEnValor = 0;

  float DescuentoEnPorcentaje = 0;

  public int cantidadItem = 1;

  decimal valorTotal = 0;

  public TMP_Dropdown Ubicacion;

  public FacturaHandler Handler;


  [SerializeField]
  public Image Background;

  public GameEventStringSO Modal;

  public Button Quitar,Buscar;

  // Propiedad pública para obtener el Item asociado a esta fila
  public Item ItemAsociado { get; private set; }

  List<DropdownOption> ubicacionOptions = new List<DropdownOption>();

  // Método para vincular un Item a la fila
  public void VincularItem(Item item)
  {
    ItemAsociado = item;
  }
  /// <summary>
  /// Locations are reloaded on each enable, which resets the selection to the first option.
  /// </summary>
  void OnEnable()
  {
    PoblarUbicaciones();
  }

  public void AgregarNavegacion()
  {
    Handler.navigation.AgregarInputFields(Inputs);
  }

  void Start()
  {
    Cantidad_Input.text = cantidadItem.ToString();
  }

  void OnDisable()
  {
    Handler.navigation.QuitarInputFields(Inputs);
  }

  public void PoblarUbicaciones()
  {
    int idSucursal = DataManager.Instance.sucursalActual.id;

    // Obtener las ubicaciones de la sucursal actual
    var ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(idSucursal).ToList();

    // With no locations the old options stay. If none were ever loaded,
    // ObtenerIdUbicacionSeleccionada returns null.
    if (ubicaciones.Count <= 0)
    {
      Debug.LogWarning($"No se encontraron ubicaciones activas para la sucursal con ID {idSucursal}.");
      return;
    }

    // Limpiar opciones anteriores
    Ubicacion.ClearOptions();
    ubicacionOptions.Clear();

    List<TMP_Dropdown.OptionData> nuevasOpciones = new List<TMP_Dropdown.OptionData>();
    foreach (var ubicacion in ubicaciones)
    {
      var option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
      ubicacionOptions.Add(option);
      nuevasOpciones.Add(new TMP_Dropdown.OptionData(option.Text));
    }

    Ubicacion.AddOptions(nuevasOpciones);

    // Seleccionar la primera ubicación por defecto
    if (ubicacionOptions.Count > 0)
    {
      Ubicacion.value = 0;
      Ubicacion.RefreshShownValue();
    }
  }

  // Método para obtener el ID seleccionado
  public int? ObtenerIdUbicacionSeleccionada()
  {
    int selectedIndex = Ubicacion.value;
    // The dropdown index is checked against ubicacionOptions, because the two lists can differ in
    // size.
    if (selectedIndex >= 0 && selectedIndex < ubicacionOptions.Count)
    {
      return ubicacionOptions[selectedIndex].Id;
    }
    return null;
  }

  // Método para establecer la selección por ID
  public void EstablecerUbicacionPorId(int idUbicacion)
  {
    // An unknown id leaves the current selection unchanged.
    int index = ubicacionOptions.FindIndex(option => option.Id == idUbicacion);
    if (index >= 0)
    {
      Ubicacion.value = index;
      Ubicacion.RefreshShownValue();
    }
  }


  public void ClearFields()
  {
    Descripcion_Input.text = "";
    PrecioUnitario_Input.text = "";
    Descuento_Porcentaje_Input.text = "";
    Cantidad_Input.text = "";
    Valor_Input.text = "";
  }

  public decimal GetPrecioUnitario()
  {
    // The '.' thousands separators written by es-CL "N0" are stripped first: "12.500" becomes
    // 12500. If parsing fails, the last cached price is returned.
    if (decimal.TryParse(PrecioUnitario_Input.text.Replace(".", ""), out decimal result)) precioUnitario = result;

    return precioUnitario;
  }

  public decimal GetTotalDescuento()
  {
    // Obtener el porcentaje de descuento y convertirlo a decimal
    decimal discountPercentage = GetDiscountPercentageValue();

    // Paso 1: Obtener el precio unitario
    decimal precioUnitario = GetPrecioUnitario();

    // Paso 2: Obtener la cantidad de items
    int cantidad = cantidadItem;

    // Paso 3: Aplicar el porcentaje al precio unitario por la cantidad
    decimal descuento = precioUnitario * (discountPercentage / 100m) * cantidad;

    // Example: price 1000, 10% and quantity 3 give a discount of 300.
    return descuento;
  }

  public decimal GetTotal()
  {
    // Separators are stripped the same way as for the price. If parsing fails, the last cached
    // value is returned.
    if (decimal.TryParse(Valor_Input.text.Replace(".", ""), out decimal result)) valorTotal = result;

    return valorTotal;
  }


  public void BloquearEdicion()
  {
    Ubicacion.interactable = false;
    Quitar.interactable = false;
    Buscar.interactable = false;

    foreach (TMP_InputField input in Inputs)
    {
      input.interactable = false;
    }
  }

  public int GetCantidadItem()
  {

    return cantidadItem;
  }

  public float GetDescuentoPorcentaje()
  {

    return DescuentoEnPorcentaje;
  }

  public void IncrementarCantidad()
  {
    cantidadItem++;

    Cantidad_Input.text = cantidadItem.ToString();
  }

  public void DecrementarCantidad()
  {
    cantidadItem = Mathf.Max(1, cantidadItem - 1); // evitar que la cantidad baje de 1
    Cantidad_Input.text = cantidadItem.ToString();
  }
  // Método para actualizar la cantidad desde el campo de texto editable
  public void UpdateCantidad(string text)
  {
    // Unparsable text leaves the quantity unchanged and skips the recalculation.
    if (int.TryParse(text, out int nuevaCantidad))
    {
      cantidadItem = Mathf.Max(1, nuevaCantidad); // evitar que la cantidad baje de 1
      Cantidad_Input.text = cantidadItem.ToString();


      AutoCalcularValor();
    }
    else
    {
      Debug.LogError("El texto ingresado no es un número válido.");
    }
  }

  // Método para actualizar el precio unitario
  public void UpdatePrecioUnitario(string text)
  {
    UpdateNumericFieldWithCaret(text, ref precioUnitario, PrecioUnitario_Input);
    AutoCalcularValor();
  }


  // Actualizar descuento en decimal
  public void UpdateDescuento(string text)
  {
    // Intentar parsear el texto como decimal
    if (decimal.TryParse(
            text,
            NumberStyles.Number,
            new CultureInfo("es-CL"),
            out decimal nuevoDescuento
        ))
    {
      // A money discount is turned into a percentage. Example: 300 off 1000 × 3 gives "10,00".
      // AutoCalcularValor then rebuilds totalDescuento from the percentage field, so the amount
      // follows the 2-decimal percent.
      totalDescuento = nuevoDescuento; // Actualizar el valor en decimal directamente

      // Calcular el Descuento en Porcentaje
      decimal precioUnitario = GetPrecioUnitario();
      int cantidad = cantidadItem;
      decimal precioTotal = precioUnitario * cantidad;

      if (precioTotal > 0)
      {
        DescuentoEnPorcentaje = (float)(totalDescuento * 100m / precioTotal);
        Descuento_Porcentaje_Input.SetTextWithoutNotify(DescuentoEnPorcentaje.ToString("N2", new CultureInfo("es-CL")));
      }
      else
      {
        DescuentoEnPorcentaje = 0f;
        Descuento_Porcentaje_Input.SetTextWithoutNotify("0");
      }
    }
    else
    {
      // Manejar entradas no válidas
      totalDescuento = 0m;
      DescuentoEnPorcentaje = 0f;
      Descuento_Porcentaje_Input.SetTextWithoutNotify("0");
    }

    AutoCalcularValor();
  }

  // Actualizar descuento en porcentaje
  public void UpdateDescuentoPorcentaje(string text)
  {
    // Intentar parsear el texto como porcentaje
    if (float.TryParse(
            text,
            NumberStyles.Number,
            new CultureInfo("es-CL"),
            out float porcentaje
        ))
    {
      // Asegurarse de que el porcentaje esté entre 0 y 100
      porcentaje = Mathf.Clamp(porcentaje, 0f, 100f);
    }
    else
    {
      // Manejar entradas no válidas
      porcentaje = 0f;
    }

    DescuentoEnPorcentaje = porcentaje;

    // This is the only place that writes the percentage into ItemAsociado.
    if (ItemAsociado != null)
    {
      ItemAsociado.DescuentoPorcentaje = DescuentoEnPorcentaje;
    }

    Descuento_Porcentaje_Input.SetTextWithoutNotify(porcentaje.ToString("N2", new CultureInfo("es-CL")));

    AutoCalcularValor();
  }


  // Método para actualizar el valor total 
  public void UpdateValor(string text)
  {
    UpdateNumericFieldWithCaret(text, ref valorTotal, Valor_Input);

    AutoCalcularValor();
  }

  /// <summary>
  /// Only digits are kept, so '.', ',' and '-' are dropped: "1.234,5" becomes 12345. The result is
  /// reformatted as es-CL "N0", and the caret moves by the number of separators added: "12345"
  /// becomes "12.345" and the caret shifts 1.
  /// </summary>
  void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
  {
    int caretPosition = inputField.stringPosition; // Guarda la posición actual del cursor
    string unformattedText = ""; // Texto sin formato

    // Filtrar caracteres no numéricos del texto actual
    foreach (char c in text)
    {
      if (char.IsDigit(c))
      {
        unformattedText += c;
      }
    }

    // Intentar parsear el texto actualizado
    if (long.TryParse(unformattedText, out long result))
    {
      field = result; // Actualiza el campo correspondiente

      // Formatear el campo con separadores de miles
      string newFormattedText = field.ToString("N0", new CultureInfo("es-CL"));

      // Calcular cambio en el tamaño del texto
      int lengthChange = newFormattedText.Length - unformattedText.Length;

      // Actualizar texto en el campo
      inputField.SetTextWithoutNotify(newFormattedText);

      // Ajustar la posición del cursor considerando cambios de formato
      int newCaretPosition = caretPosition + lengthChange;
      inputField.stringPosition = Mathf.Clamp(newCaretPosition, 0, inputField.text.Length);
    }
    else
    {

      // Empty text, or more digits than a long holds, resets the field to "0".
      field = 0; // Restablecer el campo
      inputField.text = "0";
      inputField.stringPosition = 1;
      Debug.Log("Numero invalido");
    }
  }


  /// <summary>
  /// Value = price × quantity − price × percentage / 100 × quantity. Example: 1000 × 3 − 300 =
  /// 2700.
  /// </summary>
  public void AutoCalcularValor()
  {
    // Paso 1: Obtener el precio unitario
    decimal precioUnitario = GetPrecioUnitario();


    // Paso 2: Multiplicar el precio unitario por la cantidad de items

    int cantidad = cantidadItem;

    // Without a price the displayed percentage is reset, so the discount read next is 0.
    if (precioUnitario <= 0)
      Descuento_Porcentaje_Input.SetTextWithoutNotify("0");

    decimal descuento = GetDiscountPercentageValue();

    // Actualizar descuento total en pesos
    totalDescuento = precioUnitario * (descuento / 100m) * cantidad;

    // Calcular Valor

    valorTotal = (precioUnitario * cantidad) - totalDescuento;

    Valor_Input.SetTextWithoutNotify(valorTotal.ToString("N0", new CultureInfo("es-CL")));

    Handler.CalcularTotales();
  }


  // Método para establecer la descripción de la fila
  public void SetDescripcion(string desc)
  {
    descripcion = desc;
    Descripcion_Input.text = desc;
  }

  // Método para obtener la descripción de la fila
  public string GetDescripcion()
  {

    return descripcion;
  }


  // Método para establecer el código interno de la fila
  public void SetCodigoInterno(string cod)
  {
    codInterno = cod;
    CodInterno_Input.text = cod;
  }

  // Método para obtener el código interno de la fila
  public string GetCodigoInterno()
  {
    // This reads the input directly. GetCodigoProveedor instead returns only the value last given
    // to SetCodigoProveedor.
    return CodInterno_Input.text.Trim();
  }


  // Método para establecer el código proveedor de la fila
  public void SetCodigoProveedor(string cod)
  {
    codProveedor = cod;
    CodProveedor_Input.text = cod;
  }

  // Método para obtener el código proveedor de la fila
  public string GetCodigoProveedor()
  {
    return codProveedor;
  }


  /// <summary>
  /// Matches are case-insensitive and tried in order: both codes, then the internal code, then the
  /// supplier code. The first product in DataManager order wins. With both codes empty, nothing
  /// matches and the modal is shown.
  /// </summary>
  public void BuscarProductoYActualizar()
  {
    string codigoInterno = CodInterno_Input.text.Trim();
    string codigoProveedor = CodProveedor_Input.text.Trim();

    Producto productoEncontrado = null;

    // Prioridad 1: Ambos Códigos Coinciden
    if (!string.IsNullOrEmpty(codigoInterno) && !string.IsNullOrEmpty(codigoProveedor))
    {
      productoEncontrado = DataManager.Instance.productos.FirstOrDefault(
              p => p.CodigoInterno != null && p.CodigoProveedor != null &&
                    p.CodigoInterno.Equals(codigoInterno, StringComparison.OrdinalIgnoreCase) &&
                    p.CodigoProveedor.Equals(codigoProveedor, StringComparison.OrdinalIgnoreCase));
    }

    // Prioridad 2: Solo Código Interno Coincide
    if (productoEncontrado == null && !string.IsNullOrEmpty(codigoInterno))
    {
      productoEncontrado = DataManager.Instance.productos.FirstOrDefault(
              p => p.CodigoInterno != null &&
                    p.CodigoInterno.Equals(codigoInterno, StringComparison.OrdinalIgnoreCase));
    }

    // Prioridad 3: Solo Código Proveedor Coincide
    if (productoEncontrado == null && !string.IsNullOrEmpty(codigoProveedor))
    {
      productoEncontrado = DataManager.Instance.productos.FirstOrDefault(
              p => p.CodigoProveedor != null &&
                    p.CodigoProveedor.Equals(codigoProveedor, StringComparison.OrdinalIgnoreCase));
    }

    // Si se encontró un producto, actualizar los campos y el item asociado
    if (productoEncontrado != null)
    {
      // A null code is shown as blank.
      SetCodigoProveedor(productoEncontrado.CodigoProveedor ?? string.Empty);
      SetCodigoInterno(productoEncontrado.CodigoInterno ?? string.Empty);
      SetDescripcion(productoEncontrado.DescripcionProducto);

      // Actualizar el Item asociado
      idProducto = productoEncontrado.Id;
      // ItemAsociado must have been bound through VincularItem before a successful search.
      ItemAsociado.Codigo = idProducto;
    }
    else
    {

      Modal.Raise("No se encontró un producto que coincida con los criterios de búsqueda.");
    }
  }

  public void EliminarFila()
  {
    // This does nothing when Handler is null.
    Handler?.RemoverFila(this);
  }

  public decimal GetDiscountPercentageValue()
  {
    // Obtener el porcentaje de descuento y convertirlo a decimal
    if (decimal.TryParse(Descuento_Porcentaje_Input.text, NumberStyles.Number, new CultureInfo("es-CL"), out decimal discountPercentage))
    {
      if (discountPercentage > 100m)
      {
        discountPercentage = 100m;
        Descuento_Porcentaje_Input.SetTextWithoutNotify("100");
      }


      return discountPercentage;
    }
    return 0m;
  }
}
