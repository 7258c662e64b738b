using System;
using System.IO;
using System.Media;

namespace EZMisc
{
    /// <summary>Plays a wave file (the winmm PlaySound call of the program); does nothing where the machine cannot.</summary>
    public class WSounds
    {
        public static bool PlaySound(string sFileName, IntPtr hModule, int iFlags)
        {
            try
            {
                string sPath = sFileName.Replace('\\', Path.DirectorySeparatorChar);
                if (!File.Exists(sPath)) return false;
                using (SoundPlayer Player = new SoundPlayer(sPath))
                {
                    Player.Play();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
