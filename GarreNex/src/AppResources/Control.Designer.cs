namespace GarreNex.AppResources
{
    /// <summary>
    /// The Control resources (Control.resx): sizes of the screens' controls.
    /// </summary>
    internal class Control
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("GarreNex.AppResources.Control", typeof(Control).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
