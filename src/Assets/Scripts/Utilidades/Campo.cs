/*
 * Wraps one input field and returns its text with the surrounding whitespace trimmed.
 */
using TMPro;
using UnityEngine;

public class Campo : MonoBehaviour
{
    [SerializeField] private TMP_InputField inputField;

    public string GetInput() => inputField.text.Trim();

    public void SetInput(string texto) => inputField.text = texto;
}
