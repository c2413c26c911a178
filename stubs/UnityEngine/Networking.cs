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
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] datos = new byte[0];
        public byte[] data => datos;
        public string text => Encoding.UTF8.GetString(datos);
        public void Dispose() => datos = new byte[0];
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] datos;
        public byte[] data => datos;
        public void Dispose() => datos = null;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => datos = data;
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> cabeceras = new Dictionary<string, string>();
        volatile bool terminado;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => terminado;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value) => cabeceras[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operacion = new UnityWebRequestAsyncOperation { webRequest = this };
            new Thread(() =>
            {
                try { Enviar(); }
                catch (Exception e) { error = e.Message; }
                finally
                {
                    terminado = true;
                    operacion.isDone = true;
                }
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
            byte[] cuerpo = uploadHandler?.data;
            if (cuerpo != null && cuerpo.Length > 0)
                using (Stream s = pedido.GetRequestStream()) s.Write(cuerpo, 0, cuerpo.Length);
            HttpWebResponse respuesta;
            try { respuesta = (HttpWebResponse)pedido.GetResponse(); }
            catch (WebException e) when (e.Response is HttpWebResponse r) { respuesta = r; error = "HTTP/1.1 " + (int)r.StatusCode; }
            using (respuesta)
            using (var ms = new MemoryStream())
            {
                respuesta.GetResponseStream().CopyTo(ms);
                responseCode = (long)respuesta.StatusCode;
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
