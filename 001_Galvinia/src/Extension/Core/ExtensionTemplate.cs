using EPiServer.Core;

namespace Galvinia.Extension.Core
{
    /// <summary>
    /// A page saved as a template, with its template settings.
    /// </summary>
    public class ExtensionTemplate
    {
        public ExtensionTemplate(PageData originalPage, TemplatePageSetting setting)
        {
            OriginalPage = originalPage;
            Setting = setting;
        }

        public PageData OriginalPage { get; private set; }

        public TemplatePageSetting Setting { get; private set; }
    }
}
