/*
 * Voice and volume that TTS sends as per and vol.
 */
namespace DRABEVIK.Param
{
    public class SetSound
    {
        //发音人，0 为女声
        public static string Person = "0";
        //音量，0-15
        public static int Volume = 5;
    }
}
