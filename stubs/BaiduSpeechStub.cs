// Stand-in for Baidu's speech REST services (token, recognition, synthesis), used by the tests only.
// It serves on 127.0.0.1 at a free port: recognition by Debian ffmpeg's asr filter (PocketSphinx),
// synthesis by espeak-ng, encoded to mp3 by ffmpeg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DRABEVIK.Stubs
{
    public class BaiduSpeechStub : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly string apiKey;
        private readonly string secretKey;
        // espeak-ng variants for Baidu's per: 0 female, 1 male, 3 and 4 the emotional and child voices
        private static readonly Dictionary<string, string> variants = new Dictionary<string, string>
        {
            { "0", "+f3" }, { "1", "+m3" }, { "3", "+m1" }, { "4", "+f5" }
        };

        public string Url { get; }

        public BaiduSpeechStub(string apiKey, string secretKey)
        {
            this.apiKey = apiKey;
            this.secretKey = secretKey;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Send(context, 500, "application/json", Encoding.UTF8.GetBytes(new JObject { { "error", ex.Message } }.ToString()));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            switch (context.Request.Url.AbsolutePath)
            {
                case "/oauth/2.0/token":
                    IssueToken(context);
                    break;
                case "/server_api":
                    Recognise(context, JObject.Parse(body));
                    break;
                case "/text2audio":
                    Synthesise(context, Form(body));
                    break;
                default:
                    Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    break;
            }
        }

        private void IssueToken(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (query["grant_type"] != "client_credentials" || query["client_id"] != apiKey || query["client_secret"] != secretKey)
            {
                Json(context, 401, new JObject { { "error", "invalid_client" }, { "error_description", "Client authentication failed" } });
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens)
            {
                // Issued tokens stay valid until the stub is disposed, and expires_in is never
                // enforced here, unlike Baidu's service, where a token stops working once
                // expires_in has passed.
                tokens.Add(token);
            }
            Json(context, 200, new JObject { { "access_token", token }, { "expires_in", 2592000 } });
        }

        private void Recognise(HttpListenerContext context, JObject request)
        {
            // Only token, speech and len are checked here; format, rate, channel and dev_pid are
            // ignored, unlike Baidu's service, where dev_pid picks the recognition language model.
            if (!Known((string)request["token"]))
            {
                Json(context, 200, new JObject { { "err_no", 3302 }, { "err_msg", "authentication failed." } });
                return;
            }
            byte[] speech = Convert.FromBase64String((string)request["speech"] ?? "");
            if (speech.Length == 0 || (int?)request["len"] != speech.Length)
            {
                Json(context, 200, new JObject { { "err_no", 3300 }, { "err_msg", "speech is empty or len is wrong." } });
                return;
            }
            string wav = Path.GetTempFileName();
            File.WriteAllBytes(wav, speech);
            // asr prints each utterance it recognises as frame metadata
            string log = Run("ffmpeg", "-hide_banner -nostats -i \"" + wav + "\" -af apad=pad_dur=1,asr,ametadata=mode=print:key=lavfi.asr.text -f null -");
            File.Delete(wav);
            List<string> words = new List<string>();
            foreach (string line in log.Split('\n'))
            {
                int at = line.IndexOf("lavfi.asr.text=", StringComparison.Ordinal);
                if (at >= 0)
                {
                    words.Add(line.Substring(at + "lavfi.asr.text=".Length).Trim());
                }
            }
            string text = string.Join(" ", words).Trim();
            if (text.Length == 0)
            {
                Json(context, 200, new JObject { { "err_no", 3301 }, { "err_msg", "speech quality error." } });
                return;
            }
            Json(context, 200, new JObject { { "err_no", 0 }, { "err_msg", "success." }, { "result", new JArray(text) } });
        }

        private void Synthesise(HttpListenerContext context, Dictionary<string, string> form)
        {
            string tex, vol, per, lan;
            form.TryGetValue("tex", out tex);
            form.TryGetValue("lan", out lan);
            if (!form.TryGetValue("per", out per)) per = "0";
            if (!form.TryGetValue("vol", out vol)) vol = "5";
            if (!Known(form.ContainsKey("tok") ? form["tok"] : null))
            {
                Json(context, 200, new JObject { { "err_no", 502 }, { "err_msg", "access token invalid or no access" } });
                return;
            }
            if (string.IsNullOrEmpty(tex))
            {
                Json(context, 200, new JObject { { "err_no", 501 }, { "err_msg", "input param incorrect" } });
                return;
            }
            string voice = (lan == "zh" ? "cmn" : "en") + (variants.ContainsKey(per) ? variants[per] : "");
            string textFile = Path.GetTempFileName();
            string wav = textFile + ".wav";
            string mp3 = textFile + ".mp3";
            File.WriteAllText(textFile, tex, new UTF8Encoding(false));
            Run("espeak-ng", "-v " + voice + " -a " + (int.Parse(vol) * 20) + " -w \"" + wav + "\" -f \"" + textFile + "\"");
            Run("ffmpeg", "-hide_banner -y -i \"" + wav + "\" -f mp3 \"" + mp3 + "\"");
            byte[] audio = File.ReadAllBytes(mp3);
            File.Delete(textFile);
            File.Delete(wav);
            File.Delete(mp3);
            Send(context, 200, "audio/mp3", audio);
        }

        private bool Known(string token)
        {
            lock (tokens)
            {
                return token != null && tokens.Contains(token);
            }
        }

        private static Dictionary<string, string> Form(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                form[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return form;
        }

        private static void Json(HttpListenerContext context, int status, JObject json)
        {
            Send(context, status, "application/json", Encoding.UTF8.GetBytes(json.ToString()));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Runs a program and returns what it printed on its standard error; a failed run throws.
        /// </summary>
        public static string Run(string program, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, args)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + output);
                }
                return output;
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
