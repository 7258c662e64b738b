namespace GarbeZa.Properties
{
    /// <summary>The part's images (GarbeZa.Properties.Resources.resources, from Resources.resx): the touch-screen buttons' backgrounds and the coins and notes of the cash calculator.</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("GarbeZa.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap btLongGray
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("btLongGray"); }
        }

        internal static global::System.Drawing.Bitmap btTouchSmall
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("btTouchSmall"); }
        }

        internal static global::System.Drawing.Bitmap Main_Bk
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Main_Bk"); }
        }

        internal static global::System.Drawing.Bitmap _1INS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_1INS"); }
        }

        internal static global::System.Drawing.Bitmap _2NIS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_2NIS"); }
        }

        internal static global::System.Drawing.Bitmap _5INS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_5INS"); }
        }

        internal static global::System.Drawing.Bitmap _10INS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_10INS"); }
        }

        internal static global::System.Drawing.Bitmap _20NIS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_20NIS"); }
        }

        internal static global::System.Drawing.Bitmap _50NIS2
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_50NIS2"); }
        }

        internal static global::System.Drawing.Bitmap _100NIS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_100NIS"); }
        }

        internal static global::System.Drawing.Bitmap _200NIS
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_200NIS"); }
        }
    }
}
