/*
 * Runs the second step of site setup and refuses to run until step 1 is marked complete. If the
 * whole installation is already done, it redirects to the start page. Otherwise it moves the
 * children of the old global function container (named by the request) under the current container
 * when the two differ. It then resets the default rules of every content function type, marks
 * installation complete and saves the settings before redirecting home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer.Core;
using EPiServer.SpecializedProperties;

using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.Cache;


using log4net;
using log4net.Config;
using EPiServer.Licensing;

namespace EPiServer.DemoSite.Setup
{
  public partial class InstallationStep2 : SimplePage
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(InstallationStep2));

    protected void Page_Load(object sender, EventArgs e)
    {
      // Returns without a message, so the page renders as it stands.
      if (!SettingFactory.Instance.Setting.IsInstallationProcessStep1Completed)
      {
        _logger.InfoFormat("Installation process Step1 is not completed. Cannot run Step2");
        return;
      }

      if (SettingFactory.Instance.Setting.IsInstallationProcessCompleted)
      {
        _logger.InfoFormat("Installation process has already completed, redirect to StartPage");
        GoToUrl("/");
        return;
      }

      var result = false;
      try
      {
        // Request.Params searches the query string, form, cookies and server variables. A missing
        // value becomes 0 and hits the wrong-parameter message, while a non-numeric value throws
        // out of the page.
        int oldGlobalFunctionContainerID = int.Parse(Request.Params["oldGlobalFunctionContainerID"] ?? "0");
        if (oldGlobalFunctionContainerID <= 0)
        {
          this.lblMessage.Text = Translate("/setup/wrongparameter");
          _logger.Error("oldGlobalFunctionContainerID parameter for Step2 is not correct (correct value should be > 0)");
          return;
        }

        PageReference oldGlobalFunctionContainer = new PageReference(oldGlobalFunctionContainerID);
        // The local special-page cache is cleared, and five seconds pass, before the current
        // container is read. The lookup must stay after the clear.
        ExtensionCacheManager.Instance.SpecialPageCache.ClearLocal();
        System.Threading.Thread.Sleep(5000);
        PageReference globalFunctionContainer = ContainerManager.GetGlobalFunctionContainer();
        if (!globalFunctionContainer.Equals(oldGlobalFunctionContainer))
        {
          this.MoveGlobalFunctionToNewGlobalFunctionContainer(oldGlobalFunctionContainer, globalFunctionContainer);
        }
        else
        {
          _logger.Debug("newGlobalFunctionContainer is the same with oldGlobalFunctionContainer, no need to move");
        }

        IList<ContentFunctionType> functions = ContentFunctionTypeManager.List();

        foreach (var function in functions)
        {
          ContentAreaCollection caCollection = function.GetAvailableContentAreas();
          ContentFunctionTypeManager.SetDefaultRulesContentFunction(function.PageType, caCollection);
        }

        // One assignment sets both the setting and result to true, so nothing below is saved
        // unless every step above finished.
        result = SettingFactory.Instance.Setting.IsInstallationProcessCompleted = true;
        _logger.Info("Installation Step2 completed");
      }
      finally
      {
        if (result)
        {
          SettingFactory.Instance.Save();
          _logger.Debug("Save IsInstallationProcessCompleted = true to DDS");
        }
      }

      if (result)
      {
        _logger.Debug("Redirect to StartPage");
        GoToUrl("/");
      }
      else
      {
        _logger.Error("Installation Step2 failed");
        this.lblMessage.Text = Translate("/setup/reinstall");
      }
    }

    /// <summary>
    /// Passing true ends the response, so no code after a redirect runs for this request.
    /// </summary>
    private void GoToUrl(string url)
    {
      Response.Redirect(url, true);
    }

    /// <summary>
    /// Moves the old container's children under the new container one at a time, logging each move
    /// by page id.
    /// </summary>
    private void MoveGlobalFunctionToNewGlobalFunctionContainer(PageReference oldGlobalFunctionContainer, PageReference newGlobalFunctionContainer)
    {
      _logger.DebugFormat("Moving GlobalFunction from old GlobalFunctionContainer {0} to new GlobalFunctionContainer {1}", oldGlobalFunctionContainer.ID, newGlobalFunctionContainer.ID);
      PageDataCollection pageCollection = DataFactory.Instance.GetChildren(oldGlobalFunctionContainer);
      foreach (PageData data in pageCollection)
      {
        DataFactory.Instance.Move(data.PageLink, newGlobalFunctionContainer);
        _logger.DebugFormat("move GlobalFunction {0} to new GlobalFunctionContainer {1}", data.PageLink.ID, newGlobalFunctionContainer.ID);
      }
      _logger.Debug("Move GlobalFunctionToNewGlobalFunctionContainer completed");
    }
  }
}
