/*
 * Requests an access token with the client-credentials grant, then records it with its expiry in
 * token.dat in the working directory and returns the token.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using DRABEVIK.Param;

namespace DRABEVIK.Tool
{
    public class Token
    {
        /// <summary>
        /// 获取 Access Token，写入 token.dat：第一行令牌，第二行到期时间（秒）
        /// 请求失败时写入空令牌和已过的到期时间
        /// </summary>
        public static string GetStrAccess()
        {
            string token = string.Empty;
            int expires = 0;
            string api = BaiduParam.TokenUrl + "?grant_type=client_credentials&client_id=" + Uri.EscapeDataString(BaiduParam.APIKey)
                + "&client_secret=" + Uri.EscapeDataString(BaiduParam.SecretKey);
            try
            {
                HttpWebRequest request = WebRequest.Create(api) as HttpWebRequest;
                request.Timeout = 30000;
                using (HttpWebResponse res = request.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    JObject json = JObject.Parse(reader.ReadToEnd());
                    // expires is set before the token is read, so the catch resets both; a failed
                    // parse cannot leave a real expiry beside an empty token.
                    expires = (int)json["expires_in"];
                    token = json["access_token"].ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
                token = string.Empty;
                expires = 0;
            }
            // The expiry is absolute: at time T with expires_in 2592000 the second line is
            // T+2592000; on failure it is T, which is not later than now.
            File.WriteAllLines("token.dat", new string[] { token, (Audiodeal.CurrentTimeToSecond() + expires).ToString() });
            return token;
        }
    }
}
