using System.Runtime.InteropServices;

namespace DRABEVIK.Tool
{
    class Internet
    {
        /// <summary>
        /// 网络连接状态
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);
        /// <summary>
        /// 判断计算机网络是否联网
        /// </summary>     
        public static bool IsConnectInternet()
        {
            int Description = 0;
            // Only the connected flag is returned. The connection-type description is not read
            // back.
            return InternetGetConnectedState(Description, 0);
        }
    }
}
