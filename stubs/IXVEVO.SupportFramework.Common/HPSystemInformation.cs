// Stand-in for the support framework's system information: the host PC's product number, as the
// support app records it in the host's Devices key (value ProductNumber).
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace IXVEVO.SupportFramework.Common.SystemInformation
{
    public class HPSystemInformation
    {
        public string ProductNumber
        {
            get { return SharedCommon.ReadValue(Registry.LocalMachine, @"SOFTWARE\" + SharedCommon.Set64BitPath + @"Velvito-Calmelix\HPActiveSupport\Devices", "ProductNumber", string.Empty); }
        }
    }
}
