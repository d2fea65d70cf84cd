/*
 * Input checks for dates, image file names and comma- or semicolon-separated e-mail lists.
 * ValidImageFile is static, and the other checks are reached through the lazily created Instance.
 */
#region

using System;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace EPiServer.DemoSite.Utilities
{
    public class Validation
    {

        private static Validation _instance;
        private static readonly object _syncRoot = new object();

        public static Validation Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Validation();
                        }
                    }
                }
                return _instance;
            }
        }

        public bool ValidateDateTime(DateTime dateTime)
        {
            // The bound is the smallest value SQL Server's datetime type holds. The comparison is
            // strict, so that exact moment itself fails.
            return dateTime > new DateTime(1753, 1, 1, 0, 0, 0, 0);
        }

        public static bool ValidImageFile(string filename)
        {
            var extension = System.IO.Path.GetExtension(filename);
            if (string.IsNullOrEmpty(extension))
                return false;
            // ".PNG" is lowercased and its dot removed, giving "png", which passes. For "a.tar.gz"
            // only ".gz" is checked.
            return DefaultSettings.ImageFormats.Contains(extension.ToLower().Remove(0, 1));
        }

        public bool IsValidEmailAddress(string email)
        {
            if (email == null)
                return false;

            //check whether there is only one @
            var firstAtPos = email.IndexOf('@');
            var lastAtPos = email.LastIndexOf('@');
            if ((firstAtPos <= 0) || firstAtPos != lastAtPos || firstAtPos >= (email.Length - 1))
                return false;

            // The pattern is not anchored, so it only needs word characters, @, word characters, a
            // dot and word characters somewhere in the text.
            return Regex.IsMatch(email, @"(\w+)@(\w+)\.(\w+)");
        }

        public string[] ParseEmailAddress(string sEmail)
        {
            var splitter = new char[] { ',' };
            // In case the string you deliver is not in the expected format, we do a [brute force] type change
            sEmail = splitter.Aggregate(sEmail, (current, c) => current.Replace(c, ';'));
            return sEmail.Split(';');
        }

        public bool IsValidEmailAddresses(string[] listEmail)
        {
            // An empty array returns true.
            return listEmail.All(IsValidEmailAddress);
        }
    }
}
