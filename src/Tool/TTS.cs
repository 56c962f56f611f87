/*
 * Posts text to the speech synthesis service as a form body, writes the returned mp3 under
 * SpeechPath and returns its path, or null on any failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using DRABEVIK.Param;

namespace DRABEVIK.Tool
{
    public class TTS
    {
        /// <summary>
        /// 合成 text，语音存为 SpeechPath 下新的 mp3 并返回其绝对路径，失败返回 null
        /// </summary>
        public static string GetSpeech(string text)
        {
            // The text is percent-encoded as UTF-8; per and vol come from SetSound, and lan is
            // fixed to zh.
            string body = "tex=" + Uri.EscapeDataString(text) + "&tok=" + BaiduParam.APIAccessToken + "&cuid=" + Environment.MachineName
                + "&ctp=1&lan=zh&per=" + SetSound.Person + "&vol=" + SetSound.Volume;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (HttpWebResponse res = Internet.Post(BaiduParam.TtsUrl, "application/x-www-form-urlencoded", data))
                {
                    // 出错时返回的是 JSON
                    if (!res.ContentType.StartsWith("audio"))
                    {
                        return null;
                    }
                    // Named by local time to the millisecond; FileMode.Create replaces a file of
                    // the same name, and a missing SpeechPath throws, which gives null.
                    string path = Path.Combine(FilePath.SpeechPath, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".mp3");
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        res.GetResponseStream().CopyTo(fs);
                    }
                    return path;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
                return null;
            }
        }
    }
}
