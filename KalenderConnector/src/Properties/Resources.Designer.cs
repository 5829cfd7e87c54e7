namespace KalenderConnector.Properties
{
    /// <summary>
    /// Stark typisierte Ressourcenklasse zu Resources.resx: die Statusbilder des Dienstes.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("KalenderConnector.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap online => (global::System.Drawing.Bitmap)ResourceManager.GetObject("online");

        internal static global::System.Drawing.Bitmap offline => (global::System.Drawing.Bitmap)ResourceManager.GetObject("offline");

        internal static global::System.Drawing.Bitmap paused => (global::System.Drawing.Bitmap)ResourceManager.GetObject("paused");
    }
}
