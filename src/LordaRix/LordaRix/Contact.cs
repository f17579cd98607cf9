using System;
using System.Runtime.Serialization;

namespace LordaRix
{
    /// <summary>
    /// This class holds the contact form data
    /// </summary>
    [DataContract]
    [System.SerializableAttribute()]
    public class Contact
    {
        ///<summary>Gets or sets the firstName property</summary>
        private string _firstName;
        [DataMember]
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        ///<summary>Gets or sets the lastName property</summary>
        private string _lastName;
        [DataMember]
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        ///<summary>Gets or sets the phone property</summary>
        private string _phone;
        [DataMember]
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        ///<summary>Gets or sets the email property</summary>
        private string _email;
        [DataMember]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        ///<summary>Gets or sets the ProblemDesc property</summary>
        private string _problemDescription;
        [DataMember]
        public string ProblemDescription
        {
            get { return _problemDescription; }
            set { _problemDescription = value; }
        }

        ///<summary>Gets or sets the country property</summary>
        private string _country;
        [DataMember]
        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }

        ///<summary>Gets or sets the language property</summary>
        private string _Language;
        [DataMember]
        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        ///<summary>Gets or sets the city property</summary>
        private string _City;
        [DataMember]
        public string City
        {
            get { return _City; }
            set { _City = value; }
        }

        ///<summary>Gets or sets the primaryUse property</summary>
        private string _PrimaryUse;
        [DataMember]
        public string PrimaryUse
        {
            get { return _PrimaryUse; }
            set { _PrimaryUse = value; }
        }

        ///<summary>Gets or sets the company property</summary>
        private string _Company;
        [DataMember]
        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }
    }
}
