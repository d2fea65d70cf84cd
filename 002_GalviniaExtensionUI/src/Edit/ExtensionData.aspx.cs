/*
 * An EPiServer system page that does nothing on load and only provides TranslateText, which looks
 * up language-pack strings under a fixed prefix.
 */
using System;
using Galvinia.Extension.Common;
using EPiServer.UI;

namespace Galvinia.Extension.UI.Edit
{
    /// <summary>
    /// 上下文信息查看器
    /// </summary>
    public class ExtensionData : SystemPageBase
    {
        /// <summary>
        /// TranslateText appends every key to this prefix, so the key "Title" is looked up as
        /// Extension/UI/Admin/ExtensionData/Title.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionData/";
        /// <summary>
        /// The logger (GalviniaExtension.ExtensionData)
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(ExtensionData));
        private void Page_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 翻译语言包数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }
        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }
    }
}
