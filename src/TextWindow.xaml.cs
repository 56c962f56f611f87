/*
 * Loads one saved text file from the text folder into a RichTextBox as a single paragraph. It
 * returns to the ListWindow that opened it by making that window visible again.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using DRABEVIK.Param;

namespace DRABEVIK
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {
        private ListWindow backWindow;
        public TextWindow(ListWindow backWindow, string path)
        {
            InitializeComponent();
            this.backWindow = backWindow;
            FileName.Content = path;
            string sttResult = string.Empty;
            // Names containing CN are read with Encoding.Default, the encoding STTWindow saves
            // with. Other names go through File.ReadAllText, which honours a byte order mark and
            // otherwise reads UTF-8.
            if (path.Contains("CN"))
            {
                using (StreamReader sr = new StreamReader(FilePath.TextPath + "\\" + path, Encoding.Default))
                {
                    sttResult = sr.ReadToEnd();
                }
            }
            else
            {
                sttResult = File.ReadAllText(FilePath.TextPath + "\\" + path);
            }
            FlowDocument document = new FlowDocument();
            Paragraph paragraph = new Paragraph();
            // The whole text goes into one Run in one Paragraph, so the file's line breaks stay
            // inside that single paragraph.
            Run run = new Run(sttResult);
            paragraph.Inlines.Add(run);
            document.Blocks.Add(paragraph);
            richTextBox.Document = document;
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, including the hidden ListWindow.
            Environment.Exit(Environment.ExitCode);
        }

        private void PartMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // The ListWindow was only hidden when this window opened, so making it visible
            // restores the same list.
            backWindow.Visibility = Visibility.Visible;
            this.Close();
        }
    }
}
