/*
 * Shared recognition settings; Stt parses Dev_pid as an integer model id for each request.
 */
namespace DRABEVIK.Param
{
    public class InitialLanguage
    {
        //识别语言模型，如 1537 普通话
        public static string Dev_pid;
        //识别语言名称
        public static string RecognitionLanguage;
        //翻译源语言代码，如 cmn-Hans-CN
        public static string GoogleTrans;
    }
}
