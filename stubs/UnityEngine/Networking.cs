// Stand-in for Unity's UnityWebRequest (not a part of the program): a real HTTP request, sent on a
// worker thread; the coroutine that yields SendWebRequest() resumes when the answer is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] datos = new byte[0];
        public string text => Encoding.UTF8.GetString(datos);
        public void Dispose() => datos = new byte[0];
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] datos;
        public void Dispose() => datos = null;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => datos = data;
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> cabeceras = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value) => cabeceras[name] = value;

        /// <summary>
        /// Each call starts another request on a new thread; Unity's UnityWebRequest throws if it
        /// was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operacion = new UnityWebRequestAsyncOperation();
            new Thread(() =>
            {
                try { Enviar(); }
                catch (Exception) { } // no answer: the text stays empty, as in Unity
                finally { operacion.isDone = true; }
            }) { IsBackground = true }.Start();
            return operacion;
        }

        void Enviar()
        {
            var pedido = (HttpWebRequest)WebRequest.Create(url);
            pedido.Method = method;
            foreach (var c in cabeceras)
            {
                if (c.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) pedido.ContentType = c.Value;
                else pedido.Headers[c.Key] = c.Value;
            }
            byte[] cuerpo = uploadHandler?.datos;
            if (cuerpo != null && cuerpo.Length > 0)
                using (Stream s = pedido.GetRequestStream()) s.Write(cuerpo, 0, cuerpo.Length);
            HttpWebResponse respuesta;
            try { respuesta = (HttpWebResponse)pedido.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse r) { respuesta = r; }
            using (respuesta)
            using (var ms = new MemoryStream())
            {
                respuesta.GetResponseStream().CopyTo(ms);
                if (downloadHandler != null) downloadHandler.datos = ms.ToArray();
            }
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}
