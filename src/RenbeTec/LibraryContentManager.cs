/*
 * Keeps one static ContentManager rooted at "Content". A call with a service provider other than
 * the cached manager's discards the cache and builds a new one.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace RenbeTec
{
    public class LibraryContentManager
    {
        private static ContentManager _instance;

        public static ContentManager GetInstance(IServiceProvider service)
        {
            if (_instance == null || _instance.ServiceProvider != service)
            {
                _instance = new ContentManager(service);
                _instance.RootDirectory = "Content";
            }

            return _instance;
        }
    }
}
