/*
 * Holds the speech service credentials, the three service addresses and two shared runtime values:
 * the access token Token fetches and the wav segment path Stt reads.
 */
namespace DRABEVIK.Param
{
    public class BaiduParam
    {
        /// <summary>
        /// 百度应用的 API Key 与 Secret Key，使用前换成自己的
        /// </summary>
        public static string APIKey = "YOUR_API_KEY";
        public static string SecretKey = "YOUR_SECRET_KEY";
        //服务地址
        public static string TokenUrl = "https://aip.baidubce.com/oauth/2.0/token";
        public static string SttUrl = "http://vop.baidu.com/server_api";
        public static string TtsUrl = "http://tsn.baidu.com/text2audio";
        //访问令牌
        public static string APIAccessToken;
        //待识别的切段文件
        public static string APIRecord;
    }
}
