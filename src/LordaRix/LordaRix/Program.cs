using System;

namespace LordaRix
{
    static class Program
    {
        /// <summary>
        /// The support app starts LordaRix with one job, as a URL-style argument or as switches
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            new Parser().ParseArguments(args);
        }
    }
}
