/*
 * Small network helpers: a wininet check of whether the machine reports a connection, and a POST
 * that sends a byte body and hands back the raw response.
 */
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace DRABEVIK.Tool
{
    class Internet
    {
        /// <summary>
        /// 网络连接状态
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);
        /// <summary>
        /// 判断计算机网络是否联网
        /// </summary>     
        public static bool IsConnectInternet()
        {
            int Description = 0;
            return InternetGetConnectedState(Description, 0);
        }
        /// <summary>
        /// 发送 POST 请求，返回响应
        /// </summary>
        public static HttpWebResponse Post(string url, string contentType, byte[] data)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = contentType;
            // 60000 ms sets a 60-second limit on GetRequestStream and GetResponse.
            request.Timeout = 60000;
            // ContentLength has to be set before the request stream is opened.
            request.ContentLength = data.Length;
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException for error statuses. The caller owns the returned
            // response and must dispose it.
            return request.GetResponse() as HttpWebResponse;
        }
    }
}
