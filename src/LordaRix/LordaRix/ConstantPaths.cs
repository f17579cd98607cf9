using System.Windows;
namespace LordaRix
{
    /* This file contains the list of fully qualified paths used in HPSF */
    /// <summary>
    /// This class holds the fully qualified path names of all commonly used registry keys and directories
    /// </summary>
    public static class ConstantPaths
    {
        /* BEGIN - Registry Keys                                                            */
        /********************************************************************************************/
        public static string HP_HKLM
        {
            get
            {
                return Common.GetValidHPRegPath();
            }
        }
        public static string HP_HKCU
        {
            get
            {
                return Common.GetValidHPRegPath(true);
            }
        }
        public static string HPSA_HKLM
        {
            get
            {
                return HP_HKLM + "HPActiveSupport";
            }
        }
        public static string HPHC_HKLM
        { get { return HPSA_HKLM + @"\HPHC"; } }
        public static string HPSF_HKLM
        { get { return HPSA_HKLM + @"\HPSF"; } }
        public static string Contact_Option_HKLM
        { get { return HPSF_HKLM + @"\ContactOption"; } }

        //This property is responsible for holding the device specific registry path
        public static string Devices_HKLM
        { get { return HPSA_HKLM + @"\Devices"; } }
        public static string Devices_HKCU
        { get { return HP_HKCU + @"HPSF\Devices"; } }

        //This property is responsible for holding the warranty registry path
        public static string Warranty_HKLM
        { get { return HPSF_HKLM + @"\Warranty\"; } }

        public static string Targeting_HKLM
        { get { return HPSF_HKLM + @"\Targeting"; } }
        /* END - Registry Keys                                                              */
        /********************************************************************************************/

        /********************************************************************************************/
        /* BEGIN - File system locations                                                    */
        /********************************************************************************************/
        public static string HPPath
        {
            get
            {
                return Common.GetProgramFilesPath() + @"\IXVEVO";
            }
        }
        public static string MainAppPath
        {
            get
            {
                return Common.MainAppPath;
            }
        }
        public static string FrameworkPath
        {
            get
            {
                return Common.FrameworkPath;
            }
        }
        //This property is common across the framework and represents a shared location where device setup files are stored
        public static string ProgramDataPath
        {
            get
            {
                return Common.ProgramDataPath() + @"\IXVEVO";
            }
        }

        //This location is shared by all programs at the device level
        public static string Fwork_PrgramData
        {
            get
            {
                return ProgramDataPath + @"\IXVEVO Support Framework";
            }
        }
        //This location is where the Device setup files go
        public static string Device_ProgramData
        {
            get
            {
                return Fwork_PrgramData + @"\Devices\";
            }
        }

        /********************************************************************************************/
        /* END - File system locations                                                      */
        /********************************************************************************************/

        public static string Resources_MainApp
        {
            get
            {
                return MainAppPath + "Resources";
            }
        }

        public static string Modules_Framework
        {
            get
            {
                return FrameworkPath + "Modules";
            }
        }
    }
}
