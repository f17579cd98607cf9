namespace LordaRix
{
    /// <summary>
    /// One battery or storage health event kept in Events.json
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Every field is a string, the date and index included; nothing here parses or checks
        /// them.
        /// </summary>
        public string Category { get; set; }
        public string Value { get; set; }
        public string EventDate { get; set; }
        public string ErrorId { get; set; }
        public string FailureId { get; set; }
        public string ComponentSN { get; set; }
        public string Index { get; set; }
        public string Data { get; set; }
    }
}
