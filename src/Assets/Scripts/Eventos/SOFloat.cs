using UnityEngine;

// Valor compartido entre componentes (InpunfieldConCalculo).
public class SOFloat : ScriptableObject
{
    [SerializeField] private float valor;

    public float GetFloat() => valor;

    public void SetFloat(float nuevoValor) => valor = nuevoValor;
}
