/*
 * Sends one wav segment to the speech recognition service as a JSON body and returns the service's
 * result array as JSON text. It reads the segment path, access token and model id from the shared
 * static settings, so those must be set first. A service error code and any exception both end in
 * the same fixed error string.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using DRABEVIK.Param;

namespace DRABEVIK.Tool
{
    public class Stt
    {
        /// <summary>
        /// 识别 BaiduParam.APIRecord，返回结果数组的 JSON 文本，失败返回 "识别错误！"
        /// </summary>
        public static string GetStrText()
        {
            try
            {
                byte[] speech = File.ReadAllBytes(BaiduParam.APIRecord);
                // len is the raw byte count before Base64 encoding; rate and channel match the 16
                // kHz mono segments CutFile writes.
                JObject param = new JObject
                {
                    { "format", "wav" },
                    { "rate", 16000 },
                    { "channel", 1 },
                    { "cuid", Environment.MachineName },
                    { "token", BaiduParam.APIAccessToken },
                    { "dev_pid", Convert.ToInt32(InitialLanguage.Dev_pid) },
                    { "speech", Convert.ToBase64String(speech) },
                    { "len", speech.Length }
                };
                byte[] data = Encoding.UTF8.GetBytes(param.ToString());
                using (HttpWebResponse res = Internet.Post(BaiduParam.SttUrl, "application/json", data))
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    JObject result = JObject.Parse(reader.ReadToEnd());
                    if ((int)result["err_no"] == 0)
                    {
                        return result["result"].ToString();
                    }
                    Console.WriteLine("{0}", result["err_msg"]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
            }
            return "识别错误！";
        }
    }
}
