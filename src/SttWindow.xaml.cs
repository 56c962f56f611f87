/*
 * Plays the audio at AudioPath with a position slider and time labels, and turns the cut audio
 * segments in the temp folder into text in a RichTextBox. Two worker threads take turns through
 * volatile fields. PostFile sends one segment for recognition, puts the result in reconStr and
 * sets canRecognition; ShowRichTextBox appends that text and clears the flag. segmentIndex counts
 * segments sent and shownCount counts results shown, and endStatus tells the display thread to
 * stop after the last one. Recognition starts on load when temp files exist, or again from
 * ReStt_Click, and the text can be saved as a .txt file or passed to a TransWindow.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using DRABEVIK.Param;
using Baidu.Aip.Speech;
using System.Timers;
using System.Windows.Input;
using System.Windows.Documents;
using DRABEVIK.Tool;
using System.Threading;
using System.ComponentModel;

namespace DRABEVIK
{
    /// <summary>
    /// Interaction logic for SttWindow.xaml
    /// </summary>
    public partial class STTWindow : Window
    {
        private MainWindow backWindow;
        /// <summary>
        /// Paths of the cut segments. Only its Length is used, to know when all have been sent,
        /// because the names are rebuilt from segmentIndex.
        /// </summary>
        private string[] recogFile;
        BackgroundWorker backworker = new BackgroundWorker();
        private BaiduParam baiduapi = new BaiduParam();
        string filePath = string.Empty;
        /// <summary>
        /// PostFile writes this only while canRecognition is false, and ShowRichTextBox reads it
        /// only while the flag is true, so the flag hands the text over.
        /// </summary>
        string reconStr = string.Empty;
        /// <summary>
        /// Seconds used to format the time labels: the duration once media opens, then the current
        /// position on each tick.
        /// </summary>
        double timeCount = 0;
        /// <summary>
        /// True while playing. It starts true because the constructor already calls Play.
        /// </summary>
        private bool playStatus = true;
        //true为可切段识别，false为待转写结果完成
        volatile bool canRecognition = false;
        //recogFile索引，识别文件索引
        volatile int segmentIndex = 0;
        //切段文件以及RichTextBox显示是否显示到同一段文件
        volatile int shownCount = 0;
        volatile bool endStatus = false;

        Thread postThread = null;
        Thread showThread = null;
        bool regstatus = true;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so Timer_tick can set the slider and
        /// label directly.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        public STTWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            backWindow = mainWindow;
            // UriKind.Absolute makes the Uri constructor throw UriFormatException unless AudioPath
            // is a full path.
            mediaElement.Source = new Uri(FilePath.AudioPath, UriKind.Absolute);
            mediaElement.Play();
            Console.WriteLine("---start play");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            playBtn.Visibility = Visibility.Visible;
            pauseBtn.Visibility = Visibility.Hidden;
            Console.WriteLine("{0}---Dev", InitialLanguage.Dev_pid);
            // The language list starts at index 24 when Dev_pid contains 1737, otherwise at 11. As
            // a selection change, this runs ComboBox_SelectionChanged, which copies the item into
            // TransLanguage.
            if (InitialLanguage.Dev_pid.Contains("1737"))
            {
                comBoBox.SelectedIndex = 24;
            }
            else
            {
                comBoBox.SelectedIndex = 11;
            }
            // Any file whose name starts with temp, in the temp folder or below, starts
            // recognition at once and switches the buttons to the playing state.
            string[] tempFile = System.IO.Directory.GetFiles(FilePath.TempPath, "temp*", SearchOption.AllDirectories);
            if (tempFile.Length>0)
            {
                loadingLabel.Visibility = Visibility.Visible;
                postThread = new Thread(PostFile);
                showThread = new Thread(ShowRichTextBox);
                postThread.Start();
                showThread.Start();
                playBtn.Content = "暂停";
                playStatus = true;
                this.playBtn.Visibility = Visibility.Hidden;
                this.pauseBtn.Visibility = Visibility.Visible;
            }
            string[] wavFile = System.IO.Directory.GetFiles(FilePath.TempPath, "*mp3", SearchOption.AllDirectories);
            if (wavFile.Length>0)
            {
                filePath = wavFile[0];
            }
        }

        /// <summary>
        /// NaturalDuration is only known after the media opens, so the slider range, the timer and
        /// the total label are set up here.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("---start play---");
            mediaElement.Play();
            Console.WriteLine("{0}",mediaElement.NaturalDuration.TimeSpan.TotalSeconds);
            sliderPosition.Maximum = mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_tick;
            timer.Start();
            timeCount = mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
            // For 3725 s: 3725 / 3600 gives 1 hour. 3725 / 60 is 62, which is not below 60, so 62
            // % 60 gives 2 minutes. 3725 % 60 gives 5 seconds. The label reads 01:02:05.
            totalTimeLabel.Content = string.Format("{0:00}:{1:00}:{2:00}", (int)timeCount / 3600, (int)timeCount / 60 < 60 ? (int)timeCount / 60 : (int)(timeCount / 60 % 60), (int)timeCount % 60);
            Console.WriteLine("--totalTime--{0}", totalTimeLabel.Content);
        }
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("--totalTime--{0}", mediaElement.NaturalDuration.TimeSpan.TotalSeconds);
            mediaElement.Stop();
            playStatus = false;
            // Setting Value raises Slider_ValueChanged, which seeks to the start.
            sliderPosition.Value = 0;
            playBtn.Visibility = Visibility.Visible;
            pauseBtn.Visibility = Visibility.Hidden;
        }

        private void Timer_tick(object sender, EventArgs e)
        {
            // The handler is off while the tick moves the slider, so only a user's move seeks.
            sliderPosition.ValueChanged -= Slider_ValueChanged;
            sliderPosition.Value = mediaElement.Position.TotalSeconds;
            sliderPosition.ValueChanged += Slider_ValueChanged;
            timeCount = mediaElement.Position.TotalSeconds;
            // Same hours:minutes:seconds format as the total label, taken from the current
            // position.
            progressLabel.Content = string.Format("{0:00}:{1:00}:{2:00}", (int)timeCount / 3600, (int)timeCount / 60 < 60 ? (int)timeCount / 60 : (int)timeCount / 60 % 60, (int)timeCount % 60);
        }

        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when paused or stopped. The two buttons swap visibility so that just one
            // shows at a time.
            if (playStatus == false)
            {
                mediaElement.Play();
                playBtn.Content = "暂停";
                playStatus = true;
                this.playBtn.Visibility = Visibility.Hidden;
                this.pauseBtn.Visibility = Visibility.Visible;
            }
        }

        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (playStatus == true)
            {
                playBtn.Content = "播放";
                mediaElement.Pause();
                playStatus = false;
                this.playBtn.Visibility = Visibility.Visible;
                this.pauseBtn.Visibility = Visibility.Hidden;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            mediaElement.Position = TimeSpan.FromSeconds(sliderPosition.Value);
            // A seek keeps the current play state, and the buttons are reset from playStatus so
            // the visible one matches it.
            this.playBtn.Visibility = playStatus ? Visibility.Hidden : Visibility.Visible;
            this.pauseBtn.Visibility = playStatus ? Visibility.Visible : Visibility.Hidden;
        }

        private void PostFile()
        {
            // The cut runs on this worker thread, not the UI thread.
            Audiodeal.CutFile();
            // Only files whose names start with audio count as segments.
            recogFile = System.IO.Directory.GetFiles(FilePath.TempPath, "audio*", SearchOption.AllDirectories);
            Console.WriteLine("--recogFile---{0}-----", recogFile.Length);
            if (recogFile.Length==0)
            {
                // This thread reaches UI elements through their Dispatcher.
                this.loadingLabel.Dispatcher.Invoke(new Action(() =>
                {
                    loadingLabel.Visibility = Visibility.Hidden;
                }));
                showThread.Abort();
                return;
            }
            // Runs up to segmentIndex == Length so the completion branch is reached. While a result
            // waits to be shown, it spins without sleeping.
            while (segmentIndex <= recogFile.Length)
            {
                if (canRecognition == false)
                {
                    // Reached after the last result is shown. The segmentIndex++ keeps shownCount below
                    // segmentIndex, and endStatus, set before canRecognition, makes ShowRichTextBox exit
                    // instead of appending.
                    if (segmentIndex == recogFile.Length)
                    {
                        segmentIndex++;
                        endStatus = true;
                        canRecognition = true;
                        this.loadingLabel.Dispatcher.Invoke(new Action(() =>
                        {
                            loadingLabel.Visibility = Visibility.Hidden;
                        }));
                        MessageBox.Show("Text translation completed!");
                        postThread.Abort();
                        postThread = null;
                        return;
                    }
                    // Names are zero-padded to three digits: segmentIndex 7 gives audio007.wav, 42 gives
                    // audio042.wav, 123 gives audio123.wav.
                    if (segmentIndex < 10)
                    {
                        BaiduParam.APIRecord = FilePath.TempPath + "\\audio00" + segmentIndex + ".wav";
                    }
                    else if (segmentIndex < 100)
                    {
                        BaiduParam.APIRecord = FilePath.TempPath + "\\audio0" + segmentIndex + ".wav";
                    }
                    else
                    {
                        BaiduParam.APIRecord = FilePath.TempPath + "\\audio" + segmentIndex + ".wav";
                    }
                    segmentIndex++;
                    reconStr = Stt.GetStrText();
                    // When the error string comes back, canRecognition stays false. segmentIndex
                    // has already moved on, so the loop sends the next segment and this one adds
                    // no text.
                    if (reconStr != "识别错误！")
                    {
                        // Removes a leading bracket and newline and a trailing newline and
                        // bracket, and turns double quotes into spaces. A result of the form [,
                        // newline, "hello", newline, ] becomes " hello " and then hello after
                        // Trim.
                        reconStr = reconStr.Replace("[\r\n", "").Replace("\r\n]", "").Replace("\"", " ");
                        reconStr = reconStr.Trim();
                        // The flag is set only after reconStr is final, so the display thread
                        // never sees it before the text.
                        canRecognition = true;
                        Console.WriteLine(">>>{0}", reconStr);
                    }
                }
            }
        }

        private void ShowRichTextBox()
        {
            while (regstatus)
            {
                if (canRecognition)
                {
                    // A gap means a result was sent but not yet shown. For example, after segment
                    // 0 is sent, segmentIndex is 1 and shownCount is 0, so the text is shown and
                    // shownCount becomes 1.
                    if (shownCount < segmentIndex)
                    {
                        if (endStatus == true)
                        {
                            endStatus = false;
                            showThread.Abort();
                            showThread = null;
                            return;
                        }
                        TextRange tr = null;

                        // The first Invoke reads and trims the current text. The second builds a
                        // new document holding that text plus the new result, after a line break
                        // and four spaces of indent, and swaps it in.
                        richTextBox1.Dispatcher.Invoke(new Action(() =>
                        {
                            //tr可生成多个
                            tr = new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd);
                            tr.Text = tr.Text.Trim();
                        }));
                        richTextBox1.Dispatcher.Invoke(new Action(() =>
                        {
                            //这里tr.Text换行要用\r才行
                            FlowDocument doc = new FlowDocument(new Paragraph(new Run("\r\n    " + tr.Text + reconStr))) { LineHeight = 30 };
                            richTextBox1.Focus();
                            richTextBox1.ScrollToEnd();
                            this.richTextBox1.Document = doc;
                            this.richTextBox1.CaretPosition = doc.ContentEnd;
                        }));
                        // Clearing the flag after counting hands control back to PostFile for the
                        // next segment.
                        shownCount++;
                        canRecognition = false;
                    }
                }
                Thread.Sleep(1);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //ComboBoxItem 标签名 通过属性获取值
            ComboBoxItem item = (ComboBoxItem)this.comBoBox.SelectedItem;
            // Tag holds the language value and Content its display name, and both are stored in
            // the static TransLanguage.
            string lanValue = item.Tag.ToString();
            string lanName = item.Content.ToString();
            TransLanguage.TraLanguage = lanValue;
            TransLanguage.TraLanguageName = lanName;
            Console.WriteLine("TraLanguage:{0}---{1}", lanValue, lanName);
        }

        private void TransBtn_Click(object sender, RoutedEventArgs e)
        {
            TextRange tr = new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd);
            // This window is hidden rather than closed and is passed to the TransWindow along with
            // the full document text.
            this.Visibility = Visibility.Hidden;
            TransWindow transWindow = new TransWindow(this,tr.Text);
            transWindow.Show();
        }

        private void ReStt_Click(object sender, RoutedEventArgs e)
        {
            // A hidden loading label means no run is in progress, which keeps a second pair of
            // threads from starting. The counters and flag are reset so PostFile starts again from
            // audio000.
            if (this.loadingLabel.Visibility == Visibility.Hidden)
            {
                this.loadingLabel.Visibility = Visibility.Visible;
                FlowDocument flowDocument = this.richTextBox1.Document;
                flowDocument.Blocks.Clear();
                segmentIndex = 0;
                shownCount = 0;
                canRecognition = false;
                postThread = new Thread(PostFile);
                showThread = new Thread(ShowRichTextBox);
                postThread.Start();
                showThread.Start();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Both threads are started together, so a non-null postThread is taken to mean
            // showThread exists too.
            if (postThread != null)
            {
                postThread.Abort();
                postThread = null;
                showThread.Abort();
                showThread = null;
            }
            Environment.Exit(0);
            this.Close();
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
            backWindow.Show();
            this.Close();
            if (postThread != null)
            {
                postThread.Abort();
                postThread = null;
                showThread.Abort();
                showThread = null;
            }
        }

        private void PartMin_Click(object sender, RoutedEventArgs e)
        {

            this.WindowState = WindowState.Minimized;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            TextRange focusTextRange = new TextRange(this.richTextBox1.Document.ContentStart, this.richTextBox1.Document.ContentEnd);
            string str = focusTextRange.Text.Trim();
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            else
            {
                str = "    " + str;
                string[] tempFiles = System.IO.Directory.GetFiles(FilePath.TempPath);
                // Nothing is saved when the temp folder is empty.
                if (tempFiles.Length==0)
                {
                    return;
                }
                if (!Directory.Exists(FilePath.TextPath))
                {
                    Directory.CreateDirectory(FilePath.TextPath);
                }
                string TextFilePath = string.Empty;
                string fileName = InitialLanguage.GoogleTrans;
                // The last two characters of GoogleTrans follow a yyyyMMddHHmmss stamp. A value
                // ending in CN gives the 14-digit stamp followed by CN.txt, and TextWindow picks
                // its reader by whether the name contains CN.
                fileName = fileName.Substring(fileName.Length - 2);
                TextFilePath = FilePath.TextPath + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + fileName + ".txt";
                using (FileStream fs = new FileStream(TextFilePath, FileMode.Create, FileAccess.Write))
                {
                    // On .NET Framework, Encoding.Default is the system ANSI code page, and
                    // TextWindow reads CN files back with the same encoding.
                    byte[] bytecontent = Encoding.Default.GetBytes(str);
                    fs.Write(bytecontent, 0, bytecontent.Length);
                }
                MessageBox.Show("Successfully saved!");
            }
        }
    }
}
