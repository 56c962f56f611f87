/*
 * Reports whether ffmpeg, given only this input, prints an Audio: stream line for it.
 */
namespace DRABEVIK.Tool
{
    public class AudioData
    {
        /// <summary>
        /// ffmpeg 能在文件中找到音频流时为 true
        /// </summary>
        public static bool GetAudioInfo(string path)
        {
            return Audiodeal.Ffmpeg(Audiodeal.Input(path)).Contains("Audio:");
        }
    }
}
