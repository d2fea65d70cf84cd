/*
 * Holds a gadget's chosen analytics profile and timespan, storable in EPiServer's dynamic data
 * store through IDynamicData and its Identity key.
 */
using System;

using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace EPiServer.DemoSite.Gadgets.Models.Analytics
{
    public class ReportSettings : IDynamicData
    {
        public Guid GadgetId { get; set; }

        public string ProfileID { get; set; }

        public Timespan Timespan { get; set; }

        public Identity Id
        {
            get;
            set;
        }
    }
}
