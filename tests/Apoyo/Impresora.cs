// La impresora PDF de CUPS (cups-pdf) deja cada trabajo en ~/PDF: espera el PDF nuevo y lo pasa a texto (pdftotext).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

static class Impresora
{
    static readonly string Carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

    static string[] Pdfs() => Directory.Exists(Carpeta) ? Directory.GetFiles(Carpeta, "*.pdf") : new string[0];

    static string Salida(string programa, string argumentos)
    {
        var p = Process.Start(new ProcessStartInfo(programa, argumentos) { RedirectStandardOutput = true, UseShellExecute = false });
        // Output is read to the end before WaitForExit, so a full pipe cannot block the child.
        string texto = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return texto;
    }

    /// <summary>Runs imprimir, waits until CUPS ends its jobs and returns the text of the PDF it added (and deletes it).</summary>
    public static string Imprimir(Action imprimir)
    {
        // The snapshot is taken before printing, so only a file this call adds counts.
        var antes = Pdfs();
        imprimir();
        // This polls up to 300 times at 100 ms, about 30 seconds. The sleep sits in the increment,
        // so it follows each failed check.
        for (int i = 0; i < 300; i++, Thread.Sleep(100))
        {
            string nuevo = Pdfs().Except(antes).FirstOrDefault();
            // An empty "lpstat -o" means the queue is empty, so the new PDF is finished before it
            // is read.
            if (nuevo == null || Salida("lpstat", "-o").Trim() != "") continue;
            string texto = Salida("pdftotext", $"\"{nuevo}\" -");
            File.Delete(nuevo);
            return texto;
        }
        throw new TimeoutException("Ningún PDF nuevo en " + Carpeta);
    }
}
