/*
 * Validity states a user document item can have, starting from Unknown.
 */
namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    public enum ItemValidity
    {
        Unknown,
        Invalid,
        Deep,
        Shallow,
    }
}
