/*
 * Groups a numeric customer id with a session token and a caller id, and is returned as
 * Credentials in GetProfileResponse.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class AccessCredentials {

        public AccessCredentials() {
        }

        /// <summary>
        /// customerId has no default, so a call with no arguments always binds to the parameterless
        /// constructor, which leaves CustomerId at 0.
        /// </summary>
        public AccessCredentials(int customerId, string sessionToken = null, string callerId = null) {
            CustomerId = customerId;
            SessionToken = sessionToken;
            CallerId = callerId;
        }
        
        [DataMemberAttribute(Name="CustomerId")]
        public int CustomerId {get; set;}
        
        [DataMemberAttribute(Name="SessionToken")]
        public string SessionToken {get; set;}
        
        [DataMemberAttribute(Name="CallerId")]
        public string CallerId {get; set;}
    }
}
