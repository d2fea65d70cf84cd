/*
 * An EPiServer system page that attaches an empty Page_Load handler during OnInit and provides
 * TranslateText for language-pack lookups.
 */
using System;
using Galvinia.Extension.Common;
using EPiServer.UI;

namespace Galvinia.Extension.UI.Edit
{
    /// <summary>
    /// 上下文信息查看器
    /// </summary>
    public class ExtensionShadow : SystemPageBase
    {
        /// <summary>
        /// This is the same prefix that ExtensionData uses, so both pages read their text from the
        /// Extension/UI/Admin/ExtensionData/ section of the language pack.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Admin/ExtensionData/";
        /// <summary>
        /// The logger (GalviniaExtension.ExtensionShadow)
        /// </summary>
        private static readonly Logger logger = new Logger(typeof(ExtensionShadow));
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
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            // InitializeComponent runs first so that Page_Load is already attached when the
            // lifecycle later raises Load.
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
