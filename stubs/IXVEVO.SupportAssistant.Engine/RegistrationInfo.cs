// Stand-in for the support app's engine: the registration the user filled in, as the support app saves it
// for the user under HKCU\SOFTWARE\Velvito-Calmelix\HPSF\Registration (one string value per field).
using Microsoft.Win32;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    public class RegistrationInfo
    {
        private const string RegistrationKey = @"SOFTWARE\Velvito-Calmelix\HPSF\Registration";

        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Phone { get; private set; }
        public string Email { get; private set; }
        public string ProblemDescription { get; private set; }
        public string CountryName { get; private set; }

        /// <summary>The saved registration, or null when the user has none.</summary>
        public static RegistrationInfo Load()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistrationKey))
            {
                if (key == null)
                {
                    return null;
                }
                return new RegistrationInfo
                {
                    FirstName = key.GetValue("FirstName") as string,
                    LastName = key.GetValue("LastName") as string,
                    Phone = key.GetValue("Phone") as string,
                    Email = key.GetValue("Email") as string,
                    ProblemDescription = key.GetValue("ProblemDescription") as string,
                    CountryName = key.GetValue("CountryName") as string
                };
            }
        }
    }
}
