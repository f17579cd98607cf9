/*
 * Returns the result of a profile lookup: the credentials, the CustomerProfile found and any
 * faults, each of which may be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class GetProfileResponse {

        public GetProfileResponse() {
        }

        /// <summary>
        /// Each argument defaults to null, so a response can carry faults without a profile or the
        /// reverse, and nothing enforces that either is set.
        /// </summary>
        public GetProfileResponse(AccessCredentials credentials = null, CustomerProfile customerProfileObject = null, IList<Fault> faultItemList = null) {
            Credentials = credentials;
            CustomerProfileObject = customerProfileObject;
            FaultItemList = faultItemList;
        }
        
        [DataMemberAttribute(Name="Credentials")]
        public AccessCredentials Credentials {get; set;}
        
        [DataMemberAttribute(Name="CustomerProfileObject")]
        public CustomerProfile CustomerProfileObject {get; set;}
        
        [DataMemberAttribute(Name="FaultItemList")]
        public IList<Fault> FaultItemList {get; set;}
    }
}
