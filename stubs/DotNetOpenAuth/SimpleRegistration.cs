// Stand-in for DotNetOpenAuth (DotNetOpenAuth.OpenId.Extensions.SimpleRegistration). It holds the
// simple-registration extension: which profile fields a relying party asks for (ClaimsRequest), and
// the fields a provider sent back (ClaimsResponse).
using System;

namespace DotNetOpenAuth.OpenId.Extensions.SimpleRegistration
{
    /// <summary>
    /// How strongly a profile field is asked for. NoRequest, the default, leaves the field out.
    /// </summary>
    public enum DemandLevel
    {
        NoRequest,
        Request,
        Require
    }

    public enum Gender
    {
        Male,
        Female
    }

    /// <summary>
    /// The profile fields a relying party asks the provider for.
    /// </summary>
    public class ClaimsRequest
    {
        public DemandLevel Email { get; set; }

        public DemandLevel FullName { get; set; }

        public DemandLevel BirthDate { get; set; }

        public DemandLevel Nickname { get; set; }
    }

    /// <summary>
    /// The profile fields a provider sent back. A field the provider left out is null.
    /// </summary>
    public class ClaimsResponse
    {
        public string Email { get; internal set; }

        public string FullName { get; internal set; }

        public string Nickname { get; internal set; }

        public DateTime? BirthDate { get; internal set; }

        public Gender? Gender { get; internal set; }

        public string Country { get; internal set; }

        public string Language { get; internal set; }

        public string PostalCode { get; internal set; }

        public string TimeZone { get; internal set; }
    }
}
