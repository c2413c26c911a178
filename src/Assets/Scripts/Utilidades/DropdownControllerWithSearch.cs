/*
 * Keeps the full option list and the filtered subset that the TMP_Dropdown shows. Typing in
 * searchInput narrows the subset, and picking an entry updates SelectedId and raises
 * OnValueChanged. SelectedId is an option id, not a dropdown index, so indices are always mapped
 * through visibles, which matches the shown list. The two UI listeners are added in OnEnable and
 * removed in OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// Dropdown de opciones con id, filtrado por el texto del campo de búsqueda.
public class DropdownControllerWithSearch : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private TMP_InputField searchInput;

    public UnityEvent<int?> OnValueChanged = new UnityEvent<int?>();

    private List<DropdownOption> opciones = new List<DropdownOption>();
    private List<DropdownOption> visibles = new List<DropdownOption>();

    public int? SelectedId { get; private set; }

    private void OnEnable()
    {
        dropdown.onValueChanged.AddListener(AlElegir);
        searchInput.onValueChanged.AddListener(Filtrar);
    }

    private void OnDisable()
    {
        dropdown.onValueChanged.RemoveListener(AlElegir);
        searchInput.onValueChanged.RemoveListener(Filtrar);
    }

    public void InitializeWithNoOptions() => SetOptions(new List<DropdownOption>());

    public void SetOptions(List<DropdownOption> nuevasOpciones)
    {
        opciones = nuevasOpciones;
        searchInput.SetTextWithoutNotify("");
        // A new list preselects its first option silently, without raising OnValueChanged, and an
        // empty list leaves SelectedId null.
        SelectedId = opciones.Count > 0 ? opciones[0].Id : (int?)null;
        Mostrar(opciones);
    }

    public void SelectById(int id)
    {
        int indice = visibles.FindIndex(o => o.Id == id);
        // Only ids in the current filtered list can be selected, and any other id is ignored.
        if (indice < 0) return;
        SelectedId = id;
        dropdown.value = indice;
        OnValueChanged.Invoke(SelectedId);
    }

    // Cerrar el dropdown descarta la búsqueda y vuelve a mostrar todas las opciones.
    public void CerrarDropdown() => searchInput.text = "";

    private void AlElegir(int indice)
    {
        // Choosing the option that is already selected raises nothing.
        if (indice < visibles.Count && visibles[indice].Id != SelectedId) SelectById(visibles[indice].Id);
    }

    private void Filtrar(string texto)
    {
        // Matching is a case-insensitive substring test, so an empty search shows every option.
        Mostrar(opciones.Where(o => o.Text.ToLower().Contains(texto.Trim().ToLower())).ToList());
        // If the filter hides the current selection, the first visible option is selected and
        // announced.
        if (visibles.Count > 0 && !visibles.Any(o => o.Id == SelectedId)) SelectById(visibles[0].Id);
    }

    private void Mostrar(List<DropdownOption> lista)
    {
        visibles = lista;
        dropdown.ClearOptions();
        dropdown.AddOptions(lista.Select(o => o.Text).ToList());
        int indice = visibles.FindIndex(o => o.Id == SelectedId);
        // Setting the value can trigger AlElegir, which does nothing because the id equals
        // SelectedId.
        if (indice > 0) dropdown.value = indice;
    }
}
