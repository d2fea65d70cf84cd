/*
 * Loads a license and rechecks it at growing intervals. LoadLicense tries three license files in a
 * fixed order and keeps the first that loads, and CurrentLicense keeps that result per instance.
 * Test counts calls and runs the full LicenseCheck only when the counter reaches the current
 * interval. The interval grows from 5 to 25, 100 and then 500 calls after each clean check. A
 * failure or any message drops it back to 5.
 */
using System.Reflection;
using System.Threading;
using System.Web;
using EPiServer.Licensing;
using Galvinia.Extension.Common;
using Galvinia.Extension.UI;
using log4net;

namespace Galvinia.Extension.License
{
    public class LicenseControl
    {
        private readonly string _createKey = @"EPiServer.Resources.licensekey.LicensePublicKey.xml";
        private readonly string _extensionKey = @"Galvinia.Extension.LicensePublicKey.xml";
        private readonly string _composerKey = @"Galvinia.Extension.EPiServerLicensePublicKey.xml";
        private const string TranslateTextPrefix = "/Galvinia/Plugin/Extension/UI/Admin/ExtensionManager/";

        static log4net.ILog _log = LogManager.GetLogger(typeof(LicenseControl));
        #region Properties
        private LicenseData _currentLicense;
        public LicenseData CurrentLicense
        {
            get
            {
                // A null result is not remembered, so each access retries all three files until
                // one loads.
                if (_currentLicense == null)
                {
                    _currentLicense = LoadLicense();
                }
                return _currentLicense;
            }
        }
        #endregion

        private LicenseData LoadLicense()
        {
            LicenseData result = null;
            // Later files are tried only when the earlier ones return null.
            result = TryToLoadLicense(@"EPiServerComposerLicense.config", "EPiServer Composer", _composerKey, "Galvinia.Extension");
            if (result == null)
                result = TryToLoadLicense(@"Galvinia/License/Extension3License.config", "Extension3", _extensionKey, "Galvinia.Extension");
            if (result == null)
                result = TryToLoadLicense(@"EPiServerCreate.config", "EPiServerCreate+", _createKey, "EPiServer");
            return result;
        }

        private LicenseData TryToLoadLicense(string fileName,string licenseName, string keyName, string assemblyName)
        {
            try
            {
                var assembly =  Assembly.Load(assemblyName);
                return LicenseRuntime.LoadLicense(assembly,fileName,licenseName,keyName);
            }
            catch (LicenseException ex)
            {
                _log.Info(string.Format("Failed to get License {0}", fileName), ex);
                return null;
            }
        }

        #region Test
        private static readonly object _lockObject = new object();
        private static readonly int[] _testInterval = new int[] { 5, 25, 100, 500 };
        private static int _testIntervalIndex = 0;
        private static int _counter = 0;
        /// <summary>
        /// Returns false with a message when no license loads or validation fails. A non-commercial
        /// license returns true with a message, and any other valid license returns true with an
        /// empty message.
        /// </summary>
        private static bool LicenseCheck(out string message)
        {
            // A new LicenseControl per check, so the license is loaded again each time.
            var licenseControl = new LicenseControl();
            message = string.Empty;
            if (licenseControl.CurrentLicense == null)
            {
                message = TranslateText("LicenseMissing");
                return false;
            }
            try
            {
                licenseControl.CurrentLicense.Validate();
                foreach (Restriction restriction in licenseControl.CurrentLicense.Restrictions)
                {
                    foreach (RestrictionEntry entry in restriction.Entries)
                    {
                        // Exact type comparison, so subclasses of the restriction type are not
                        // matched.
                        if (entry.GetType() == typeof(EPiServer.Licensing.RestrictionTypes.NotCommercialRestriction))
                        {
                            message = string.Format(TranslateText("heading") + ": {0}", entry.Description);
                            return true;
                        }
                    }
                }
            }
            catch (LicenseException ex)
            {
                // The message carries an HTML line break between the text and the exception
                // message.
                message = TranslateText("LicenseMissing") + "<br />" + ex.Message;
                return false;
            }

            return true;
        }

        private static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        public static bool Test(out string message)
        {
            Interlocked.Increment(ref _counter);
            string msg = string.Empty;
            bool flag = true;

            // Starting at index 0, the fifth call checks. If clean, the next check comes 25 calls
            // after that, then 100, then every 500.
            if (_counter == _testInterval[_testIntervalIndex])
            {
                _counter = 0;
                flag = LicenseCheck(out msg);
                message = msg;
                // A non-commercial license yields true with a message, which also resets the
                // interval to 5.
                if (flag && msg == string.Empty)
                {
                    lock (_lockObject)
                    {
                        // The index stops at the last entry, so clean checks settle at every 500
                        // calls.
                        if (_testIntervalIndex < _testInterval.Length - 1)
                            _testIntervalIndex += 1;
                    }
                }
                else
                {
                    _testIntervalIndex = 0;
                }
                return flag;
            }
            // Calls between checks report success with an empty message.
            message = msg;
            return flag;
        }
        #endregion

    }
}
