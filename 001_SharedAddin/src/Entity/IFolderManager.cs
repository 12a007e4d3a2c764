/*
 * Contract for reaching Outlook folders by default type, in one store by id or as all such
 * folders, and matching a mail item; the ref parameter lets an implementation hand back another
 * item.
 */
using Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Entity
{
    public interface IFolderManager
    {
        bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder, string pStoreId, string pPackageGuid);
        MAPIFolder GetFolderFromStore(OlDefaultFolders pDefaultFolder, string pStoreId);
        MAPIFolder[] GetAllFoldersOfType(OlDefaultFolders pDefaultFolder);
    }
}
