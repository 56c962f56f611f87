using System;
using System.IO;

namespace DRABEVIK.Param
{
    public class FilePath
    {
        /// <summary>
        /// 程序所在目录，不带末尾的分隔符（窗口在其后拼接 "\\..."）
        /// </summary>
        public static string binPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        /// <summary>
        /// 转码与切段的临时目录
        /// </summary>
        public static string TempPath = Path.Combine(binPath, "temp");
        /// <summary>
        /// 合成语音的保存目录
        /// </summary>
        public static string SpeechPath = Path.Combine(binPath, "speech");
        /// <summary>
        /// 识别与翻译文本的保存目录
        /// </summary>
        public static string TextPath = Path.Combine(binPath, "text");
        /// <summary>
        /// 当前处理的音频，须为绝对路径
        /// </summary>
        public static string AudioPath = Path.Combine(TempPath, "tempt.mp3");
        /// <summary>
        /// ffmpeg 程序路径，由 MainWindow 设置
        /// </summary>
        public static string FfmpegPath;

        //判断操作系统是否为64位
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
