using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Evento con un texto (por ejemplo, el mensaje de la Modal).
public class GameEventStringSO : ScriptableObject
{
    private readonly List<UnityAction<string>> listeners = new List<UnityAction<string>>();

    public void RegisterListener(UnityAction<string> listener) => listeners.Add(listener);

    public void Raise(string value)
    {
        foreach (UnityAction<string> listener in listeners.ToArray()) listener(value);
    }
}
