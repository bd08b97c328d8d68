using System.Globalization;
using System.Resources;

namespace BrandInfoManaged
{
    /// <summary>
    /// The brand's strings (product and company name, the licence agreement in RTF), read from
    /// Resource1.resx.
    /// </summary>
    public class Resource1
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("BrandInfoManaged.Resource1", typeof(Resource1).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string ProductName
        {
            get { return resourceManager.GetString("ProductName", Culture); }
        }

        public static string CompanyName
        {
            get { return resourceManager.GetString("CompanyName", Culture); }
        }

        public static string UniveralLicense
        {
            get { return resourceManager.GetString("UniveralLicense", Culture); }
        }
    }
}
