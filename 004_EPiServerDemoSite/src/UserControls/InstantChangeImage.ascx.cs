/*
 * Server side of an image-upload control. It supplies the settings that the markup and the two
 * registered jQuery scripts use: the upload service URL, a unique image element id and client
 * callback snippets. UploadType picks the service path and ObjectIdToUpload names the target
 * object. The hosting control sets both before rendering.
 */
using System;

using EPiServer.DemoSite.Extensions;

using log4net;

namespace EPiServer.DemoSite.UserControls
{
    public partial class InstantChangeImage : ControlBase
    {
        private const string UploadService = "/Templates/DemoSite/Services/UploadImage.svc/{0}";

        private string _imageTagClientId = string.Empty;
        private string _onPermissionChanged = string.Empty;
        private string _objectIdToUploadChanged = string.Empty;
        private int _sizeFileUpload;

        #region Properties

        public string ImageTagClientId
        {
            // Created lazily with a fresh GUID, so several instances on one page get distinct ids.
            // Once generated it stays fixed for the instance, and assigning null or empty makes
            // the next read generate a new one.
            get
            {
                if (string.IsNullOrEmpty(_imageTagClientId))
                {
                    _imageTagClientId = string.Format("imgClubPresentation{0}", Guid.NewGuid());
                }
                return _imageTagClientId;
            }
            set { _imageTagClientId = value; }
        }

        public string ObjectIdToUpload { get; set; }

        public UploadType UploadType { get; set; }

        public int SizeFileUpload
        {
            get
            {
                if (Request.Browser.Browser.Equals("IE", StringComparison.OrdinalIgnoreCase))
                {
                    _sizeFileUpload -= 2;
                }
                return _sizeFileUpload;
            }
            set { _sizeFileUpload = value; }
        }

        public string UploadServiceUrl
        {
            // The enum name fills the path, so UploadType.UploadUserAvatar gives
            // /Templates/DemoSite/Services/UploadImage.svc/UploadUserAvatar.
            get
            {
                return string.Format(UploadService, UploadType);
            }
        }

        public string ImageUrl { get; set; }
        
        public string ImageAlternateText { get; set; }
        
        public bool HasUploadAccessRight { get; set; }

        public string OnPermissionChanged
        {
            get
            {
                return EnsureSrcipt(_onPermissionChanged);
            }
            set { _onPermissionChanged = value; }
        }

        public string ObjectIdToUploadChanged
        {
            get
            {
                return EnsureSrcipt(_objectIdToUploadChanged);
            }
            set { _objectIdToUploadChanged = value; }
        }

        #endregion

        #region Page events

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.RegisterClientScriptFile("jquery.form.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.form.js"));
            this.Page.RegisterClientScriptFile("jquery.instantchangeimage.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.instantchangeimage.js"));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Normalizes a script snippet by stripping a leading "return " and adding a trailing
        /// semicolon. So "return check()" becomes "check();" and "check()" also becomes "check();".
        /// Null or empty input is returned unchanged.
        /// </summary>
        private string EnsureSrcipt(string script)
        {
            if (!string.IsNullOrEmpty(script))
            {
                string returnString = "return ";
                if (script.StartsWith(returnString))
                {
                    script = script.Substring(script.IndexOf(returnString) + returnString.Length);
                }

                if (!script.EndsWith(";"))
                {
                    script += ";";
                }
            }

            return script;
        }

        #endregion
    }
}
