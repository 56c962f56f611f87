/*
 * Runs the audio pipeline, token request, recognition and synthesis through xUnit against the
 * local BaiduSpeechStub server. Services is a class fixture: it starts the server once for
 * SpeechTests, points the shared static settings at it, and creates TempPath and SpeechPath.
 * Because the tests change the same static fields and the same token.dat, each test that calls a
 * service sets the token or segment it needs itself.
 */
using System;
using System.IO;
using System.Linq;
using DRABEVIK.Param;
using DRABEVIK.Stubs;
using DRABEVIK.Tool;
using Xunit;

namespace DRABEVIK.Tests
{
    /// <summary>
    /// Starts the stand-in and points BaiduParam at it, as a user's key and the real addresses would be.
    /// </summary>
    public sealed class Services : IDisposable
    {
        /// <summary>
        /// The server and the settings below must use the same key and secret, or token requests
        /// get 401.
        /// </summary>
        public readonly BaiduSpeechStub Stub = new BaiduSpeechStub("test-key", "test-secret");

        public Services()
        {
            BaiduParam.APIKey = "test-key";
            BaiduParam.SecretKey = "test-secret";
            BaiduParam.TokenUrl = Stub.Url + "oauth/2.0/token";
            BaiduParam.SttUrl = Stub.Url + "server_api";
            BaiduParam.TtsUrl = Stub.Url + "text2audio";
            FilePath.FfmpegPath = "ffmpeg";
            InitialLanguage.Dev_pid = "1737";
            // Audiodeal and TTS write into these folders but do not create them.
            Directory.CreateDirectory(FilePath.TempPath);
            Directory.CreateDirectory(FilePath.SpeechPath);
        }

        public void Dispose()
        {
            Stub.Dispose();
        }
    }

    public class SpeechTests : IClassFixture<Services>
    {
        private const string Failed = "识别错误！";

        // speaks a phrase into a wav outside TempPath, as a user's recording would be
        private static string Spoken(string name)
        {
            string wav = Path.Combine(Path.GetTempPath(), name);
            BaiduSpeechStub.Run("espeak-ng", "-w \"" + wav + "\" \"hello world this is a test\"");
            return wav;
        }

        // empties TempPath, as MainWindow does before each file
        private static void ClearTemp()
        {
            foreach (string file in Directory.GetFiles(FilePath.TempPath))
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TokenIsFetchedAndSaved()
        {
            string token = Token.GetStrAccess();

            Assert.NotEmpty(token);
            string[] lines = File.ReadAllLines("token.dat");
            Assert.Equal(token, lines[0]);
            // The server grants 2592000 seconds, so the stored expiry lies well after now.
            Assert.True(Convert.ToInt32(lines[1]) > Audiodeal.CurrentTimeToSecond());
        }

        [Fact]
        public void SpeechIsConvertedCutAndRecognised()
        {
            string input = Path.Combine(Path.GetTempPath(), "recording.wav");
            // Padding to 65 seconds forces exactly two segments from the 59-second cut: 59 s and 6
            // s.
            BaiduSpeechStub.Run("ffmpeg", "-y -i \"" + Spoken("phrase.wav") + "\" -af apad=whole_dur=65 \"" + input + "\"");
            // Clearing first leaves one temp.* file for ConvertAudio to pick and no old segments
            // to upset the count below.
            ClearTemp();

            Assert.True(AudioData.GetAudioInfo(input));
            Audiodeal.CopyFile(input);
            Audiodeal.ConvertAudio(Path.Combine(FilePath.TempPath, "tempt.mp3"));
            Audiodeal.CutFile();

            string[] segments = Directory.GetFiles(FilePath.TempPath, "audio*").OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "audio000.wav", "audio001.wav" }, segments.Select(Path.GetFileName));
            // 16 kHz mono 16-bit is 32000 bytes a second
            Assert.All(segments, s => Assert.True(new FileInfo(s).Length / 32000.0 <= 60));

            BaiduParam.APIAccessToken = Token.GetStrAccess();
            BaiduParam.APIRecord = segments[0];
            // Recognition needs a token the server has issued; the result is the JSON array text,
            // so it begins with a bracket.
            string text = Stt.GetStrText();
            Assert.NotEqual(Failed, text);
            Assert.StartsWith("[", text);
        }

        [Fact]
        public void PcmIsReadAsRawAudio()
        {
            string pcm = Path.Combine(Path.GetTempPath(), "recording.pcm");
            BaiduSpeechStub.Run("ffmpeg", "-y -i \"" + Spoken("phrase.wav") + "\" -f s16le -ar 16000 -ac 1 \"" + pcm + "\"");
            ClearTemp();

            // The .pcm extension makes Input add -f s16le -ar 16000 -ac 1, the same layout this
            // file was written in.
            Assert.True(AudioData.GetAudioInfo(pcm));
            Audiodeal.CopyFile(pcm);
            string mp3 = Path.Combine(FilePath.TempPath, "tempt.mp3");
            Audiodeal.ConvertAudio(mp3);
            Assert.True(AudioData.GetAudioInfo(mp3));
        }

        [Fact]
        public void TextIsSynthesisedToMp3()
        {
            BaiduParam.APIAccessToken = Token.GetStrAccess();

            string path = TTS.GetSpeech("你好，世界");

            Assert.NotNull(path);
            Assert.StartsWith(FilePath.SpeechPath, path);
            Assert.True(AudioData.GetAudioInfo(path));
        }

        [Fact]
        public void ErrorPaths()
        {
            // a text file is no recording
            string text = Path.Combine(Path.GetTempPath(), "notes.txt");
            File.WriteAllText(text, "not audio");
            Assert.False(AudioData.GetAudioInfo(text));

            // a wrong secret leaves an empty token that has expired
            BaiduParam.SecretKey = "wrong";
            // The finally restores the secret, so later tests in the same fixture still get tokens
            // even if the assertion fails.
            try
            {
                Assert.Equal("", Token.GetStrAccess());
            }
            finally
            {
                BaiduParam.SecretKey = "test-secret";
            }
            string[] lines = File.ReadAllLines("token.dat");
            Assert.Equal("", lines[0]);
            // A failed request stores now as the expiry, so it is not later than the current
            // second.
            Assert.False(Convert.ToInt32(lines[1]) > Audiodeal.CurrentTimeToSecond());

            // a bad token fails recognition and synthesis
            BaiduParam.APIAccessToken = "bad-token";
            BaiduParam.APIRecord = Spoken("short.wav");
            // Stt turns the server's err_no 3302 into the fixed error string; TTS gets a JSON
            // reply instead of audio and returns null.
            Assert.Equal(Failed, Stt.GetStrText());
            Assert.Null(TTS.GetSpeech("你好"));
        }
    }
}
