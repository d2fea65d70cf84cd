/*
 * Handles requests from the page editor that carry a page version (pid, wid) and a serialized page
 * structure (pss). If a typeid is also sent, it creates a content function of that type on the
 * version and writes the result back. Otherwise it deserializes the structure and saves it onto
 * that page version without writing a response. If either ID fails to parse, the error is logged
 * and nothing else happens.
 */
using System;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using EPiServer.Core;
using EPiServer;
using Core=Galvinia.Extension.Core;

namespace Galvinia.Extension.UI.Edit
{
    /// <summary>
    /// SaveExtensionPage保存页面内容
    /// </summary>
    public class SaveExtensionPage : FactoryPageBase
    {
        private static Logger logger = new Logger(typeof(SaveExtensionPage));
        private int pid;
        private int wid;
        private string pageStructString;
        /// <summary>
        /// False when pid or wid could not be parsed; both branches of Page_Load require it.
        /// </summary>
        private bool isValid;

        protected void Page_Load(object sender, EventArgs e)
        {
            AnalyseParam();
            // A block dropped from the palette: made on the page being edited, answered as the <cf>
            // element that the structure posted on Save then holds.
            if (isValid && Request["typeid"] != null)
            {
                Response.Write(ContentFunctionData.Create(new PageReference(pid, wid), int.Parse(Request["typeid"])));
            }
            else if (isValid)
            {
                DataProcess();
            }
            //保存页面，不回显，不需要响应
        }

        private void AnalyseParam()
        {
            try
            {
                // A missing pid or wid makes int.Parse throw, which the catch turns into isValid
                // false and a log entry; pss is read as given and not checked.
                pid = int.Parse(Request["pid"]);
                wid = int.Parse(Request["wid"]);
                pageStructString = Request["pss"];
                isValid = true;
            }
            catch (Exception ex)
            {
                isValid = false;
                logger.Error(ex.Message, ex);
            }
        }



        private void DataProcess()
        {
            // The structure is deserialized into ExtensionPageData, the exact page version pid/wid
            // is loaded, and PageDataManager saves the structure onto it.
            ExtensionPageData pageStruct = Serializer.Deserialize<ExtensionPageData>(pageStructString);
            PageReference pageRef = new PageReference(pid, wid);
            PageData page = DataFactory.Instance.GetPage(pageRef);
            PageDataManager.SaveExtensionPage(page, pageStruct);
        }

        #region Web 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            // Attaches Page_Load before the base OnInit runs.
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

        #endregion
    }
}
