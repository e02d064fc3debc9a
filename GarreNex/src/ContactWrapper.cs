/*
 * Copies a Lync contact's display name, first and last names and URI into properties, and keeps
 * the contact itself.
 */
using Microsoft.Lync.Model;

namespace GarreNex
{
    /// <summary>
    /// A Skype for Business contact as the directory and registration lists show it.
    /// </summary>
    public class ContactWrapper
    {
        public ContactWrapper(Microsoft.Lync.Model.Contact contact)
        {
            Contact = contact;
            DisplayName = (string)contact.GetContactInformation(ContactInformationType.DisplayName);
            // Joined with a space and trimmed, so a missing first name gives "Smith" and not "
            // Smith"; null parts concatenate as empty.
            FullName = ((string)contact.GetContactInformation(ContactInformationType.FirstName) + " " +
                        (string)contact.GetContactInformation(ContactInformationType.LastName)).Trim();
            SipAddress = contact.Uri;
        }

        public Microsoft.Lync.Model.Contact Contact { get; private set; }
        public string DisplayName { get; private set; }
        public string FullName { get; private set; }
        public string SipAddress { get; set; }
    }
}
