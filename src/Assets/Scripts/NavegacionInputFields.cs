using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Campos que recorre la navegación del formulario, en el orden en que se agregan.
public class NavegacionInputFields : MonoBehaviour
{
    public List<TMP_InputField> Campos = new List<TMP_InputField>();

    public void AgregarInputFields(TMP_InputField[] inputs)
    {
        Campos.AddRange(inputs);
    }

    public void QuitarInputFields(TMP_InputField[] inputs)
    {
        Campos.RemoveAll(campo => System.Array.IndexOf(inputs, campo) >= 0);
    }

    // Tab pasa al campo siguiente; desde el último, al primero.
    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab)) return;
        int actual = Campos.FindIndex(campo => campo.isFocused);
        if (actual >= 0) Campos[(actual + 1) % Campos.Count].ActivateInputField();
    }
}
