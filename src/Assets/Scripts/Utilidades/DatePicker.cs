using System;
using TMPro;
using UnityEngine;

// Selector de fecha por día, mes y año; parte en la fecha de hoy.
public class DatePicker : MonoBehaviour
{
    public TMP_InputField Dia;
    public TMP_InputField Mes;
    public TMP_InputField Año;

    private void Awake()
    {
        DateTime hoy = DateTime.Today;
        Dia.text = hoy.Day.ToString();
        Mes.text = hoy.Month.ToString();
        Año.text = hoy.Year.ToString();
    }

    // Lanza una excepción si la fecha no existe (por ejemplo, 31 de febrero).
    public DateTime GetSelectedDate() => new DateTime(GetSelectedYear(), GetSelectedMonth(), int.Parse(Dia.text));

    public int GetSelectedMonth() => int.Parse(Mes.text);

    public int GetSelectedYear() => int.Parse(Año.text);
}
