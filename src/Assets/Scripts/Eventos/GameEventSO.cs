/*
 * Raise calls the listeners in registration order over a snapshot, so a listener registered during
 * a call first runs on the next Raise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Evento sin parámetros: la escena registra quién responde.
public class GameEventSO : ScriptableObject
{
    private readonly List<UnityAction> listeners = new List<UnityAction>();

    public void RegisterListener(UnityAction listener) => listeners.Add(listener);

    public void Raise()
    {
        foreach (UnityAction listener in listeners.ToArray()) listener();
    }
}
