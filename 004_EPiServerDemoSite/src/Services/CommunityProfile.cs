/*
 * Implements the community profile service: saving interests, logging in, registering, editing the
 * profile and resetting a password, each reading or writing users through the community security
 * API. Saving interests also enrolls the user in open clubs whose interests overlap, with
 * IsMatchInterests deciding the overlap. Registration creates the user inside
 * DatabaseHandler.RunInTransaction and mails the user afterwards through SendEmail. Password reset
 * does its update and its mail send together inside one transaction. Results go back as a
 * translated string, a UserProfile or a CommonMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Security;
using EPiServer.Common;
using EPiServer.Common.Categories;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Community;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.MyPage;
using EPiServer.Community.Club;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services.DTO;
using EPiServer.DemoSite.Utilities;
using EPiServer.Globalization;
using EPiServer.Mail.Configuration;
using EPiServer.Core;
using log4net;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// ASP.NET compatibility is allowed so that, when the host enables it, the operations can use
    /// the HttpContext that forms authentication writes its cookie to.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CommunityProfile : ServiceBase, ICommunityProfile
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(CommunityProfile));

        /// <summary>
        /// Saves the interests.
        /// </summary>
        /// <param name="interests">The interests.</param>
        public string SaveInterests(string interests)
        {
            // Returns the saved interests string on success, or a translated error when no user is
            // signed in.
            var user = CurrentUser;

            if (user != null)
            {
                // The attribute is set on CurrentUser first, so AddUserToClubByInterests, which
                // reads Interests from CurrentUser, sees the new value; the stored update is done
                // with a clone.
                user.SetAttributeValue("Interests", interests);
                SecurityHandler.Instance.UpdateUser((IUser)user.Clone());
                AddUserToClubByInterests(user);

                return interests;
            }

            return Translate("/communitybar/saveinterestserror");
        }

        /// <summary>
        /// If the user has updated or added any new item to his interests list,
        /// the user will be added to those clubs that he has common interests
        /// with, if he hasn't been added yet.
        /// </summary>
        private void AddUserToClubByInterests(IUser currentUser)
        {
            // Only active users are enrolled; any other status leaves memberships untouched.
            if (currentUser.Status != EntityStatus.Active)
            {
                return;
            }

            int count;
            // Fetches active clubs in both the Visible and Hidden hide states, so hidden clubs are
            // matched too.
            var clubs = ClubHandler.Instance.GetClubs(EntityStatus.Active, ClubHideStatus.Visible | ClubHideStatus.Hidden,
                                                      null, 1, 32767, out count, null);
            // Missing interests become an empty string, which IsMatchInterests treats as no match.
            var userInterests = CurrentUser.GetAttributeValue<string>("Interests") ?? string.Empty;

            foreach (var club in clubs)
            {
                var clubInterests = club.GetAttributeValue<string>("Interests") ?? string.Empty;

                // A membership is added only when interests overlap, the user is not already a
                // member, the club is open and the user is neither banned nor unapproved there.
                if (IsMatchInterests(userInterests, clubInterests) 
                    && !club.IsClubMember(currentUser)
                    && club.SecurityStatus == SecurityStatus.Open
                    && !club.IsBannedOrNotApproved(currentUser))
                {
                    var member = new EPiServer.Community.Club.Membership(currentUser, club);

                    if (club.SecurityStatus == SecurityStatus.Closed)
                    {
                        member.MembershipType = MembershipType.Request;
                    }

                    ClubHandler.Instance.AddMembership(member);
                }
            }
        }

        /// <summary>
        /// Interests are comma-separated lists. Returns true when any club entry equals any user
        /// entry after trimming, ignoring case; for example user "Golf, Music" and club "music,Art"
        /// match on Music. Either list being empty gives false. Both arguments must be non-null,
        /// since they are split before the empty check.
        /// </summary>
        private bool IsMatchInterests(string userInterests, string clubInterests)
        {
            var arrayUserInterests = userInterests.Split(',');
            var arrayClubInterests = clubInterests.Split(',');

            if (string.IsNullOrEmpty(clubInterests) || string.IsNullOrEmpty(userInterests))
            {
                return false;
            }

            return arrayClubInterests.Any(clubInterest => arrayUserInterests.Any(userInterest => clubInterest.Trim().Equals(userInterest.Trim(),
                                                                                                                            StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Authenticate user
        /// </summary>
        public UserProfile Login(string username, string password, bool isPersistent)
        {
            // A failed login returns this profile with IsSuccess left false and a translated
            // failure message.
            UserProfile profile = new UserProfile();            

            IUser user;
            
            // A null user after AuthenticateUser means the name or password was rejected.
            SecurityHandler.Instance.AuthenticateUser(username, password, out user);
            
            if (user != null)
            {
                // The forms authentication cookie is set only on success; isPersistent decides
                // whether it outlives the browser session.
                FormsAuthentication.SetAuthCookie(username, isPersistent);
                profile = user.GetUserProfile(false);
                profile.IsSuccess = true;
            }
            else
            {
                profile.Message = Translate("/login/loginfailure");
            }

            return profile;
        }

        /// <summary>
        /// On register method
        /// </summary>
        public UserProfile Register(string email, string password, bool enableSsl)
        {
            UserProfile profile = new UserProfile();

            // An email already used by any user makes registration fail with the emailinuse
            // message, formatted with that email.
            var users = CommunitySystem.CurrentContext.DefaultSecurity.GetUsersByEMail(email);

            if (users.Count == 0)
            {
                IUser newUser = null;
                
                // Creating the user and setting the auth cookie run together in one transaction;
                // the profile is built and the mail sent only after it completes.
                DatabaseHandler.Instance.RunInTransaction(() =>
                {
                    //Create new user by ePiserver community
                    newUser = CommunitySystem.CurrentContext.DefaultSecurity.NewUser;
                    newUser.UserName = email;
                    newUser.EMail = email;
                    newUser.Password = password;
                    // The given name is the part before the at sign; an email without one makes
                    // IndexOf return -1 and Substring throw.
                    newUser.GivenName = email.Substring(0, email.IndexOf("@"));
                    newUser.SurName = string.Empty;
                    // With an empty surname the alias is the given name followed by a space.
                    newUser.Alias = string.Format("{0} {1}", newUser.GivenName, newUser.SurName);
                    newUser.BirthDate = DefaultSettings.DefaultUserBirthdate;
                    // AddUser's return value replaces newUser, so later reads use the stored user.
                    newUser = CommunitySystem.CurrentContext.DefaultSecurity.AddUser(newUser);

                    //Create authentication cookie
                    FormsAuthentication.SetAuthCookie(newUser.UserName, false);
                });

                profile = newUser.GetUserProfile();
                profile.IsSuccess = true;

                string subject = Translate("/registration/signupsuccess");
                // The welcome mail body holds the email and the password as read from newUser.
                string body = string.Format("{0} {1}, {2} {3}", Translate("/general/email"), newUser.EMail, Translate("/general/password"), newUser.Password);

                // SendEmail logs and swallows common mail failures, so registration still reports
                // success when the mail cannot be sent.
                SendEmail(newUser.EMail, subject, body, enableSsl);
            }
            else
            {
                profile.Message = string.Format(Translate("/registration/emailinuse"), email);
            }

            return profile;
        }

        /// <summary>
        /// Sending email method
        /// </summary>
        private void SendEmail(string email, string subject, string body, bool enableSsl)
        {
            // NOTE: Must specify a "smtp" element in system.net/mailSettings/smtp in Web.config file                        
            string fromEmail = EPiServerMailSection.Instance.CurrentSite.EditorElement.DefaultFromAddress;

            // The sender is the default from address of the current site's mail configuration.
            MailMessage message = new MailMessage(new MailAddress(fromEmail), new MailAddress(email))
            {
                Subject = subject,
                Body = body
            };

            // SmtpClient takes host and port from the smtp settings in configuration; only SSL is
            // set here, from the caller.
            SmtpClient client = new SmtpClient { EnableSsl = enableSsl };

            // The listed SMTP, configuration, argument and authentication exceptions are logged as
            // warnings and not rethrown; other exceptions propagate to the caller.
            try
            {
                client.Send(message);
            }
            catch (SmtpException ex)
            {
                _logger.Warn(ex.Message, ex);
            }
            catch (InvalidOperationException ex)
            {
                _logger.Warn(ex.Message, ex);
            }
            catch (ArgumentNullException ex)
            {
                _logger.Warn(ex.Message, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.Warn(ex.Message, ex);
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                _logger.Warn(ex.Message, ex);
            }

            // The message is disposed after the send attempt, whether the send succeeded or was
            // caught above.
            message.Dispose();
        }

        /// <summary>
        /// On save profile method
        /// </summary>
        public string SaveProfile(string name, string email, string birthDate, string gender, string location)
        {
            // Without a signed-in user, or if the clone is not an IUser, the saveprofileerror text
            // is returned and nothing is saved.
            if (CurrentUser != null)
            {
                var user = CurrentUser.Clone() as IUser;
                
                if (user != null)
                {                    
                    // An invalid email stops the save before any field is changed.
                    if (!Validation.Instance.IsValidEmailAddress(email))
                    {
                        return Translate("/communitybar/emailisinvalid");
                    }

                    // The first space-separated word becomes the given name and the rest of the
                    // name becomes the surname, so "A B C" gives "A" and "B C". A single word sets
                    // only the given name and leaves the surname as it was. A blank name clears
                    // both.
                    if (!string.IsNullOrEmpty(name.Trim()))
                    {
                        string[] names = name.Split(' ');
                        if (!string.IsNullOrEmpty(names[0]))
                        {
                            user.GivenName = names[0].Trim();
                        }

                        if (names.Length > 1)
                        {
                            user.SurName = name.Remove(0, names[0].Length).Trim();
                        }
                    }
                    else
                    {
                        user.GivenName = string.Empty;
                        user.SurName = string.Empty;
                    }

                    user.EMail = email;
                    // The birth date must match the translated short date pattern with a full
                    // year, in the content language's culture; otherwise ParseExact throws.
                    user.BirthDate = DateTime.ParseExact(birthDate, 
                                                         Translate("/general/time/shortdatepatternfullyear"), 
                                                         ContentLanguage.SpecificCulture);
                    // Trim removes the trailing space the format leaves when the surname is empty.
                    user.Alias = string.Format("{0} {1}", user.GivenName, user.SurName).Trim();
                    // Gender and location are stored trimmed, so neither may be null.
                    user.SetAttributeValue("Gender", gender.Trim());
                    user.SetAttributeValue("Location", location.Trim());

                    CommunitySystem.CurrentContext.DefaultSecurity.UpdateUser(user);

                    // The literal "Saved" signals success; every other path returns a translated
                    // message instead.
                    return "Saved";
                }
            }

            return Translate("/communitybar/saveprofileerror");
        }

        /// <summary>
        /// Generate a random password
        /// </summary>
        private string GenerateRandomPassword(int length)
        {
            // A GUID string is 32 hex digits plus four hyphens. After the hyphens are removed, the
            // first length characters are taken, so length 8 yields 8 hex digits and any length
            // above 32 makes Substring throw.
            string guidResult = Guid.NewGuid().ToString();

            //Remove the hyphens
            guidResult = guidResult.Replace("-", string.Empty);

            return guidResult.Substring(0, length);
        }

        /// <summary>
        /// On reset password
        /// </summary>
        public CommonMessage ResetPassword(string email, bool enableSsl)
        {
            TransactionCode transaction = null;
            
            // The user is looked up by user name using the email, which matches Register setting
            // UserName to the email.
            IUser userToChange = CommunitySystem.CurrentContext
                                                .DefaultSecurity.GetUserByUserName(email);

            if (userToChange == null)
            {
                return new CommonMessage()
                {
                    IsSuccess = false,
                    Message = Translate("/registration/nouserexistswithemail")
                };
            }

            try
            {
                if (transaction == null)
                {
                    // The new password, the user update and the mail send all run inside this
                    // transaction code.
                    transaction = new TransactionCode(() =>
                        {
                            // The new password is eight hex digits from GenerateRandomPassword.
                            var newPassword = GenerateRandomPassword(8);
                            var user = userToChange.Clone() as IUser;
                            user.Password = newPassword;

                            CommunitySystem.CurrentContext.DefaultSecurity.UpdateUser(user);

                            //If several email senders are defined in Web.Config, only the first one (the "default" one) will be used.
                            var mailFrom = EPiServer.Mail.Configuration.EPiServerMailSection.Instance.CurrentSite.EditorElement.DefaultFromAddress;

                            var message = new MailMessage(
                            new MailAddress(mailFrom),
                            new MailAddress(email));

                            message.Subject = Translate("/login/newpasswordmailsubject");
                            // The translated body is a format string that receives the new
                            // password.
                            message.Body = string.Format(Translate("/login/newpasswordmailbody"), newPassword);

                            var smtpClient = new SmtpClient
                            {
                                EnableSsl = enableSsl
                            };
                            smtpClient.Send(message);

                            message.Dispose();
                        });
                }

                DatabaseHandler.Instance.RunInTransaction(transaction);

                return new CommonMessage() { IsSuccess = true, Message = Translate("/general/forgotpasswordsuccess") };
            }
            catch //eg. mailhost un-configured
            {
                // Any exception, whether from the update or from sending the mail, ends up here
                // and is reported with the emailservermissing message.
                return new CommonMessage()
                {
                    IsSuccess = false,
                    Message = Translate("/registration/emailservermissing")
                };
            }
        }
    }
}
