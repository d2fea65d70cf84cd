/*
 * Picks the personalization container whose visitor groups include a given user, and falls back to
 * a default container when none does.
 */
using System.Collections.Generic;
using EPiServer.Personalization.VisitorGroups;

using Galvinia.Extension.Core.Personalization;
using System.Linq;
using System.Security.Principal;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Controllers
{
    public class PersonalizeFunctionManager
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PersonalizeFunctionManager));
        private static PersonalizeFunctionManager _instance = new PersonalizeFunctionManager();

        public static PersonalizeFunctionManager Instance
        {
            get {return _instance;}
        }

        private PersonalizeFunctionManager()
        {

        }

        public PersonalizationContainer FindMatchedContainer(IEnumerable<PersonalizationContainer> personalizationContainers, VisitorGroupHelper visitorGroupHelper, IPrincipal user)
        {
            // Containers without a group list are skipped. The first container in sequence order
            // that has any group holding the user wins, so the order sets the priority.
            foreach (PersonalizationContainer pc in personalizationContainers.Where(gc => gc.VisitorGroupList != null))
            {
                if (pc.VisitorGroupList.Any(visitorGroup => visitorGroupHelper.IsPrincipalInGroup(user, visitorGroup.VisitorGroupName)))
                {
                    return pc;
                }
            }

            // With no match, the first container marked IsDefaultContent is returned, or null if
            // none is marked.
            return personalizationContainers.FirstOrDefault(container => container.IsDefaultContent);
        }
    }
}
