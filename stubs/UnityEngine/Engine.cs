// Stand-in for the Unity engine (not a part of the program): the frame loop that the host runs,
// the lifecycle calls Unity makes by reflection, coroutines and the deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour dueno;
        internal IEnumerator rutina;
        internal object espera;
        internal int frame;
        internal bool terminada;
    }

    /// <summary>What Unity's player loop does; the host calls RunFrame or RunUntilIdle.</summary>
    public static class Engine
    {
        internal static readonly List<Object> PorDestruir = new List<Object>();
        internal static readonly List<Coroutine> Corrutinas = new List<Coroutine>();
        static readonly List<MonoBehaviour> vivos = new List<MonoBehaviour>();
        static readonly Dictionary<string, MethodInfo> metodos = new Dictionary<string, MethodInfo>();

        static int frameCount;

        /// <summary>True while a coroutine runs (a request waits in it) or an object waits for its Destroy.</summary>
        public static bool Busy => Corrutinas.Count > 0 || PorDestruir.Count > 0;

        public static void RunFrame()
        {
            frameCount++;
            Input.NuevoFrame();
            foreach (var mb in vivos.ToList().Where(m => Activo(m) && !m.iniciado))
            {
                mb.iniciado = true;
                Llamar(mb, "Start");
            }
            foreach (var mb in vivos.ToList().Where(m => Activo(m) && m.iniciado)) Llamar(mb, "Update");
            foreach (var co in Corrutinas.ToList())
            {
                if (co.terminada) continue;
                if (!Activo(co.dueno)) co.terminada = true;
                else if (Lista(co)) Paso(co);
            }
            Corrutinas.RemoveAll(c => c.terminada);
            Destruir();
        }

        /// <summary>Runs frames until no coroutine or Destroy is pending (at most maxFrames); returns the frames run.</summary>
        public static int RunUntilIdle(int maxFrames = 100000)
        {
            int n = 0;
            do
            {
                RunFrame();
                n++;
                if (PorDestruir.Count == 0 && !Corrutinas.Any(Lista)) Thread.Sleep(1);
            } while (Busy && n < maxFrames);
            return n;
        }

        /// <summary>
        /// Only the object's activity and its destruction count here. Behaviour has no enabled
        /// flag, so every behaviour on an active object gets Start and Update, whereas Unity skips
        /// disabled behaviours.
        /// </summary>
        static bool Activo(MonoBehaviour m) => !m.destruido && m.gameObject.activeInHierarchy;

        static bool Lista(Coroutine co)
        {
            switch (co.espera)
            {
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.terminada;
                // Every other yielded value, null included, resumes on the next frame, so a timed
                // wait that Unity would honour passes after a single frame here.
                default: return frameCount > co.frame;
            }
        }

        internal static Coroutine IniciarCorrutina(MonoBehaviour dueno, IEnumerator rutina)
        {
            var co = new Coroutine { dueno = dueno, rutina = rutina };
            Paso(co);
            if (!co.terminada) Corrutinas.Add(co);
            return co;
        }

        static void Paso(Coroutine co)
        {
            try
            {
                if (!co.rutina.MoveNext()) { co.terminada = true; return; }
            }
            catch (Exception e)
            {
                co.terminada = true;
                Debug.LogException(e);
                return;
            }
            co.espera = co.rutina.Current is IEnumerator anidada ? IniciarCorrutina(co.dueno, anidada) : co.rutina.Current;
            co.frame = frameCount;
        }

        internal static void Despertar(MonoBehaviour mb)
        {
            if (!mb.despierto)
            {
                mb.despierto = true;
                vivos.Add(mb);
                Llamar(mb, "Awake");
            }
            if (Activo(mb)) Llamar(mb, "OnEnable");
        }

        static IEnumerable<MonoBehaviour> Comportamientos(GameObject go)
        {
            foreach (var mb in go.componentes.OfType<MonoBehaviour>().ToList()) yield return mb;
            foreach (Transform hijo in go.transform)
                if (hijo.gameObject.activeSelf)
                    foreach (var mb in Comportamientos(hijo.gameObject)) yield return mb;
        }

        internal static void Activar(GameObject go)
        {
            foreach (var mb in Comportamientos(go).ToList()) Despertar(mb);
        }

        internal static void Desactivar(GameObject go)
        {
            foreach (var mb in Comportamientos(go).Where(m => m.despierto).ToList())
            {
                Llamar(mb, "OnDisable");
                Corrutinas.ForEach(c => { if (c.dueno == mb) c.terminada = true; });
            }
        }

        static void Destruir()
        {
            var lista = PorDestruir.ToList();
            PorDestruir.Clear();
            foreach (Object obj in lista)
            {
                GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
                if (go == null || go.destruido) continue;
                if (obj is GameObject)
                {
                    if (go.activeInHierarchy) Desactivar(go);
                    foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) Terminar(mb);
                    foreach (var t in go.GetComponentsInChildren<Transform>()) t.gameObject.destruido = true;
                    go.transform.SetParent(null);
                }
                else if (obj is MonoBehaviour mb)
                {
                    if (Activo(mb) && mb.despierto) Llamar(mb, "OnDisable");
                    Terminar(mb);
                    go.componentes.Remove(mb);
                }
            }
        }

        static void Terminar(MonoBehaviour mb)
        {
            if (mb.despierto) Llamar(mb, "OnDestroy");
            mb.destruido = true;
            vivos.Remove(mb);
            Corrutinas.ForEach(c => { if (c.dueno == mb) c.terminada = true; });
        }

        static void Llamar(MonoBehaviour mb, string nombre)
        {
            Type tipo = mb.GetType();
            string clave = tipo.FullName + "." + nombre;
            if (!metodos.TryGetValue(clave, out MethodInfo m))
            {
                for (Type t = tipo; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                metodos[clave] = m;
            }
            if (m == null) return;
            try
            {
                if (m.Invoke(mb, null) is IEnumerator rutina) IniciarCorrutina(mb, rutina);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
