// Apoyo de las pruebas: la escena del ejemplo (example/) contra el reemplazo del back end, con su propia carpeta
// de datos; corre líneas escritas como el programa y devuelve lo que muestran (ver, Modal, eventos, logs).
using System;
using System.IO;
using UnityEngine;

sealed class EscenaDePrueba : IDisposable
{
    readonly ServidorApi servidor;
    readonly Escena escena;
    readonly Interprete interprete;

    public EscenaDePrueba()
    {
        // Each scene gets its own temporary data folder, so files one test saves never reach the
        // next. It is set before the scene is built.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        // DEFAULT_API is set before the scene exists, so its components talk to this test's server
        // from the start.
        DataManager.DEFAULT_API = ServidorDePrueba.Iniciar(out servidor);
        escena = new Escena();
        interprete = new Interprete(escena);
        Program.Correr();
    }

    public string Correr(params string[] lineas)
    {
        var salida = new StringWriter();
        TextWriter consola = Console.Out;
        // Output is captured only while these lines run. The finally block restores the console
        // even when a line throws.
        Console.SetOut(salida);
        try
        {
            foreach (string linea in lineas)
            {
                interprete.Ejecutar(linea);
                Program.Correr();
            }
        }
        finally
        {
            Console.SetOut(consola);
        }
        // Carriage returns are dropped so expectations can use "\n" alone on any platform.
        return salida.ToString().Replace("\r", "");
    }

    public string Entrar(string rut = "12.345.678-5", string clave = "admin123") =>
        Correr("LoginHandler.Rut_field.inputField = " + rut, "LoginHandler.passwordInputField = " + clave, "LoginHandler.Login");

    // El componente de la escena, para lo que un llamador le entrega y una línea escrita no puede (p. ej. una lista).
    public T Componente<T>() => escena.Componente<T>();

    public void Dispose()
    {
        // Unity's Destroy is deferred, so a frame runs before the server closes.
        foreach (GameObject raiz in escena.Raices) UnityEngine.Object.Destroy(raiz);
        Engine.RunFrame();
        servidor.Dispose();
    }
}
