/*
 * Extends CustomerData with a user name and a password, so a profile carries login fields plus
 * every contact field.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class CustomerProfile : CustomerData {

        /// <summary>
        /// Runs CustomerData's parameterless constructor, so all eleven properties start null.
        /// </summary>
        public CustomerProfile() {
        }

        /// <summary>
        /// Password and userName come first, and the nine remaining arguments are forwarded in
        /// CustomerData's own parameter order.
        /// </summary>
        public CustomerProfile(string password = null, string userName = null, string country = null, string firstName = null, string lastName = null, string language = null, string emailConsent = null, string primaryUse = null, string emailAddress = null, string city = null, string companyName = null)
            : base(country, firstName, lastName, language, emailConsent, primaryUse, emailAddress, city, companyName) {
            Password = password;
            UserName = userName;
        }
        
        [DataMemberAttribute(Name="Password")]
        public string Password {get; set;}
        
        [DataMemberAttribute(Name="UserName")]
        public string UserName {get; set;}
    }
}
