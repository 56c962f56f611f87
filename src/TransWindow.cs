/*
 * Translates recognized text passed in from STTWindow and lets the user save the translation. The
 * constructor shows the original text. Window_Loaded strips line breaks and, for non-empty text,
 * starts Subsection on a thread, which splits the text into 180-character pieces and calls
 * GetTransResult for each in order. GetTransResult posts the piece in otext, appends the returned
 * Msg to textstr, and calls ShowResult to rebuild transRich on the UI thread. Because these share
 * otext, rtext and textstr, pieces are handled one at a time on that single thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net;
using System.Threading;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRABEVIK.Param;

namespace DRABEVIK
{
    /// <summary>
    /// TransWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransWindow : Window
    {
        private STTWindow sTTWindow;
        private string str;
        private Thread th = null;
        private string otext = string.Empty;
        private string rtext = string.Empty;
        private string textstr = string.Empty;
        
        public TransWindow(STTWindow sTTWindow,string str)
        {
            InitializeComponent();
            this.sTTWindow = sTTWindow;
            // The field keeps the text as given. The next line cleans only the parameter used for
            // display; Window_Loaded cleans the field.
            this.str = str;
            str = str.Replace("\n", "").Replace("\r", "");
            FlowDocument flowDocument = new FlowDocument(new Paragraph(new Run("Original：\n"+str))) { LineHeight = 30 };
            originalRich .Document = flowDocument;
        }
        //翻译
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            str = str.Replace("\n", "").Replace("\r", "");
            str = str.Trim();
            if (string.IsNullOrEmpty(str))
            {
                // Invoke called from the UI thread runs the delegate at once.
                transRich.Dispatcher.Invoke(new Action(delegate
                {
                    FlowDocument fl = new FlowDocument(new Paragraph(new Run("Translation：\n    Translation error！")))
                    { LineHeight = 30 };
                    transRich.Document = fl;
                }));
                return;
            }
            th = new Thread(new ThreadStart(Subsection));
            th.Start();
        }
        //分段处理文字
        private void Subsection()
        {
            int x = 0;
            // Text of up to 180 characters goes out in a single request.
            if(str.Length <= 180)
            {
                otext = str;
                GetTransResult();
                return;
            }
            //文本分割成段
            int m = (int)Math.Ceiling(str.Length / 180.0);
            for (; x < m - 1; x++)
            {
                otext = str.Substring(x * 180, 180);
                GetTransResult();
            }
            //最后一段部分
            otext = str.Substring(x * 180, str.Length - x * 180);
            GetTransResult();
        }

        //请求翻译结果
        private void GetTransResult()
        {
            string rsp = string.Empty;
            // The source language comes from InitialLanguage.GoogleTrans, set on the main window;
            // the target comes from TransLanguage.TraLanguage.
            string api = "http://translate.example/Translate/Handler.ashx?action=getTransRes&sign=YOUR_SIGN&time=1514425625&slang="+InitialLanguage.GoogleTrans+"&alang="+TransLanguage.TraLanguage;
            Console.WriteLine("{0}",api);
            HttpWebRequest request = WebRequest.Create(api) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 30000;
            try
            {
                StringBuilder builder = new StringBuilder();
                // The body is "&text=" plus the piece escaped by Uri.EscapeDataString, so
                // characters such as & or = in the text stay inside the field.
                builder.Append("&");
                builder.AppendFormat("text={0}", Uri.EscapeDataString(otext));
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                request.ContentLength = data.Length;
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
            }
            catch (Exception ex)
            {
                // A failure while sending is only logged; GetResponse below then reports the
                // error.
                Console.WriteLine("{0}",ex.Message);
            }
            HttpWebResponse res = null;
            try
            {
                res = request.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}",ex.Message);
                // A failed response replaces everything gathered so far. Subsection still goes on
                // with the next piece.
                textstr = "Request timeout,please try again!";
                ShowResult();
                return;
            }
            using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                rsp = reader.ReadToEnd();
            }
            try
            {
                JObject tranRes = (JObject)JsonConvert.DeserializeObject(rsp);
                // The reply must be a JSON object with a Msg field.
                rtext = tranRes["Msg"].ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
                // An answer without Msg replaces the shown text, as a failed response does.
                textstr = "Translation error！";
                ShowResult();
                return;
            }
            Console.WriteLine(">>>{0}", rtext);
            // Pieces are joined with no separator, matching how the text was cut.
            textstr += rtext;
            ShowResult();
        }

        //显示翻译结果
        private void ShowResult()
        {
            Console.WriteLine("---{0}", textstr);
            // ShowResult is called from the worker thread, so the document is built through the
            // dispatcher.
            transRich.Dispatcher.Invoke(new Action(delegate
                {
                    FlowDocument fl = new FlowDocument(new Paragraph(new Run("Translation：\n    "+textstr)))
                    { LineHeight = 30};
                    transRich.Document = fl;
                }));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Aborting stops pending translation requests before the process exits.
            if (th != null)
            {
                th.Abort();
                th = null;
            }
            Environment.Exit(0);
            Close();
            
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
            Close();
            sTTWindow.Show();
            if (th != null)
            {
                // Aborting after the window closes stops later pieces from updating this window.
                th.Abort();
                th = null;
            }
        }

        private void PartMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textstr))
            {
                return;
            }
            //字符处理
            TextRange textRange = new TextRange(transRich.Document.ContentStart, transRich.Document.ContentEnd);
            // Drops the first 12 characters, the "Translation：" label, then removes line breaks
            // and the indent before adding a four-space indent back.
            string str = textRange.Text.Substring(12, textRange.Text.Length - 12);
            str = str.Replace("\n", "");
            str = str.Trim();
            str = "    " + str;
            if (!Directory.Exists(FilePath.TextPath))
            {
                Directory.CreateDirectory(FilePath.TextPath);
            }
            string lang = TransLanguage.TraLanguage;
            // Uses the last two characters of the target code as a file-name suffix, so "en-US"
            // gives "US". A code shorter than two characters throws.
            lang = lang.Substring(lang.Length - 2);
            // Files are named TransLate + yyyyMMddHHmmss + suffix + .txt, so two saves in the same
            // second share a name.
            string textFilePath = FilePath.TextPath+"\\TransLate"+DateTime.Now.ToString("yyyyMMddHHmmss")+lang+".txt";
            //汉字文件存为TXT文本
            if (lang.Contains("CN"))
            {
                // For CN targets the writer appends with Encoding.UTF8, which writes a byte-order
                // mark to a new file. Other targets use StreamWriter's default UTF-8 without one
                // and overwrite.
                using (StreamWriter sw = new StreamWriter(textFilePath, true, Encoding.UTF8))
                {
                    sw.WriteLine(str);
                    sw.Close();
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(textFilePath))
                {
                    sw.WriteLine(str);
                    sw.Close();
                }
            }
            MessageBox.Show("Successfully saved!");
        }
    }
}
