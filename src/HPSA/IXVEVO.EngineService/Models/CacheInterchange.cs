/*
 * Holds one set of session, locale, product, progress and state values, which SetCacheRequest
 * carries as CacheDetails. It has no logic: every value is a settable property whose DataMember
 * name equals the property name, and the two constructors differ only in whether values are
 * assigned at creation.
 */
using System.Runtime.Serialization;
   
namespace IXVEVO.ProfileService.Models {
    
    
    public class CacheInterchange {

        /// <summary>
        /// Leaves all seventeen properties at null. A call with no arguments binds here rather than
        /// to the all-optional constructor, because C# prefers the overload that omits no default
        /// parameters.
        /// </summary>
        public CacheInterchange() {
        }

        /// <summary>
        /// Every parameter is optional and is copied to its property without checks. Fourteen of
        /// them are strings, so swapping two positional arguments still compiles; named arguments
        /// avoid that.
        /// </summary>
        public CacheInterchange(string sessionId = null, string source = null, string context = null, string uUID = null, string countryCode = null, string languageCode = null, string operatingSystem = null, string productNumber = null, string pl = null, string version = null, string framework = null, string hpsa = null, System.Nullable<int> progress = null, System.Nullable<int> timeOut = null, string stateData = null, string pIData = null, System.Nullable<bool> append = null) {
            SessionId = sessionId;
            Source = source;
            Context = context;
            UUID = uUID;
            CountryCode = countryCode;
            LanguageCode = languageCode;
            OperatingSystem = operatingSystem;
            ProductNumber = productNumber;
            PL = pl;
            Version = version;
            Framework = framework;
            Hpsa = hpsa;
            Progress = progress;
            TimeOut = timeOut;
            StateData = stateData;
            PIData = pIData;
            Append = append;
        }
        
        [DataMemberAttribute(Name="SessionId")]
        public string SessionId {get; set;}
        
        [DataMemberAttribute(Name="Source")]
        public string Source {get; set;}

        [DataMemberAttribute(Name = "Context")]
        public string Context { get; set; }

        [DataMemberAttribute(Name = "UUID")]
        public string UUID { get; set; }

        [DataMemberAttribute(Name = "CountryCode")]
        public string CountryCode { get; set; }

        [DataMemberAttribute(Name = "LanguageCode")]
        public string LanguageCode { get; set; }

        [DataMemberAttribute(Name = "OperatingSystem")]
        public string OperatingSystem { get; set; }

        [DataMemberAttribute(Name = "ProductNumber")]
        public string ProductNumber { get; set; }

        [DataMemberAttribute(Name = "PL")]
        public string PL { get; set; }

        [DataMemberAttribute(Name = "Version")]
        public string Version { get; set; }

        [DataMemberAttribute(Name = "Framework")]
        public string Framework { get; set; }

        [DataMemberAttribute(Name = "Hpsa")]
        public string Hpsa { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays null and is kept apart from 0.
        /// </summary>
        [DataMemberAttribute(Name = "Progress")]
        public System.Nullable<int> Progress { get; set; }

        [DataMemberAttribute(Name = "TimeOut")]
        public System.Nullable<int> TimeOut { get; set; }

        [DataMemberAttribute(Name = "StateData")]
        public string StateData { get; set; }

        [DataMemberAttribute(Name = "PIData")]
        public string PIData { get; set; }
        
        /// <summary>
        /// Nullable, so null, false and true are three separate states.
        /// </summary>
        [DataMemberAttribute(Name="Append")]
        public System.Nullable<bool> Append {get; set;}
    }
}
