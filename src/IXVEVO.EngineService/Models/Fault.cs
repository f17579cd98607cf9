/*
 * Describes one error entry, the element type of the FaultItemList carried by both
 * GetProfileResponse and SetCacheResponse.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class Fault {

        public Fault() {
        }

        /// <summary>
        /// All five values are optional strings copied as given. ReturnCode is also a string, so
        /// numeric codes must be compared as text.
        /// </summary>
        public Fault(string origin = null, string returnCode = null, string statusText = null, string debugMessage = null, string debugStackTrace = null) {
            Origin = origin;
            ReturnCode = returnCode;
            StatusText = statusText;
            DebugMessage = debugMessage;
            DebugStackTrace = debugStackTrace;
        }
        
        [DataMemberAttribute(Name="Origin")]
        public string Origin {get; set;}
        
        [DataMemberAttribute(Name="ReturnCode")]
        public string ReturnCode {get; set;}
        
        [DataMemberAttribute(Name="StatusText")]
        public string StatusText {get; set;}

        [DataMemberAttribute(Name = "DebugMessage")]
        public string DebugMessage { get; set; }

        [DataMemberAttribute(Name = "DebugStackTrace")]
        public string DebugStackTrace { get; set; }
    }
}
