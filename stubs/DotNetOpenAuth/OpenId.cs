// Stand-in for DotNetOpenAuth (DotNetOpenAuth.OpenId). It holds the realm: the address a relying
// party gives the provider as the site the user signs in to.
using System;

namespace DotNetOpenAuth.OpenId
{
    /// <summary>
    /// The site the user is asked to trust. It must be an absolute http or https address.
    /// </summary>
    public class Realm
    {
        private readonly Uri uri;

        public Realm(string realmUrl)
        {
            if (realmUrl == null)
            {
                throw new ArgumentNullException("realmUrl");
            }

            Uri parsed;
            if (!Uri.TryCreate(realmUrl, UriKind.Absolute, out parsed)
                || (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps))
            {
                throw new UriFormatException("The realm '" + realmUrl + "' is not an absolute http or https address.");
            }

            uri = parsed;
        }

        public override string ToString()
        {
            return uri.AbsoluteUri;
        }
    }
}
