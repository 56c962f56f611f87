/*
 * Static translation target code and display name, shared across the program.
 */
namespace DRABEVIK.Param
{
    public class TransLanguage
    {
        //翻译目标语言代码
        public static string TraLanguage;
        //翻译目标语言名称
        public static string TraLanguageName;
    }
}
