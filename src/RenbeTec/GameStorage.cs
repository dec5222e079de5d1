/*
 * Opens the isolated storage file scoped to the current user, application domain and assembly,
 * with null evidence types.
 */
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace RenbeTec
{
    public static class GameStorage
    {
        public static IsolatedStorageFile GetStore()
        {
            return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly, null, null);
        }
    }
}
