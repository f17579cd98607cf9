/*
 * Wraps a single CacheInterchange as CacheDetails, the only value this request carries.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class SetCacheRequest {

        public SetCacheRequest() {
        }

        public SetCacheRequest(CacheInterchange cacheDetails = null) {
            CacheDetails = cacheDetails;
        }
        
        [DataMemberAttribute(Name="CacheDetails")]
        public CacheInterchange CacheDetails {get; set;}
    }
}
