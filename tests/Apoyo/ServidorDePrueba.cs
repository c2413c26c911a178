// Apoyo de las pruebas: inicia el reemplazo del back end (stubs/ApiServer) en un puerto local libre.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

static class ServidorDePrueba
{
    public static int PuertoLibre()
    {
        var oyente = new TcpListener(IPAddress.Loopback, 0);
        oyente.Start();
        int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
        oyente.Stop();
        return puerto;
    }

    /// <summary>Starts a server with its own in-memory copy of datos.json; returns the URL for DataManager.DEFAULT_API.</summary>
    public static string Iniciar(out ServidorApi servidor)
    {
        int puerto = PuertoLibre();
        servidor = new ServidorApi(puerto, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json"));
        return "http://localhost:" + puerto;
    }
}
