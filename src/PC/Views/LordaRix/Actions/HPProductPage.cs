using LordaRix.Utilities;

namespace LordaRix.Actions
{
    static class HPProductPage
    {
        /// <summary>
        /// HPSA 7: open the product page through the redirector
        /// </summary>
        public static void LaunchProductPage()
        {
            ProcessLauncherHelper.LaunchRedirector("hpproductpage");
        }
    }
}
