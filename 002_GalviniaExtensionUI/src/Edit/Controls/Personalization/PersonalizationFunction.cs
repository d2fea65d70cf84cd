/*
 * Content function type for personalization that adds nothing to BaseContentFunction.
 */
using Galvinia.Extension.Core;

namespace Galvinia.Extension.UI.Edit.Controls.Personalization
{
    public class PersonalizationFunction : BaseContentFunction
    {
    }
}
