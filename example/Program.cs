using System;
using UnityEngine;

// Hace lo que Unity haría al abrir la escena: la arma, corre los frames y toma líneas escritas.
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0) DataManager.DEFAULT_API = args[0];
        var interprete = new Interprete(new Escena());
        Correr();
        for (string linea; (linea = Console.ReadLine()) != null; Correr())
        {
            if (Console.IsInputRedirected) Console.WriteLine("> " + linea);
            interprete.Ejecutar(linea);
        }
    }

    // Frames hasta que nada espere, y uno más para el Start de lo que se acaba de activar.
    public static void Correr()
    {
        do
        {
            Engine.RunUntilIdle();
            Engine.RunFrame();
        } while (Engine.Busy);
    }
}
