/*
 * Talks to Microsoft Graph over one shared HttpClient, using a token from an MSAL public client.
 * That client is built on first use and kept in a static field. Every request goes through send,
 * which prefixes relative URLs, attaches a fresh bearer token and serializes any body. getJson
 * throws on a failed status, while the write paths check the status themselves and return a bool.
 * Visitor operations first resolve the SharePoint site id, then page through or write to the
 * list's items.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GarreNex.Data.Model;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarreNex.Utilities
{
    /// <summary>
    /// Microsoft Graph for the kiosk, signed in as the settings' account: the visitor list in
    /// SharePoint (columns FirstName, LastName, Email, CompanyName, LicensePlate, PersonToVisit,
    /// CheckIn, CheckOut), the members of the companies' Azure AD groups and their photos.
    /// </summary>
    public static class GraphAPIHelper
    {
        /// <summary>
        /// Relative paths are appended to this base. Absolute URLs, such as paging links, are used
        /// as they are.
        /// </summary>
        private const string GraphEndpoint = "https://graph.microsoft.com/v1.0/";
        /// <summary>
        /// The ".default" scope asks for all permissions configured on the app registration.
        /// </summary>
        private static readonly string[] scopes = { "https://graph.microsoft.com/.default" };
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Created once, with the tenant from the first settings passed. Later calls reuse it even
        /// if their settings name another tenant.
        /// </summary>
        private static IPublicClientApplication app;

        public static async Task<string> getAccessToken(AppSettings settings)
        {
            if (app == null)
            {
                app = PublicClientApplicationBuilder.Create(ConfigurationManager.AppSettings["graphClientId"])
                                                    .WithTenantId(settings.tenant)
                                                    .Build();
            }
            var accounts = await app.GetAccountsAsync();
            try
            {
                // On the first call no account is cached, so the silent attempt throws
                // MsalUiRequiredException and the catch signs in with the configured credentials.
                // Later calls get the cached token, which MSAL refreshes silently.
                return (await app.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync()).AccessToken;
            }
            catch (MsalUiRequiredException)
            {
#pragma warning disable CS0618 // the kiosk has no user to sign in interactively
                // Other MSAL failures, such as a wrong password, are not caught and reach the
                // caller.
                return (await app.AcquireTokenByUsernamePassword(scopes, settings.LoginCredentials.username, settings.LoginCredentials.password).ExecuteAsync()).AccessToken;
#pragma warning restore CS0618
            }
        }

        private static async Task<HttpResponseMessage> send(HttpMethod method, string url, AppSettings settings, object body = null)
        {
            // "groups/x/members" becomes GraphEndpoint + "groups/x/members", while an
            // @odata.nextLink starting with "https:" is kept whole.
            var request = new HttpRequestMessage(method, url.StartsWith("https:") ? url : GraphEndpoint + url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await getAccessToken(settings));
            if (body != null)
            {
                // An anonymous object { fields = dict } serializes to {"fields":{...}}, which is
                // the shape Graph expects when creating a list item.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // The response is returned whatever its status, and callers decide what a failure
            // means.
            return await httpClient.SendAsync(request);
        }

        private static async Task<JObject> getJson(string url, AppSettings settings)
        {
            HttpResponseMessage response = await send(HttpMethod.Get, url, settings);
            // This throws HttpRequestException on a non-success status, so site lookups and
            // listings fail loudly.
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The items of the visitor list, following every page.
        /// </summary>
        private static async Task<List<JObject>> getListItems(AppSettings settings, string listUrl)
        {
            var items = new List<JObject>();
            // expand=fields puts each item's column values under its "fields" property.
            string url = listUrl + "?expand=fields";
            while (url != null)
            {
                JObject page = await getJson(url, settings);
                items.AddRange(page["value"].Children<JObject>());
                // The last page has no nextLink, so the cast yields null and the loop ends.
                url = (string)page["@odata.nextLink"];
            }
            return items;
        }

        private static async Task<string> getListItemsUrl(AppSettings settings)
        {
            // Resolves the site by path, "sites/<domain>.sharepoint.com:/sites/<site>", only to
            // get its id.
            JObject site = await getJson(string.Format("sites/{0}.sharepoint.com:/sites/{1}", settings.sharepointDomain, settings.siteName), settings);
            // The list name is escaped because it may contain spaces, so "Visitor Log" becomes
            // "Visitor%20Log".
            return string.Format("sites/{0}/lists/{1}/items", (string)site["id"], Uri.EscapeDataString(settings.listName));
        }

        private static bool isOpenVisit(JObject fields)
        {
            // A visit stays open while CheckOut is empty or absent.
            return string.IsNullOrEmpty((string)fields["CheckOut"]);
        }

        private static bool sameVisitor(JObject fields, RegisViewModel visitor)
        {
            // The three fields must match exactly, including case, and null matches null.
            return (string)fields["FirstName"] == visitor.FirstName
                && (string)fields["LastName"] == visitor.LastName
                && (string)fields["Email"] == visitor.Email;
        }

        /// <summary>
        /// Records the visitor's arrival as a new item of the list, or with isCheckout their
        /// departure on their open item. False when Graph refuses or no open visit is found.
        /// </summary>
        public static async Task<bool> registerSharepointList(RegisViewModel visitor, AppSettings settings, bool isCheckout)
        {
            string itemsUrl = await getListItemsUrl(settings);
            // The round-trip "o" format gives an ISO 8601 UTC stamp ending in Z. It is used for
            // CheckIn or CheckOut.
            string now = DateTime.UtcNow.ToString("o");
            if (!isCheckout)
            {
                // Title joins the names and trims the result, so a first name "Ann" with an empty
                // last name gives "Ann".
                var fields = new Dictionary<string, string>
                {
                    { "Title", (visitor.FirstName + " " + visitor.LastName).Trim() },
                    { "FirstName", visitor.FirstName },
                    { "LastName", visitor.LastName },
                    { "Email", visitor.Email },
                    { "CompanyName", visitor.CompanyName },
                    { "LicensePlate", visitor.LicensePlate },
                    { "PersonToVisit", visitor.PersonToVisit },
                    { "CheckIn", now }
                };
                HttpResponseMessage created = await send(HttpMethod.Post, itemsUrl, settings, new { fields = fields });
                LoggingManager.log.Info("Registered visitor, Graph answered " + (int)created.StatusCode);
                // A refused create returns false, but a failed site lookup at the start throws
                // instead.
                return created.IsSuccessStatusCode;
            }

            // The whole list is downloaded and filtered in memory. If one visitor has several open
            // visits, the one last in Graph's page order is closed.
            JObject visit = (await getListItems(settings, itemsUrl))
                .LastOrDefault(i => isOpenVisit((JObject)i["fields"]) && sameVisitor((JObject)i["fields"], visitor));
            if (visit == null)
            {
                return false;
            }
            // Patching the item's fields resource changes only CheckOut and leaves the other
            // columns as they are.
            HttpResponseMessage updated = await send(new HttpMethod("PATCH"), itemsUrl + "/" + (string)visit["id"] + "/fields", settings,
                                                     new Dictionary<string, string> { { "CheckOut", now } });
            LoggingManager.log.Info("Checked out visitor, Graph answered " + (int)updated.StatusCode);
            return updated.IsSuccessStatusCode;
        }

        /// <summary>
        /// The guests not yet checked out whose first name or e-mail contains the text, ignoring case.
        /// </summary>
        public static async Task<List<RegisViewModel>> searchRegisteredGuests(string text, AppSettings settings)
        {
            // The text must not be null. Only first name and e-mail are searched, and null columns
            // count as empty text.
            string key = text.ToLower();
            return (await getListItems(settings, await getListItemsUrl(settings)))
                .Select(i => (JObject)i["fields"])
                .Where(f => isOpenVisit(f) && (((string)f["FirstName"] ?? "").ToLower().Contains(key) || ((string)f["Email"] ?? "").ToLower().Contains(key)))
                .Select(f => new RegisViewModel
                {
                    FirstName = (string)f["FirstName"],
                    LastName = (string)f["LastName"],
                    Email = (string)f["Email"],
                    CompanyName = (string)f["CompanyName"],
                    LicensePlate = (string)f["LicensePlate"],
                    PersonToVisit = (string)f["PersonToVisit"]
                })
                .ToList();
        }

        /// <summary>
        /// The users of an Azure AD group.
        /// </summary>
        public static async Task<List<GraphUser>> getGroupMembers(string groupId, AppSettings settings)
        {
            var users = new List<GraphUser>();
            // The cast segment keeps only user members and leaves out nested groups and devices.
            // $select limits the properties to those being read, and $top asks for pages of up to
            // 999.
            string url = "groups/" + Uri.EscapeDataString(groupId) + "/members/microsoft.graph.user?$select=id,displayName,givenName,surname,mail,userPrincipalName&$top=999";
            while (url != null)
            {
                JObject page = await getJson(url, settings);
                users.AddRange(page["value"].ToObject<List<GraphUser>>());
                url = (string)page["@odata.nextLink"];
            }
            return users;
        }

        /// <summary>
        /// The user's photo, or null when they have none.
        /// </summary>
        public static async Task<byte[]> getUserPhoto(string userId, AppSettings settings)
        {
            // $value returns the raw image bytes. Any failed status, including a user with no
            // photo, gives null, but a token failure still throws.
            HttpResponseMessage response = await send(HttpMethod.Get, "users/" + Uri.EscapeDataString(userId) + "/photo/$value", settings);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
        }
    }
}
