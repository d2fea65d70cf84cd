/*
 * Page property type storing a long string, edited through CommunityCategorySelectorControl and
 * registered as a selectable definition type.
 */
namespace EPiServer.DemoSite.CustomProperties
{
	using System;
	using EPiServer.Core;
    using EPiServer.PlugIn;


	[Serializable()]
	[PageDefinitionTypePlugIn(DisplayName = "CommunityCategorySelector", Description = "Community category selector",
		LanguagePath = "/customproperty/communitycategoryselector")]
	public class CommunityCategorySelector : PropertyLongString
	{
		/// <summary>
		/// A new editing control is created on each call.
		/// </summary>
		public override IPropertyControl CreatePropertyControl()
		{
			return new CommunityCategorySelectorControl();
		}
	}
}
