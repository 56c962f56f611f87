/*
 * Wraps the ffmpeg command line for the audio pipeline: a chosen file is copied into TempPath as
 * temp plus its extension, converted from there to a target file, then tempt.mp3 is cut into
 * 59-second 16 kHz mono wav segments. Every step goes through Ffmpeg, which starts the program at
 * FilePath.FfmpegPath and returns only what it printed on standard error. FfmpegPath must be set
 * and TempPath must exist before any call.
 */
using System;
using System.Diagnostics;
using System.IO;
using DRABEVIK.Param;

namespace DRABEVIK.Tool
{
    public class Audiodeal
    {
        /// <summary>
        /// 当前 Unix 时间（秒）
        /// </summary>
        public static int CurrentTimeToSecond()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        /// <summary>
        /// 把选中的音频复制到临时目录，命名为 temp 加原扩展名
        /// </summary>
        public static void CopyFile(string path)
        {
            File.Copy(path, Path.Combine(FilePath.TempPath, "temp" + Path.GetExtension(path)), true);
        }
        /// <summary>
        /// 把复制的音频转码为 url
        /// </summary>
        public static void ConvertAudio(string url)
        {
            // Needs CopyFile to have run first; with no temp.* file the indexing throws, and -y
            // lets ffmpeg overwrite an existing target.
            string copy = Directory.GetFiles(FilePath.TempPath, "temp.*")[0];
            Ffmpeg("-y " + Input(copy) + " \"" + url + "\"");
        }
        /// <summary>
        /// 把 tempt.mp3 切成 16k 单声道 wav 段 audio000.wav、audio001.wav……
        /// 每段 59 秒，越过切点的一个包也不会超出识别的 60 秒上限
        /// </summary>
        public static void CutFile()
        {
            // A 65-second input gives audio000.wav of 59 s and audio001.wav of 6 s; at 32000 bytes
            // a second, each segment stays under 60 s.
            Ffmpeg("-y -i \"" + Path.Combine(FilePath.TempPath, "tempt.mp3") + "\" -f segment -segment_time 59 -ar 16000 -ac 1 -c:a pcm_s16le \""
                + Path.Combine(FilePath.TempPath, "audio%03d.wav") + "\"");
        }
        /// <summary>
        /// ffmpeg 的输入参数，pcm 为 16k 单声道 16 位小端裸数据
        /// </summary>
        internal static string Input(string path)
        {
            string pcm = Path.GetExtension(path).Equals(".pcm", StringComparison.OrdinalIgnoreCase) ? "-f s16le -ar 16000 -ac 1 " : "";
            return pcm + "-i \"" + path + "\"";
        }
        /// <summary>
        /// 运行 ffmpeg，返回其输出的信息
        /// </summary>
        internal static string Ffmpeg(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(FilePath.FfmpegPath, "-hide_banner " + args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
