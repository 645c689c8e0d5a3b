// Stands in for the Exchange Web Services managed API's items and contacts, with only what
// brarenia.ObjectSync's Exchange.cs calls. Each is read from an element of a FindItems answer
// (wire format in ExchangeService.cs): <contact> becomes a Contact, any other element (a contact
// group) a plain Item.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    /// <summary>
    /// Only six keys exist here, while the EWS enum has more, such as MobilePhone and HomePhone. A
    /// contact attribute named after one of those keys matches no key, so it fills nothing.
    /// </summary>
    public enum PhoneNumberKey { BusinessFax, BusinessPhone, CompanyMainPhone, HomeFax, OtherFax, PrimaryPhone }

    public enum PhysicalAddressIndex { None, Business, Home, Other }

    public class EmailAddress
    {
        public string Address { get; }

        internal EmailAddress(string address)
        {
            Address = address;
        }
    }

    public class EmailAddressDictionary : Dictionary<EmailAddressKey, EmailAddress> { }

    public class PhoneNumberDictionary : Dictionary<PhoneNumberKey, string> { }

    public class ItemId
    {
        public string UniqueId { get; }

        internal ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }
    }

    public class Item
    {
        public ItemId Id { get; }

        internal Item(XElement element)
        {
            Id = new ItemId((string)element.Attribute("id"));
        }
    }

    public class Contact : Item
    {
        /// <summary>
        /// These properties are read-only here and filled only from the answer's attributes, unlike
        /// the EWS Contact, whose properties can be set and saved.
        /// </summary>
        public string DisplayName { get; }
        public string CompanyName { get; }
        public string Department { get; }
        public string GivenName { get; }
        public string Surname { get; }
        public EmailAddressDictionary EmailAddresses { get; } = new EmailAddressDictionary();
        public PhoneNumberDictionary PhoneNumbers { get; } = new PhoneNumberDictionary();
        public PhysicalAddressIndex? PostalAddressIndex { get; }

        internal Contact(XElement element) : base(element)
        {
            DisplayName = (string)element.Attribute("DisplayName");
            CompanyName = (string)element.Attribute("CompanyName");
            Department = (string)element.Attribute("Department");
            GivenName = (string)element.Attribute("GivenName");
            Surname = (string)element.Attribute("Surname");
            foreach (var attribute in element.Attributes())
            {
                EmailAddressKey emailKey;
                PhoneNumberKey phoneKey;
                PhysicalAddressIndex index;
                if (Enum.TryParse(attribute.Name.LocalName, out emailKey))
                    EmailAddresses[emailKey] = new EmailAddress(attribute.Value);
                else if (Enum.TryParse(attribute.Name.LocalName, out phoneKey))
                    PhoneNumbers[phoneKey] = attribute.Value;
                else if (attribute.Name == "PostalAddressIndex" && Enum.TryParse(attribute.Value, out index))
                    PostalAddressIndex = index;
            }
        }
    }
}
