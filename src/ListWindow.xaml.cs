/*
 * Lists the .txt files in the text folder as rows of a ListView. The user can delete a file after
 * confirming or open it in a TextWindow by double-clicking. Window_Loaded fills textFiles once and
 * makes it the DataContext. Delete_Click and the double-click handler both read the FileList bound
 * to a row, and the disk path is rebuilt from TextPath plus that row's file name. Opening a file
 * hides this window, and the TextWindow makes it visible again.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DRABEVIK.Param;
namespace DRABEVIK
{
    public class ModelFile
    {
        public string FileName { get; set; }

        public string AuthorName { get; set; }

        public string UpTime { get; set; }
    }
    /// <summary>
    /// Interaction logic for ListWindow.xaml
    /// </summary>
    public partial class ListWindow : Window
    {
        public ObservableCollection<ModelFile> CollectionModelFile = new ObservableCollection<ModelFile>();
        /// <summary>
        /// Rows shown by the ListView. Window_Loaded fills it, and Delete_Click removes an item
        /// here to take its row off the list.
        /// </summary>
        public ObservableCollection<FileList> textFiles = new ObservableCollection<FileList>();

        /// <summary>
        /// The MainWindow that BackBtn_Click shows again.
        /// </summary>
        private MainWindow backWindow;


        public ListWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            backWindow = mainWindow;
            Console.WriteLine("99999");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Creating the folder first lets the GetFiles call below run on a first start instead
            // of throwing DirectoryNotFoundException.
            if (!Directory.Exists(FilePath.TextPath))
            {
                Directory.CreateDirectory(FilePath.TextPath);
            }
            string[] textFilePaths = System.IO.Directory.GetFiles(FilePath.TextPath);
            if (textFilePaths.Length > 0)
            {
                for (int n = 0; n < textFilePaths.Length; n++)
                {
                    FileList filelist = new FileList();
                    // The name is the text after the last backslash. For C:\data\text\a.txt,
                    // LastIndexOf gives 12, so the name starts at 13 and is a.txt. With no
                    // backslash, -1 + 1 gives 0 and the whole path is kept.
                    int EndNameIndex = textFilePaths[n].LastIndexOf("\\") + 1;
                    filelist.FileName = textFilePaths[n].Substring(EndNameIndex, textFilePaths[n].Length - EndNameIndex);
                    FileInfo fileInfo = new FileInfo(textFilePaths[n]);
                    // The same last-write time in two formats: a sortable day in dateStr and
                    // month, day, year with clock time in RecordTime.
                    filelist.dateStr = fileInfo.LastWriteTime.ToString("yyyy-MM-dd");
                    filelist.RecordTime = fileInfo.LastWriteTime.ToString("MM d,yyyy HH:mm:ss");
                    // Only names ending in .txt, in any letter case, are added. A FileList is
                    // still built for other files but then dropped.
                    if (textFilePaths[n].EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))
                    {
                        textFiles.Add(filelist);
                    }
                }
                // DataContext is set only when the folder holds at least one file.
                this.DataContext = textFiles;
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The clicked button's DataContext is the row's FileList, which supplies the name to
            // delete.
            FileList fileList = button.DataContext as FileList;
            string filepath = FilePath.TextPath + "\\" + fileList.FileName;
            var res = MessageBox.Show("Are you sure to delete this file？", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
                // The row is removed even when the file was already gone from disk.
                textFiles.Remove(fileList);
                ListView.Items.Refresh();
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(FilePath.TextPath))
            {
                Directory.CreateDirectory(FilePath.TextPath);
            }
            // Starting a process on a folder path opens it in the system's file browser.
            System.Diagnostics.Process.Start(FilePath.TextPath);
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            backWindow.Show();
            this.Close();
        }

        //关闭
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, not just this window.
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
                // DragMove lets the window be dragged from any point while the left button is
                // held.
                this.DragMove();
            }
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when the double-click lands where no row is selected, and the
            // check below handles that case.
            FileList fileList = ListView.SelectedItem as FileList;
            Console.WriteLine("FileName = {0}", fileList != null ? fileList.FileName : null);
            if (fileList != null)
            {
                // The TextWindow receives this window so its back button can make it visible
                // again. This window is hidden rather than closed, which keeps textFiles and the
                // list as they are.
                TextWindow textWindow = new TextWindow(this, fileList.FileName);
                //文件转写
                textWindow.Title = fileList.FileName;
                textWindow.Show();
                this.Visibility = Visibility.Hidden;
            }
        }
    }
}
