/*
 * Plain data with three text properties and no logic; each instance is one displayed row.
 */
namespace DRABEVIK.Param
{
    /// <summary>
    /// ListWindow 列表中的一行
    /// </summary>
    public class FileList
    {
        public string FileName { get; set; }

        public string dateStr { get; set; }

        public string RecordTime { get; set; }
    }
}
