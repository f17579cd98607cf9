namespace LordaRix.Actions
{
    class HPeService
    {
        /// <summary>
        /// Open the page registered for the eService
        /// </summary>
        public void LaunchEService()
        {
            new RegURL().OpenRegURL("hpeservice", Parser.serialNumber, "");
        }
    }
}
