/*
 * Reads the Top, Right, Bottom and Left integer properties of the composer function as pixel
 * strings and combines them into a CSS padding shorthand in top, right, bottom, left order.
 */
using Galvinia.Extension.Core;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.DemoSite.Extensions;

using System.Web.UI;

namespace EPiServer.DemoSite.ComposerFunctions
{
    public class PaddingBlock : BaseContentFunction
    {
        protected string PaddingValue
        {
            get
            {
                // E.g. Top 10, Right 0, Bottom 5 and an unset Left give '10px 0px 5px 0px'.
                return string.Format("{0} {1} {2} {3}", Top, Right, Bottom, Left);
            }
        }

        protected string Left
        {
            get
            {
                return string.Format("{0}px", GetIntValue("Left"));
            }
        }

        protected string Right
        {
            get
            {
                return string.Format("{0}px", GetIntValue("Right"));
            }
        }

        protected string Top
        {
            get
            {
                return string.Format("{0}px", GetIntValue("Top"));
            }
        }

        protected string Bottom
        {
            get
            {
                return string.Format("{0}px", GetIntValue("Bottom"));
            }
        }

        private int GetIntValue(string propertyName)
        {
            var result = 0;
            // Missing or null properties count as 0; the direct cast throws if the stored value is
            // not a boxed int.
            if (ContentFunctionData.Property.Get(propertyName) != null && ContentFunctionData.Property.Get(propertyName).Value != null)
            {
                result = (int)ContentFunctionData.Property.Get(propertyName).Value;
            }
            return result;
        }
    }
}
