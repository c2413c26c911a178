using TMPro;
using UnityEngine;

public class InpunfieldConCalculo : MonoBehaviour
{
    [SerializeField] private TMP_InputField Porcentaje;
    [SerializeField] private TMP_InputField Monto;
    /// <summary>
    /// This is a fraction, as the field comment says (0.19 for 19%). The Porcentaje input field
    /// takes whole percents (19).
    /// </summary>
    public float porcentaje; // Porcentaje con el que se calculará por defecto, tiene que estar en formato 0.19f por ejemplo en caso de ser 19%
    public SOFloat valorRef; // Valor de referencia para calcular el porcentaje.
    public SOFloat valor; //Donde se guardara el resultado del calculo;
    public SOFloat[] valores; //En caso de tener varios valores esto sirve para sumarlos y mostrarlos en el inputField;

    public void ClearPorcentaje()
    {
        Porcentaje.text = "";
    }

    public void AsignarSumatoria()
    {
        float sumatoria = SumatoriaFloatSO();
        Monto.text = FormatNumber(sumatoria);
        GuardarValorEnSO(sumatoria);
    }

    /// <summary>
    /// An empty array gives 0.
    /// </summary>
    public float SumatoriaFloatSO()
    {
       float sumatoria = 0;
       foreach (SOFloat value in valores)
        {
            sumatoria = sumatoria + value.GetFloat();
        }
       return sumatoria;
    }

    public void CalcularMontoConProcentageIngresado()
    {
        if (string.IsNullOrWhiteSpace(Porcentaje.text))
        {
            return;
        }

        // float.TryParse uses the device's current culture, so the decimal separator accepted
        // depends on it.
        if (float.TryParse(Porcentaje.text, out float enteredPercentage))
        {
            enteredPercentage /= 100; // Convertir de porcentaje a valor entre 0 y 1

            // With 19 entered and a reference of 1234, this gives 0.19 * 1234 = 234.46. That value
            // is stored, and the field shows "234.5".
            if (enteredPercentage >= 0)
            {
                float baseAmount = valorRef.GetFloat();
                float result = enteredPercentage * baseAmount;

                // Actualizar el campo de Monto antes de modificar el ScriptableObject
                Monto.text = FormatNumber(result);

                // Guardar en el ScriptableObject
                GuardarValorEnSO(result);
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Porcentaje no es válido.");
        }
    }

    public void CalcularProcentageConMonto()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
        {
            return;
        }

        if (float.TryParse(Monto.text, out float enteredMonto))
        {
            float baseAmount = valorRef.GetFloat();

            // Check if baseAmount is greater than zero to prevent division by zero
            if (baseAmount > 0)
            {
                // With 50 entered and a reference of 200, this shows 25. The amount is what gets
                // stored, not the percentage.
                float percentage = (enteredMonto / baseAmount) * 100;

                // Actualizar el campo de Porcentaje antes de modificar el ScriptableObject
                Porcentaje.text = FormatNumber(percentage);

                // Guardar en el ScriptableObject
                GuardarValorEnSO(enteredMonto);
            }
            else
            {
                Debug.LogError("El valor de referencia es cero o negativo.");
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Monto no es válido.");
        }
    }


    public void CalcularProcentageConDefault()
    {
        // Lógica para calcular con un porcentaje predeterminado
        float defaultResult = porcentaje * valorRef.GetFloat();

        // Guardar en el ScriptableObject
        GuardarValorEnSO(defaultResult);

        // Mostrar el monto calculado en el campo de texto
        Monto.text = FormatNumber(defaultResult);
    }

    public void UpdateSOValue()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
        {
            return;
        }

        float montoActual = float.Parse(Monto.text);
        GuardarValorEnSO(montoActual);
    }

    /// <summary>
    /// Stored values keep two decimals, while FormatNumber shows at most one. The stored value and
    /// the displayed text can differ by up to 0.05.
    /// </summary>
    private void GuardarValorEnSO(float value)
    {
        // Redondear a dos decimales antes de guardar
        float roundedValue = Mathf.Round(value * 100) / 100;
        valor.SetFloat(roundedValue);
    }

    // Utilidad para formatear números sin decimales innecesarios
    private string FormatNumber(float number)
    {
        // 12.0 becomes "12" and 12.345 becomes "12.3". The (int) cast only runs when the value has
        // no fraction.
        return (number % 1 == 0) ? ((int)number).ToString() : number.ToString("F1"); // Convierte a entero si no hay decimales, de lo contrario, muestra con un decimal
    }
}
