/*
 * Appends errors, exceptions and failed assertions, together with their stack traces, to
 * crash_log.txt under Application.persistentDataPath, after a session header that Awake writes.
 */
using System.IO;
using UnityEngine;

public class LoggerPersistente : MonoBehaviour
{
    private string rutaArchivo;

    void Awake()
    {
        rutaArchivo = Path.Combine(Application.persistentDataPath, "crash_log.txt");

        Application.logMessageReceivedThreaded += RegistrarLog;

        EscribirLog("== INICIO DE SESIÓN - " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ==");
    }

    void RegistrarLog(string logString, string stackTrace, LogType tipo)
    {
        if (tipo == LogType.Exception || tipo == LogType.Error || tipo == LogType.Assert)
        {
            EscribirLog($"{tipo}: {logString}\n{stackTrace}");
        }
    }

    void EscribirLog(string mensaje)
    {
        try
        {
            File.AppendAllText(rutaArchivo, mensaje + "\n\n");
        }
        catch (System.Exception e)
        {
            // A warning is logged here, and RegistrarLog ignores warnings, so a failed write is
            // not fed back into the file.
            Debug.LogWarning("Error al escribir log persistente: " + e.Message);
        }
    }

    void OnDestroy()
    {
        // The log event is static, so without this it would keep calling this destroyed component.
        Application.logMessageReceivedThreaded -= RegistrarLog;
    }
}
