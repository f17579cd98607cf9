using System.Windows;

namespace LordaRix.Utilities
{
    static class ErrorWindow
    {
        /// <summary>
        /// HPSA 7 registers no page per action: its jobs go through the redirector
        /// </summary>
        public static bool isHPSA7 = Common.GetHPSAMajorVersion == 7;

        /// <summary>
        /// Tell the user that the requested content is not available
        /// </summary>
        public static void SetErrorWindow()
        {
            MessageBox.Show("The requested content is not available at this time. Please try again later.", "LordaRix", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
