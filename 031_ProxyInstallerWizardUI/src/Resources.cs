using System.Drawing;
using System.Resources;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The wizard's own texts (Resources.resx) and images.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("ProxyInstallerWizardUI.Resources", typeof(Resources).Assembly);

        internal static string ErrorDbNotEmpty => resourceManager.GetString("ErrorDbNotEmpty");

        /// <summary>
        /// {0} is the product name.
        /// </summary>
        internal static string ErrorInvalidFarmDb => resourceManager.GetString("ErrorInvalidFarmDb");

        /// <summary>
        /// A 12 by 12 red cross, the delete button of a list row.
        /// </summary>
        internal static Bitmap Cancel_12x
        {
            get
            {
                Bitmap image = new Bitmap(12, 12);
                using (Graphics graphics = Graphics.FromImage(image))
                using (Pen pen = new Pen(Color.Firebrick, 2))
                {
                    graphics.DrawLine(pen, 2, 2, 9, 9);
                    graphics.DrawLine(pen, 9, 2, 2, 9);
                }
                return image;
            }
        }
    }
}
