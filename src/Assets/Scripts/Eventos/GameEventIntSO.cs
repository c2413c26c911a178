using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Evento con un id (las filas lo lanzan al seleccionar, editar o quitar).
public class GameEventIntSO : ScriptableObject
{
    private readonly List<UnityAction<int>> listeners = new List<UnityAction<int>>();

    public void RegisterListener(UnityAction<int> listener) => listeners.Add(listener);

    public void Raise(int value)
    {
        foreach (UnityAction<int> listener in listeners.ToArray()) listener(value);
    }
}
