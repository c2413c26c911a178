// Apoyo de las pruebas: inicia el reemplazo del back end (stubs/ApiServer) en un puerto local libre.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class ServidorDePrueba
{
    public static int PuertoLibre()
    {
        // Port 0 lets the OS pick a free port. It is read and the listener stopped, leaving the
        // port for the caller to bind.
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
        // datos.json is read from the test output folder.
        servidor = new ServidorApi(puerto, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json"));
        return "http://localhost:" + puerto;
    }

    /// <summary>Starts a server that answers every request with a page that is not JSON; returns its URL.</summary>
    public static string IniciarSinJson(out HttpListener oyente)
    {
        string url = "http://localhost:" + PuertoLibre();
        var o = oyente = new HttpListener();
        o.Prefixes.Add(url + "/");
        o.Start();
        // The body is HTML, so a client that expects JSON gets a parse failure.
        byte[] pagina = Encoding.UTF8.GetBytes("<html>502 Bad Gateway</html>");
        // Background thread, so it never keeps the test process alive. GetContext throws once the
        // listener is closed, which ends the loop.
        new Thread(() =>
        {
            try { while (true) { var ctx = o.GetContext(); ctx.Response.OutputStream.Write(pagina, 0, pagina.Length); ctx.Response.Close(); } }
            catch (Exception) { } // cerrado
        }) { IsBackground = true }.Start();
        return url;
    }
}
