/*
 * Turns the text typed into richTextBox1 into speech and plays it. Each voice radio button sets
 * SetSound.Person and calls StartSynthesis, which strips whitespace from the text and runs
 * GetSpeech on a new thread. GetSpeech stops playback through the dispatcher and calls
 * TTS.GetSpeech. It plays the returned path when that is non-empty and the speech folder holds
 * files. Play and pause swap button visibility around the playStatus flag, Save copies the last
 * result, and Back shows the hidden main window again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DRABEVIK.Tool;
using DRABEVIK.Param;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace DRABEVIK
{
    /// <summary>
    /// TTSWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TTSWindow : Window
    {
        private MainWindow backWindow;
        public TTSWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            backWindow = mainWindow;
        }
        //播放开关
        bool playStatus = true;
        /// <summary>
        /// postStr is set on the UI thread just before the synthesis thread starts. ttsResult is
        /// written by that thread and read by SaveBtn_Click as the source file to copy.
        /// </summary>
        string postStr = null;
        string ttsResult = null;
        Thread getSpeechTh = null;
        Uri uri = null;
        //窗口加载时设置状态
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pauseBtn.Visibility = Visibility.Hidden;
            if (!Directory.Exists(FilePath.SpeechPath))
            {
                // GetSpeech lists this folder, and Directory.GetFiles throws if it is missing.
                Directory.CreateDirectory(FilePath.SpeechPath);
            }
        }
        //切换播放人员
        private void ManBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (ManBtn.IsChecked == true)
            {
                // Checking a voice stores its Person value and re-synthesizes the current text at
                // once.
                SetSound.Person = "1";
                StartSynthesis();
            }
        }
        private void DuBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (DuBtn.IsChecked == true)
            {
                SetSound.Person = "4";
                StartSynthesis();
            }
        }
        private void FemaleBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (femaleBtn.IsChecked == true)
            {
                SetSound.Person = "0";
                StartSynthesis();
            }
        }
        private void XiaoBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (xiaoBtn.IsChecked == true)
            {
                SetSound.Person = "3";
                StartSynthesis();
            }
        }
        //控制声音大小
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is rounded by Convert.ToInt16 and offset by 5: a slider at 3.6
            // gives 4 + 5 = 9.
            SetSound.Volume = Convert.ToInt16(sliderVolume.Value)+5;
        }
        //获取读音
        private void GetSpeech()
        {
            // MediaElement may only be touched on its own thread. Invoke blocks until the UI
            // thread has stopped the player, so old audio is halted before the request is made.
            mediaElement1.Dispatcher.Invoke(new Action(delegate
            {
                mediaElement1.Stop();
                mediaElement1.Resources = null;
            }));
            ttsResult=TTS.GetSpeech(postStr);
            if (!string.IsNullOrEmpty(ttsResult))
            {
                // Playback is skipped when SpeechPath holds no files, even if the result is
                // non-empty.
                string[] strs = Directory.GetFiles(FilePath.SpeechPath);
                if (strs.Length != 0)
                {
                    // ttsResult must be an absolute path or URI, or this constructor throws on the
                    // synthesis thread.
                    uri = new Uri(ttsResult);
                    mediaElement1.Dispatcher.Invoke(new Action(delegate
                    {
                        mediaElement1.Source = uri;
                        mediaElement1.Play();
                    }));
                    
                }
            }
        }
        
       //声音开始播放时事件
        private void MediaElement1_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Play is called again once the media opens, so new audio starts even if it was still
            // loading when GetSpeech called Play.
            mediaElement1.Play();
            Console.WriteLine("{0}", mediaElement1.NaturalDuration.TimeSpan.TotalSeconds);
        }
        //录入文本并且播放
        private void StartSynthesis()
        {
            
            TextRange textRange = new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd);
            // Removes line breaks, spaces and tabs, so "Hi there\r\n" becomes "Hithere".
            postStr = textRange.Text.Replace("\n", "").Replace("\r", "").Replace(" ", "").Replace("\t", "");
            
            // Blank text starts no thread and keeps the previous result.
            if (string.IsNullOrEmpty(postStr))
            {
                return;
            }
            // Every voice change starts a new synthesis thread. getSpeechTh holds only the latest
            // one.
            getSpeechTh = new Thread(new ThreadStart(GetSpeech));
            getSpeechTh.Start();
        }
        
        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // playStatus true means ready to play. After Play it is false and only the pause
            // button is shown; the pause handler reverses all of this.
            if (playStatus == true)
            {
                mediaElement1.Play();
                playBtn.Content = "暂停";
                playStatus = false;
                playBtn.Visibility = Visibility.Hidden;
                pauseBtn.Visibility = Visibility.Visible;
            }
        }

        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (playStatus == false)
            {
                mediaElement1.Pause();
                playBtn.Content = "播放";
                playStatus = true;
                playBtn.Visibility = Visibility.Visible;
                pauseBtn.Visibility = Visibility.Hidden;
            }
        }
        //保存文件
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ttsResult))
            {
                SaveFileDialog saveFile = new SaveFileDialog
                {
                    InitialDirectory = "C:\\Users\\demo\\Desktop",
                    Title = "请选择要保存的文件路径",
                    DefaultExt = ".MP3"
                };
                // The dialog result is not checked. A cancelled dialog leaves FileName empty,
                // which the next test catches.
                saveFile.ShowDialog();
                string newPath = saveFile.FileName;
                if (!string.IsNullOrEmpty(newPath))
                {
                    // An existing file at the chosen path is overwritten.
                    File.Copy(ttsResult, newPath, true);
                }
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, including the hidden main window.
            Environment.Exit(Environment.ExitCode);
        }

        private void PartMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // The main window was hidden through Visibility, so setting it back to Visible
            // restores it.
            backWindow.Visibility = Visibility.Visible;
            Close();
        }
    }
}
