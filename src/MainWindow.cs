/*
 * Starts the application's main flow. The constructor points the media element at
 * FilePath.AudioPath, picks the 32- or 64-bit ffmpeg under binPath, and loads an access token from
 * token.dat or asks Token for a new one before storing it in BaiduParam. Picking an audio file in
 * ToSTT_Click empties the temp folder, checks the file with AudioData, records it in
 * FilePath.AudioPath and starts the BackgroundWorker. DoWork copies and converts the audio off the
 * UI thread. RunWorkerCompleted either reports the error or hides this window and opens STTWindow.
 * The language combo box writes the recognition settings into InitialLanguage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DRABEVIK.Tool;
using DRABEVIK.Param;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;

namespace DRABEVIK
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow:Window
    {
        /// <summary>
        /// One worker is reused for every conversion. RunWorkerAsync throws
        /// InvalidOperationException while it is still busy, so picking a second file during a
        /// conversion throws in ToSTT_Click.
        /// </summary>
        private BackgroundWorker backworker = new BackgroundWorker();
        /// <summary>
        /// Set only after a file is picked, and cleared by DoWork, so each RunWorkerAsync converts
        /// at most once.
        /// </summary>
        private bool selectStatus = false;
        private string filePath = string.Empty;
        private string accessToken = string.Empty;

        public MainWindow()
        {
            InitializeComponent();
           
            // UriKind.Absolute needs FilePath.AudioPath to be an absolute path, or the Uri
            // constructor throws.
            mediaElement.Source = new Uri(FilePath.AudioPath, UriKind.Absolute);
            Console.WriteLine("Source = {0}", mediaElement.Source);
            //获取ffmpeg文件路径
            if (FilePath.Is64Bit())
            {
                FilePath.FfmpegPath = FilePath.binPath + "\\ffmpeg\\64\\ffmpeg.exe";
            }
            else
            {
                FilePath.FfmpegPath = FilePath.binPath + "\\ffmpeg\\32\\ffmpeg.exe";
            }
            //获取Token
            string[] strarr = null;
            // Without a cache file, Token.GetStrAccess supplies the token and the file is read
            // afterwards. ReadAllLines throws if token.dat still does not exist at that point.
            if (!File.Exists("token.dat"))
            {
                accessToken = Token.GetStrAccess();
                strarr = File.ReadAllLines("token.dat");
            }
            else
            {
                strarr = File.ReadAllLines("token.dat");
                // The second line of token.dat is compared with Audiodeal.CurrentTimeToSecond() as
                // an expiry in seconds. With 5000 stored and 4000 now, the cached first line is
                // reused; at 5000 or later a new token is requested. A missing or non-numeric
                // second line throws here.
                if (Convert.ToInt32(strarr[1]) > Audiodeal.CurrentTimeToSecond())
                {
                    accessToken = strarr[0];
                }
                else
                {
                    accessToken = Token.GetStrAccess();
                }
            }
            BaiduParam.APIAccessToken = accessToken;
            Console.WriteLine("Token----{0}", string.IsNullOrEmpty(BaiduParam.APIAccessToken) ? "none" : "loaded");
            
            backworker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            backworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
        }
        //播放音频时获取持续时间
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("start {0}", mediaElement.NaturalDuration.TimeSpan.TotalSeconds);
        }
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("end {0}", mediaElement.NaturalDuration.TimeSpan.TotalSeconds);
        }
        //鼠标左键拖拽窗口
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        //关闭窗口事件
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Close alone would leave hidden windows and the worker thread behind; Exit ends the
            // whole process.
            System.Environment.Exit(Environment.ExitCode);
        }
        //最小化事件
        private void Mini_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ToList_Click(object sender, RoutedEventArgs e)
        {
            // This window is only hidden and passed to ListWindow, so that window holds a
            // reference to it.
            Hide();
            ListWindow listWindow = new ListWindow(this);
            listWindow.Show();
        }
        //跳转至TTS界面
        private void ToTTS_Click(object sender, RoutedEventArgs e)
        {
            TTSWindow ttsWindow = new TTSWindow(this);
            this.Visibility = Visibility.Hidden;
            ttsWindow.Show();
        }
        //打开播放器界面
        private void ToSTT_Click(object sender, RoutedEventArgs e)
        {
            // 通过"打开"对话框获取用户想要播放的音频
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "音频文件|*.MP3;*.WAV;*.PCM"
            };
            bool? result = fileDialog.ShowDialog();
            //判断是否选择文件
            if (result == true)
            {
                filePath = fileDialog.FileName;
                Console.WriteLine("open file = {0}",filePath);
                if (!string.IsNullOrEmpty(fileDialog.FileName))
                {
                    selectStatus = true;
                    filePath = fileDialog.FileName;
                    if (!Directory.Exists(FilePath.TempPath))
                    {
                        Directory.CreateDirectory(FilePath.TempPath);
                    }
                    //清除临时缓存文件
                    string[] strlist = Directory.GetFiles(FilePath.TempPath);
                    if (strlist.Length != 0)
                    {
                        for (int i = 0; i < strlist.Length; i++)
                        {
                            Console.WriteLine("tempFile>>{0}", strlist);
                            File.Delete(strlist[i]);
                        }
                    }
                    //检测音频类型
                    if(!AudioData.GetAudioInfo(filePath))
                    {
                        MessageBox.Show("Please select the recorder file!");
                        return;
                    }
                    // AudioPath is updated before the worker starts, so windows opened after the
                    // conversion see the new file.
                    FilePath.AudioPath = filePath;
                    backworker.RunWorkerAsync();
                }
            }
        }
        //转码公共方法
        private void BackgroundWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. Any exception here is caught by BackgroundWorker and
            // arrives as e.Error in RunWorkerCompleted, not at the App handler.
            if (selectStatus == true)
            {
                selectStatus = false;
                Audiodeal.CopyFile(filePath);
                // The converter is given the fixed name tempt.mp3 inside TempPath, whatever the
                // picked file was called.
                string url = FilePath.TempPath+ "\\tempt.mp3";
                Audiodeal.ConvertAudio(url);
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // This function fires on the UI thread so it's safe to edit
            // the UI control directly, no funny business with Control.Invoke :)
            if (e.Error != null)
            {
                // On failure this window stays visible and no STT window opens.
                MessageBox.Show("Audio conversion failed: " + e.Error.Message);
                return;
            }
            Hide();
            STTWindow sTTWindow = new STTWindow(this);
            sTTWindow.Show();
        }

        private void ComboBox_Selected(object sender, RoutedEventArgs e)
        {
            ComboBoxItem cl = (ComboBoxItem)comboBox1.SelectedItem;
            // Every ComboBoxItem needs a Tag; a missing one throws NullReferenceException here.
            string s = cl.Tag.ToString();
            InitialLanguage.Dev_pid = s;
            InitialLanguage.RecognitionLanguage = cl.Content.ToString();
            // Tags 1537 and 1837 map to cmn-Hans-CN, 1737 to en-US, and 1637 to yue-Hant-HK. Any
            // other tag leaves the previous GoogleTrans value in place.
            if (s == "1537")
            {
                InitialLanguage.GoogleTrans = "cmn-Hans-CN";
            }
            else if(s == "1737")
            {
                InitialLanguage.GoogleTrans = "en-US";
            }
            else if (s == "1637")
            {
                InitialLanguage.GoogleTrans = "yue-Hant-HK";
            }
            else if (s == "1837")
            {
                InitialLanguage.GoogleTrans = "cmn-Hans-CN";
            }
            Console.WriteLine(">>>{0},{1},{2}\n", InitialLanguage.Dev_pid, InitialLanguage.RecognitionLanguage, InitialLanguage.GoogleTrans);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboBox1.SelectedIndex = 1;
        }
    }
}
