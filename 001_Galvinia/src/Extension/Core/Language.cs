/*
 * Data holder for one language: its ID, display name and default flag.
 */
namespace Galvinia.Extension.Core
{
    public class Language : IJsonizableObject
    {
        public string LanguageID { get; set; }

        public string LanguageName { get; set; }

        public bool IsDefault { get; set; }
    }
}
