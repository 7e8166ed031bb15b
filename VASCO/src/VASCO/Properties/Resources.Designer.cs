namespace VASCO.Properties {
    /// <summary>
    ///   The ribbon's images, each a PNG in Resources/ embedded as VASCO.Resources.&lt;name&gt;.png
    ///   (what Resources.resx and its generated class give a VSTO project).
    /// </summary>
    internal class Resources {

        internal Resources() {
        }

        private static System.Drawing.Bitmap GetImage(string name) {
            return new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("VASCO.Resources." + name + ".png"));
        }

        internal static System.Drawing.Bitmap ActivityGrid_100 => GetImage("ActivityGrid_100");
        internal static System.Drawing.Bitmap Edit_Property_100 => GetImage("Edit_Property_100");
        internal static System.Drawing.Bitmap NewDocument => GetImage("NewDocument");
        internal static System.Drawing.Bitmap about => GetImage("about");
        internal static System.Drawing.Bitmap addConnection => GetImage("addConnection");
        internal static System.Drawing.Bitmap addParallelBuffer => GetImage("addParallelBuffer");
        internal static System.Drawing.Bitmap addParallelInventory => GetImage("addParallelInventory");
        internal static System.Drawing.Bitmap addParallelProcess => GetImage("addParallelProcess");
        internal static System.Drawing.Bitmap addParallelSupermarket => GetImage("addParallelSupermarket");
        internal static System.Drawing.Bitmap addSerialBuffer => GetImage("addSerialBuffer");
        internal static System.Drawing.Bitmap addSerialInventory => GetImage("addSerialInventory");
        internal static System.Drawing.Bitmap addSerialProcess => GetImage("addSerialProcess");
        internal static System.Drawing.Bitmap addSerialSupermarket => GetImage("addSerialSupermarket");
        internal static System.Drawing.Bitmap buffer => GetImage("buffer");
        internal static System.Drawing.Bitmap calculationOff => GetImage("calculationOff");
        internal static System.Drawing.Bitmap calculationOn => GetImage("calculationOn");
        internal static System.Drawing.Bitmap debugGraph => GetImage("debugGraph");
        internal static System.Drawing.Bitmap export => GetImage("export");
        internal static System.Drawing.Bitmap giraffe_long => GetImage("giraffe_long");
        internal static System.Drawing.Bitmap giraffe_short => GetImage("giraffe_short");
        internal static System.Drawing.Bitmap import => GetImage("import");
        internal static System.Drawing.Bitmap inventory => GetImage("inventory");
        internal static System.Drawing.Bitmap pluginManager => GetImage("pluginManager");
        internal static System.Drawing.Bitmap properties => GetImage("properties");
        internal static System.Drawing.Bitmap supermarket => GetImage("supermarket");
        internal static System.Drawing.Bitmap zebra => GetImage("zebra");
    }
}
