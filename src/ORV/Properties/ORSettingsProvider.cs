/*
 * Passes the Settings class's full type name and an ORV.config path in the product's
 * application-data folder to the base provider.
 */
namespace ORV.Properties
{
    internal class ORSettingsProvider : BrineLia.CustomSettingsProvider
    {
        public ORSettingsProvider()
            : base(typeof(Settings).FullName, System.IO.Path.Combine(ProductPathInfo.ProductPathInfo.ProductApplicationDataPath, "ORV.config"))
        {
        }
    }
}
