/*
 * Builds an unsent UnityWebRequest for the given verb. The payload becomes a UTF-8 JSON body
 * through Newtonsoft, the response is buffered and the content type is JSON.
 */
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Networking;

public static class SerializerHelper
{
    public enum RequestType { GET, POST }

    // Pedido al back end con el payload como JSON.
    public static UnityWebRequest CreateRequestData(string url, RequestType type, object payload)
    {
        UnityWebRequest request = new UnityWebRequest(url, type.ToString());
        if (payload != null)
        {
            // A null payload sends no body.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)));
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }
}
