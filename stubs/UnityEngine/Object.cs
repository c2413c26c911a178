// Stand-in for the Unity engine (not a part of the program): objects, components, GameObjects,
// Transforms and their lifecycle, with only the members the project's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, Object does not override ==, so an object still compares unequal to null after
    /// Destroy has run. A null test that Unity code relies on to spot a destroyed object sees it as
    /// alive here.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject origen = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var mapa = new Dictionary<Object, Object>();
            var pares = new List<KeyValuePair<Component, Component>>();
            GameObject copia = ClonarArbol(origen, mapa, pares);
            foreach (var par in pares) Serializacion.CopiarCampos(par.Key, par.Value, mapa);
            copia.transform.SetParent(parent);
            copia.name = origen.name + "(Clone)";
            if (copia.activeInHierarchy) Engine.Activar(copia);
            return (T)mapa[original];
        }

        static GameObject ClonarArbol(GameObject origen, Dictionary<Object, Object> mapa, List<KeyValuePair<Component, Component>> pares)
        {
            var go = new GameObject(origen.name);
            go.activo = origen.activeSelf;
            mapa[origen] = go;
            mapa[origen.transform] = go.transform;
            foreach (Component c in origen.componentes.Where(c => !(c is Transform)))
            {
                var nuevo = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Agregar(nuevo);
                mapa[c] = nuevo;
                pares.Add(new KeyValuePair<Component, Component>(c, nuevo));
            }
            foreach (Transform hijo in origen.transform)
                ClonarArbol(hijo.gameObject, mapa, pares).transform.SetParent(go.transform);
            return go;
        }

        /// <summary>As in Unity, the object goes at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.PorDestruir.Add(obj);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool despierto, iniciado, destruido;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.IniciarCorrutina(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        internal bool activo = true;
        internal bool destruido;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Agregar(new Transform());
        }

        internal void Agregar(Component c)
        {
            c.go = this;
            componentes.Add(c);
        }

        public Transform transform => (Transform)componentes[0];
        public bool activeSelf => activo;
        public bool activeInHierarchy => activo && !destruido && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Agregar(c);
            if (activeInHierarchy && c is MonoBehaviour mb) Engine.Despertar(mb);
            return c;
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Collects matching components from every descendant, active or not. Unity's
        /// GetComponentsInChildren without arguments leaves out inactive GameObjects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var lista = new List<T>(componentes.OfType<T>());
            foreach (Transform hijo in transform) lista.AddRange(hijo.gameObject.GetComponentsInChildren<T>());
            return lista.ToArray();
        }

        public void SetActive(bool value)
        {
            if (activo == value) return;
            bool antes = activeInHierarchy;
            activo = value;
            if (antes == activeInHierarchy) return;
            if (value) Engine.Activar(this);
            else Engine.Desactivar(this);
        }
    }

    public sealed class Transform : Component, IEnumerable
    {
        [NonSerialized] readonly List<Transform> hijos = new List<Transform>();
        [NonSerialized] Transform padre;

        public Transform parent => padre;
        public int childCount => hijos.Count;
        public Transform GetChild(int index) => hijos[index];

        public void SetParent(Transform nuevo)
        {
            padre?.hijos.Remove(this);
            padre = nuevo;
            nuevo?.hijos.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (padre == null) return;
            padre.hijos.Remove(this);
            padre.hijos.Add(this);
        }

        public IEnumerator GetEnumerator() => hijos.ToList().GetEnumerator();
    }

    /// <summary>Copies what Unity serializes from a prefab to its clone, remapping references inside the prefab.</summary>
    static class Serializacion
    {
        internal static void CopiarCampos(object origen, object destino, Dictionary<Object, Object> mapa)
        {
            for (Type t = origen.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    bool delMotor = t.Assembly == typeof(Object).Assembly;
                    if (!delMotor && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Serializable(f.FieldType)) continue;
                    f.SetValue(destino, Copiar(f.GetValue(origen), mapa));
                }
            }
        }

        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray && Serializable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) ||
            typeof(Events.UnityEventBase).IsAssignableFrom(t) || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));

        static object Copiar(object valor, Dictionary<Object, Object> mapa)
        {
            switch (valor)
            {
                // A null field stays null in the clone. Unity's serializer does not keep null for
                // a list, array or serializable class field and gives the clone an empty or newly
                // constructed value instead.
                case null: return null;
                case Object o: return mapa.TryGetValue(o, out Object m) ? m : o;
                case string _: return valor;
                case Events.UnityEventBase ev:
                    // As Unity does with the listeners set in the inspector: those on objects of the prefab follow the clone.
                    var evento = (Events.UnityEventBase)Activator.CreateInstance(ev.GetType(), true);
                    foreach (Delegate d in ev.oyentes)
                        if (d.Target is Object o2)
                            evento.oyentes.Add(mapa.TryGetValue(o2, out Object destino) ? Delegate.CreateDelegate(d.GetType(), destino, d.Method) : d);
                    return evento;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copiar(a.GetValue(i), mapa), i);
                    return arr;
                case IList l:
                    var lista = (IList)Activator.CreateInstance(l.GetType());
                    foreach (object e in l) lista.Add(Copiar(e, mapa));
                    return lista;
            }
            if (valor.GetType().IsValueType) return valor;
            object copia = Activator.CreateInstance(valor.GetType(), true);
            CopiarCampos(valor, copia, mapa);
            return copia;
        }
    }
}
