/*
 * Wraps the RabbitMQ HTTP management API in a client that sends every call through Request, which
 * adds a Basic authorization header and a JSON content type. GET returns the response body as
 * text, and other verbs send their body serialized as JSON. User names and vhosts are
 * percent-escaped into the path. DeleteUser, QueueExists and GetPermissions treat a 404 answer as
 * an absent item rather than an error, while other web errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using JsonFx.Json;
using JsonFx.Json.Resolvers;
using JsonFx.Model;
using JsonFx.Serialization;

namespace Torlador.HighAvailabilityMessaging.RabbitMQAPIClient
{
    /// <summary>
    /// A client of the RabbitMQ HTTP management API, e.g. http://localhost:15672/api
    /// </summary>
    public class RabbitMQHTTPManagementClient
    {
        private readonly string url;
        private readonly string authorization;

        public RabbitMQHTTPManagementClient(string url, string username, string password)
        {
            this.url = url.TrimEnd('/');
            // Builds the Basic credential once, as the user name and password joined by a colon,
            // encoded as UTF-8 and then base64.
            this.authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        private string Request(string method, string path, object body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = authorization;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                Uri uri = new Uri(this.url + path);
                if (method == "GET")
                    return client.DownloadString(uri);
                // A null body sends an empty string, as DeleteUser does. Otherwise the dictionary
                // is serialized to a JSON object.
                string json = body == null ? "" : new JsonWriter(new DataWriterSettings(new JsonResolverStrategy(), new IDataFilter<ModelTokenType>[0])).Write(body);
                return client.UploadString(uri, method, json);
            }
        }

        private static bool IsNotFound(WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            // True only for an HTTP response with status 404. A timeout or name lookup failure has
            // no HttpWebResponse and gives false.
            return response != null && response.StatusCode == HttpStatusCode.NotFound;
        }

        private static string Escape(string segment)
        {
            // Escaping turns a vhost named / into %2F, so it stays a single path segment.
            return Uri.EscapeDataString(segment);
        }

        public List<String> GetListOfUsers()
        {
            List<String> users = new List<String>();
            // Expects a JSON array of objects and takes each object's name field. An entry without
            // a name throws.
            foreach (Dictionary<String, Object> user in new JsonReader().Read<List<Dictionary<String, Object>>>(Request("GET", "/users", null)))
                users.Add((string)user["name"]);
            return users;
        }

        public void CreateUser(string name, string password, bool administrator)
        {
            Dictionary<String, String> user = new Dictionary<String, String>();
            user["password"] = password;
            user["tags"] = administrator ? "administrator" : "";
            Request("PUT", "/users/" + Escape(name), user);
        }

        public void DeleteUser(string name)
        {
            try
            {
                Request("DELETE", "/users/" + Escape(name), null);
            }
            catch (WebException ex)
            {
                // Deleting a user that does not exist counts as success.
                if (!IsNotFound(ex))
                    throw;
            }
        }

        public bool QueueExists(string vhost, string queue)
        {
            try
            {
                Request("GET", "/queues/" + Escape(vhost) + "/" + Escape(queue), null);
                return true;
            }
            catch (WebException ex)
            {
                if (IsNotFound(ex))
                    return false;
                throw;
            }
        }

        public Dictionary<String, String> GetPermissions(string user, string vhost)
        {
            // Each of the three permissions starts as empty text, which is what the caller gets
            // back when the server answers 404.
            Dictionary<String, String> permissions = new Dictionary<String, String>();
            permissions["configure"] = "";
            permissions["write"] = "";
            permissions["read"] = "";
            try
            {
                Dictionary<String, Object> found = new JsonReader().Read<Dictionary<String, Object>>(Request("GET", "/permissions/" + Escape(vhost) + "/" + Escape(user), null));
                foreach (string key in new[] { "configure", "write", "read" })
                    permissions[key] = (string)found[key];
            }
            catch (WebException ex)
            {
                if (!IsNotFound(ex))
                    throw;
            }
            return permissions;
        }

        public void SetPermissions(string user, string vhost, string configure, string write, string read)
        {
            Dictionary<String, String> permissions = new Dictionary<String, String>();
            permissions["configure"] = configure;
            permissions["write"] = write;
            permissions["read"] = read;
            Request("PUT", "/permissions/" + Escape(vhost) + "/" + Escape(user), permissions);
        }
    }
}
