/*
 * Contract that reads a display name and email address from an Outlook AddressEntry.
 */
using Microsoft.Office.Interop.Outlook;
namespace SharedAddin.Entity
{
    public interface IRecipientInfo
    {
        string GetDisplayName(AddressEntry pAddressEntry);
        string GetEmailAddress(AddressEntry pAddressEntry);
    }
}
