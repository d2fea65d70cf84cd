/*
 * Abstract long-string property base that sets EditorToolOptions to None, so every derived
 * property gets no editor tools.
 */
namespace Galvinia.Extension.SpecializedProperties
{
    using EPiServer.Core;
    using EPiServer.Editor;

	public abstract class BaseProperty : PropertyLongString
	{

		public BaseProperty() {}

        public BaseProperty(string value) : base(value)
        {
        }

        public override EditorToolOption EditorToolOptions
        {
            get
            {
                return EditorToolOption.None;
            }
        }
    }

}
