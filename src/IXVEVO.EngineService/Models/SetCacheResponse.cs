/*
 * Reports its outcome only through FaultItemList, which stays null unless a list is passed in or
 * assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class SetCacheResponse {

        public SetCacheResponse() {
        }

        public SetCacheResponse(IList<Fault> faultItemList = null) {
            FaultItemList = faultItemList;
        }
        
        [DataMemberAttribute(Name="FaultItemList")]
        public IList<Fault> FaultItemList {get; set;}
    }
}
