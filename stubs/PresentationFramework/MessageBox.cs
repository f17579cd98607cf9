// Stand-in for WPF's MessageBox, for Mono, which has no WPF: prints the box's title and text on the
// standard output and answers OK. Only copied beside LordaRix.exe; the build compiles against the real
// reference assembly.
using System;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Exclamation = 48, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public sealed class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.WriteLine("MessageBox [" + icon + "] " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
