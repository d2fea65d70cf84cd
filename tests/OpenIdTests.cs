/*
 * Signs visitors in on the shared community site with OpenID identifiers answered by the site's
 * own provider page. It checks registration, confirmation, return visits and logout by the user
 * name shown on each page. SignIn posts the identifier, copies the provider page's hidden form,
 * adds the given simple-registration claims and posts it back. All tests of the class share the
 * fixture's site, so each test uses an identifier of its own and can run in any order.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// OpenID sign-in through the community bar's controls on the served site, with the sign-in stand-in's
/// provider page of the same site (web.config's openid:provider).
/// </summary>
public class OpenIdTests : IClassFixture<CommunitySite>
{
    /// <summary>
    /// Prefix of the community bar controls' form field names; the $ separators follow the naming
    /// containers of the rendered controls.
    /// </summary>
    private const string Bar = "ctl00$CommunityBar$";
    private readonly CommunitySite _site;

    public OpenIdTests(CommunitySite site)
    {
        _site = site;
    }

    /// <summary>Logs in with the identifier from the start page and answers the provider with the claims (sreg name, value).</summary>
    private static string SignIn(CommunityTests.Visitor visitor, string identifier, params string[] claims)
    {
        // Afterwards the visitor's Url must be the provider page of the same site.
        string provider = visitor.PostBack("/", null, Bar + "ucOpenIDAuthentication$txtOpenID", identifier, Bar + "ucOpenIDAuthentication$btnLoginOpenID", "Log in");
        Assert.Contains("/OpenIdProvider.aspx?", visitor.Url);
        // Hidden fields are matched with attributes in the order type, name, value. Each value is
        // HTML-decoded from the markup, then URL-encoded for the form body.
        var form = Regex.Matches(provider, "type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>()
            .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();
        // Claims come in name, value pairs; an odd count throws when the missing value is read.
        for (int i = 0; i < claims.Length; i += 2)
        {
            form.Add("openid.sreg." + claims[i] + "=" + Uri.EscapeDataString(claims[i + 1]));
        }
        // The form goes back to the provider page's own address as URL-encoded UTF-8, and the
        // answer is returned.
        return visitor.Send(visitor.Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", form)));
    }

    private static string UserName(string page)
    {
        // A page without the userName element gives an empty string, since a failed match's group
        // value is empty.
        return Regex.Match(page, "class=\"userName\">([^<]*)<").Groups[1].Value;
    }

    [Fact]
    public void NewIdentifierRegistersFromItsClaims()
    {
        var visitor = new CommunityTests.Visitor(_site.Address);
        // The claimed date of birth later shows as "1990/05/06 00:00:00" in the prefilled form.
        string back = SignIn(visitor, "127.0.0.1/openid/alice", "email", "alice@example.org", "fullname", "Alice", "dob", "1990-05-06");
        string registered = visitor.PostBack(visitor.Url, null, Bar + "ucOpenIDRegister$txtFirstName", "Alice", Bar + "ucOpenIDRegister$txtLastName", "Berg",
            Bar + "ucOpenIDRegister$txtEmail", "alice@example.org", Bar + "ucOpenIDRegister$btnRegister", "Register");

        Assert.Contains("class=\"openIdConfirm\"", back);
        Assert.Contains("value=\"alice@example.org\" name=\"ctl00$CommunityBar$ucOpenIDConfirm$txtEmail\"", back);
        Assert.Contains("value=\"Alice\" name=\"ctl00$CommunityBar$ucOpenIDRegister$txtFirstName\"", back);
        Assert.Contains("value=\"1990/05/06 00:00:00\"", back);
        Assert.Equal("Alice Berg", UserName(registered));
        Assert.DoesNotContain("class=\"openIdRegister\"", registered);
    }

    [Fact]
    public void ConfirmedIdentifierIsKnownWhenItComesBack()
    {
        var visitor = new CommunityTests.Visitor(_site.Address);
        SignIn(visitor, "127.0.0.1/openid/bob", "email", "bob@example.org");
        // Confirming with the e-mail the provider claimed logs the visitor in under a name shown
        // on the page.
        string confirmed = visitor.PostBack(visitor.Url, null, Bar + "ucOpenIDConfirm$txtEmail", "bob@example.org", Bar + "ucOpenIDConfirm$btnLoginOpenID", "Confirm");
        string loggedOut = visitor.PostBack("/", Bar + "logOutButton");
        // No claims this time; the identifier alone must lead to the same account without the
        // confirm form.
        string again = SignIn(visitor, "127.0.0.1/openid/bob");

        Assert.NotEqual("", UserName(confirmed));
        Assert.Contains("class=\"openIdLogin\"", loggedOut);
        Assert.Equal("", UserName(loggedOut));
        Assert.Equal(UserName(confirmed), UserName(again));
        Assert.DoesNotContain("class=\"openIdConfirm\"", again);
    }

    [Fact]
    public void SecondIdentifierIsNotLinkedToTheAccountOfItsEMail()
    {
        // An account with eve's e-mail is made first through a separate visitor, so the e-mail is
        // taken before the OpenID sign-in.
        new CommunityTests.Visitor(_site.Address).Call("CommunityProfile", "Register", "{'email':'eve@example.org','password':'eve-pw','enableSsl':false}");
        var visitor = new CommunityTests.Visitor(_site.Address);
        SignIn(visitor, "127.0.0.1/openid/eve", "email", "eve@example.org");
        string confirmed = visitor.PostBack(visitor.Url, null, Bar + "ucOpenIDConfirm$txtEmail", "eve@example.org", Bar + "ucOpenIDConfirm$btnLoginOpenID", "Confirm");
        string registered = visitor.PostBack(visitor.Url, null, Bar + "ucOpenIDRegister$txtFirstName", "Eve", Bar + "ucOpenIDRegister$txtLastName", "Lund",
            Bar + "ucOpenIDRegister$txtEmail", "eve@example.org", Bar + "ucOpenIDRegister$btnRegister", "Register");

        Assert.DoesNotContain("class=\"openIdConfirm\"", confirmed);
        // Confirming with the e-mail of an existing account does not log in but brings up the
        // register form.
        Assert.Contains("class=\"openIdRegister\"", confirmed);
        Assert.Contains(">The e-mail address is in use.<", registered);
        Assert.Equal("", UserName(registered));
        // A new visitor signing in with the same identifier still gets the confirm form, so no
        // link was stored.
        Assert.Contains("class=\"openIdConfirm\"", SignIn(new CommunityTests.Visitor(_site.Address), "127.0.0.1/openid/eve"));
    }

    [Fact]
    public void EmptyIdentifierStaysOnThePage()
    {
        var visitor = new CommunityTests.Visitor(_site.Address);
        string page = visitor.PostBack("/", null, Bar + "ucOpenIDAuthentication$txtOpenID", "", Bar + "ucOpenIDAuthentication$btnLoginOpenID", "Log in");

        // An empty identifier leads to no provider page: the visitor stays on the start page.
        Assert.Equal(_site.Address + "/", visitor.Url);
        Assert.Contains("class=\"openIdLogin\"", page);
        Assert.Equal("", UserName(page));
    }
}
