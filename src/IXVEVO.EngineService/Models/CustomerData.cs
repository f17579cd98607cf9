/*
 * Carries a customer's contact and preference fields as plain strings, and is the base that
 * CustomerProfile extends with login fields.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class CustomerData {

        /// <summary>
        /// Leaves all nine properties null. CustomerProfile's parameterless constructor calls this
        /// one implicitly.
        /// </summary>
        public CustomerData() {
        }

        /// <summary>
        /// Assigns each argument to its property with no validation. All nine are strings, so the
        /// base(...) call in CustomerProfile must keep this order, or values land in the wrong
        /// fields without a compile error.
        /// </summary>
        public CustomerData(string country = null, string firstName = null, string lastName = null, string language = null, string emailConsent = null, string primaryUse = null, string emailAddress = null, string city = null, string companyName = null) {
            Country = country;
            FirstName = firstName;
            LastName = lastName;
            Language = language;
            EmailConsent = emailConsent;
            PrimaryUse = primaryUse;
            EmailAddress = emailAddress;
            City = city;
            CompanyName = companyName;
        }
        
        [DataMemberAttribute(Name="Country")]
        public string Country {get; set;}
        
        [DataMemberAttribute(Name="FirstName")]
        public string FirstName {get; set;}
        
        [DataMemberAttribute(Name="LastName")]
        public string LastName {get; set;}
        
        [DataMemberAttribute(Name="Language")]
        public string Language {get; set;}
        
        /// <summary>
        /// Typed as a string, not a bool, and its value is not checked here.
        /// </summary>
        [DataMemberAttribute(Name="EmailConsent")]
        public string EmailConsent {get; set;}
        
        [DataMemberAttribute(Name="PrimaryUse")]
        public string PrimaryUse {get; set;}
        
        [DataMemberAttribute(Name="EmailAddress")]
        public string EmailAddress {get; set;}
        
        [DataMemberAttribute(Name="City")]
        public string City {get; set;}
        
        [DataMemberAttribute(Name="CompanyName")]
        public string CompanyName {get; set;}
    }
}
