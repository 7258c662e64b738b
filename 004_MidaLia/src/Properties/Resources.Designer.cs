namespace MidaLia.Properties
{
    /// <summary>The program's images (MidaLia.Properties.Resources.resources, from Resources.resx): the main window's contact, help and exit buttons and the language flags of its menu.</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("MidaLia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ContactUs
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ContactUs"); }
        }

        internal static global::System.Drawing.Bitmap btHelp2
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("btHelp2"); }
        }

        internal static global::System.Drawing.Bitmap X
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("X"); }
        }

        internal static global::System.Drawing.Bitmap Lng_0
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Lng_0"); }
        }

        internal static global::System.Drawing.Bitmap Lng_1
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Lng_1"); }
        }

        internal static global::System.Drawing.Bitmap flag_2
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("flag_2"); }
        }
    }
}
