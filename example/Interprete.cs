/*
 * Runs typed command lines against the scene built by Escena, using reflection. Ejecutar sorts
 * each line into an assignment, a key press, a view or a method call. Assignments, views and calls
 * all start from Resolver, which turns a dotted path into an object one step at a time through
 * Leer. Convertir turns text arguments into typed values and falls back to resolving them as a
 * path, so a scene object can be passed by name. Any error is logged, and the loop goes on with
 * the next line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Líneas escritas: "Objeto.campo = texto", "Objeto.Metodo args", "tecla Return", "ver Objeto".
// Una ruta parte del nombre de un objeto de la escena y sigue por campos, propiedades, hijos por nombre e índices.
public class Interprete
{
    const BindingFlags Declarados = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    readonly Escena escena;

    public Interprete(Escena escena) => this.escena = escena;

    public void Ejecutar(string linea)
    {
        string[] partes = linea.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int igual = linea.IndexOf(" = ", StringComparison.Ordinal);
        // When the second word starts with { or [, everything from that word to the end becomes
        // the single argument, so JSON containing spaces stays whole. In
        // ApiController.LoginColaborador {"a": 1}, the method gets one argument.
        bool json = partes.Length > 1 && "{[".IndexOf(partes[1][0]) >= 0;
        try
        {
            // Blank lines and lines starting with # do nothing.
            if (partes.Length == 0 || partes[0].StartsWith("#")) return;
            // A line counts as an assignment when it contains space-equals-space after its first
            // character. This test comes before the other forms.
            if (igual > 0) Asignar(linea.Substring(0, igual).Trim(), linea.Substring(igual + 3).Trim());
            else if (partes[0] == "tecla") Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), partes[1]));
            else if (partes[0] == "ver") Ver(Resolver(partes[1]));
            else Llamar(partes[0], json ? new[] { linea.Substring(linea.IndexOf(partes[1], StringComparison.Ordinal)) } : partes.Skip(1).ToArray());
        }
        catch (Exception e)
        {
            // Methods called through reflection throw wrapped in TargetInvocationException; the
            // inner exception is the one the called code threw.
            Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
        }
    }

    public object Resolver(string ruta)
    {
        string[] s = ruta.Split('.');
        GameObject raiz = escena.Raices.FirstOrDefault(r => r.name == s[0]) ?? throw new ArgumentException("No hay objeto " + s[0]);
        // A path starts at the root's first MonoBehaviour, or at the GameObject itself when it has
        // none, as with Prefabs and PantallaCarga. LoginHandler.passwordInputField.text reads the
        // screen's field, then that input's text.
        object o = (object)raiz.GetComponent<MonoBehaviour>() ?? raiz;
        foreach (string paso in s.Skip(1)) o = Leer(o, paso);
        return o;
    }

    static GameObject Go(object o) => o as GameObject ?? (o as Component)?.gameObject;

    /// <summary>
    /// Only the components on go itself, not those of its children.
    /// </summary>
    static IEnumerable<Component> Componentes(GameObject go) => go.GetComponentsInChildren<Component>().Where(c => c.gameObject == go);

    static MemberInfo Miembro(Type t, string nombre)
    {
        // Searches from the runtime type towards its bases with DeclaredOnly, so private members
        // of base classes are found. At each level a field wins over a property.
        for (; t != null; t = t.BaseType)
        {
            MemberInfo m = (MemberInfo)t.GetField(nombre, Declarados) ?? t.GetProperty(nombre, Declarados);
            if (m != null) return m;
        }
        return null;
    }

    // El miembro en el objeto o, si es de un GameObject, en uno de sus componentes.
    static (object, MemberInfo) Ubicar(object o, string nombre)
    {
        MemberInfo m = Miembro(o.GetType(), nombre);
        // A member on the object itself wins. Only when it has none, and the object is or has a
        // GameObject, are that GameObject's components searched, first match in component order.
        if (m != null || Go(o) == null) return (o, m);
        Component c = Componentes(Go(o)).FirstOrDefault(x => Miembro(x.GetType(), nombre) != null);
        return (c, c == null ? null : Miembro(c.GetType(), nombre));
    }

    static object Leer(object o, string paso)
    {
        // A numeric step indexes a list, or otherwise picks that child of the object's transform.
        // HomeHandler.0 is the first child of the HomeHandler root.
        if (int.TryParse(paso, out int i)) return o is IList lista ? lista[i] : Go(o).transform.GetChild(i).gameObject;
        var (dueno, m) = Ubicar(o, paso);
        // When the object has no member of its own with this name, a child with that name is
        // preferred over a member found on a sibling component.
        if (dueno != o && Go(o) != null)
            foreach (Transform hijo in Go(o).transform)
                if (hijo.name == paso) return hijo.gameObject;
        // Nothing matched: no member on the object, no child and no component member.
        if (m == null) throw new MissingMemberException(o.GetType().Name, paso);
        return m is FieldInfo f ? f.GetValue(dueno) : ((PropertyInfo)m).GetValue(dueno);
    }

    void Asignar(string ruta, string texto)
    {
        int p = ruta.LastIndexOf('.');
        object padre = Resolver(ruta.Substring(0, p));
        string nombre = ruta.Substring(p + 1);
        object actual = Leer(padre, nombre);
        // Interactive UI is set as a user would set it: an input gets its text, a dropdown the
        // option with that text (or else that index), and a toggle a bool. Setting a dropdown that
        // has the four state options to Pausado picks index 2.
        switch (actual as Selectable ?? Go(actual)?.GetComponent<Selectable>())
        {
            case TMP_InputField campo: campo.text = texto; return;
            case TMP_Dropdown lista:
                int k = lista.options.FindIndex(o => o.text == texto);
                lista.value = k >= 0 ? k : int.Parse(texto);
                return;
            case Toggle toggle: toggle.isOn = bool.Parse(texto); return;
        }
        // Everything else, including Selectables not listed above, is set through its field or
        // property after converting the text to that member's type.
        var (dueno, m) = Ubicar(padre, nombre);
        if (m is FieldInfo f) f.SetValue(dueno, Convertir(texto, f.FieldType));
        else ((PropertyInfo)m).SetValue(dueno, Convertir(texto, ((PropertyInfo)m).PropertyType));
    }

    void Llamar(string ruta, string[] args)
    {
        int p = ruta.LastIndexOf('.');
        object o = Resolver(ruta.Substring(0, p));
        string nombre = ruta.Substring(p + 1);
        IEnumerable<object> candidatos = new[] { o };
        // Methods are looked for on the object, then its GameObject, then each component of that
        // GameObject. The first public method with that name and argument count is called.
        if (Go(o) != null) candidatos = candidatos.Concat(new[] { Go(o) }).Concat(Componentes(Go(o)));
        foreach (object c in candidatos)
        {
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == nombre && x.GetParameters().Length == args.Length);
            if (m == null) continue;
            ParameterInfo[] ps = m.GetParameters();
            object r = m.Invoke(c, args.Select((a, i) => Convertir(a, ps[i].ParameterType)).ToArray());
            // Non-void results are printed as JSON after an equals sign.
            if (m.ReturnType != typeof(void)) Console.WriteLine("= " + JsonConvert.SerializeObject(r));
            return;
        }
        throw new MissingMethodException(o.GetType().Name, nombre);
    }

    // Un texto al tipo pedido (un objeto o una lista, en JSON); si no se puede, es la ruta de un objeto de la escena.
    object Convertir(string texto, Type t)
    {
        Type b = Nullable.GetUnderlyingType(t) ?? t;
        if (b == typeof(string)) return texto;
        // Text starting with { or [ is read as JSON into the requested type.
        if ("{[".IndexOf(texto[0]) >= 0) return JsonConvert.DeserializeObject(texto, t);
        try
        {
            if (b.IsEnum) return Enum.Parse(b, texto);
            // Numbers and dates use the invariant culture, so 1.5 is one and a half whatever the
            // machine's locale.
            if (b.IsPrimitive || b == typeof(decimal) || b == typeof(DateTime)) return Convert.ChangeType(texto, b, CultureInfo.InvariantCulture);
        }
        catch (FormatException) { }
        // Text that could not be parsed is taken as a scene path. If the path leads to a
        // GameObject but a component type is wanted, the first component of that type on it is
        // passed.
        object v = Resolver(texto);
        return v is GameObject go && !t.IsInstanceOfType(v) ? Componentes(go).First(t.IsInstanceOfType) : v;
    }

    // Los textos bajo el objeto en el orden de la jerarquía; una fila en una línea.
    void Ver(object o)
    {
        GameObject go = Go(o);
        if (go == null) Console.WriteLine(JsonConvert.SerializeObject(o));
        else Mostrar(go, true);
    }

    static string Texto(Component c)
    {
        // Each kind of control contributes the text a user would see; enabled buttons and all
        // other components contribute nothing.
        switch (c)
        {
            case TMP_Text t: return t.text;
            case TMP_InputField i: return i.shownText;
            case TMP_Dropdown d: return d.shownText;
            case Toggle t: return t.isOn.ToString();
            case Button b when !b.interactable: return "deshabilitado";
            default: return null;
        }
    }

    static void Mostrar(GameObject go, bool raiz)
    {
        // Hidden objects below the starting one are skipped, but the starting object is shown even
        // when inactive.
        if (!raiz && !go.activeSelf) return;
        var propios = Componentes(go).ToList();
        // An object carrying a Fila component prints as one line with every text beneath it, and
        // its children are not visited again.
        if (!raiz && propios.Any(c => c.GetType().Name.StartsWith("Fila")))
        {
            Console.WriteLine("fila: " + string.Join(" | ", go.GetComponentsInChildren<Component>().Select(Texto).Where(t => t != null)));
            return;
        }
        foreach (string t in propios.Select(Texto).Where(t => !string.IsNullOrEmpty(t))) Console.WriteLine(go.name + ": " + t);
        // A leaf below the start with only one component, as a fresh object with just its
        // Transform has, is shown as its name in brackets.
        if (!raiz && propios.Count == 1 && go.transform.childCount == 0) Console.WriteLine("[" + go.name + "]");
        foreach (Transform hijo in go.transform) Mostrar(hijo.gameObject, false);
    }
}
