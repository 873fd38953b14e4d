// Stand-in for the vendor's web portal that PelrivexPortalIF calls: an HttpListener on the prefix
// given as the first argument, serving the customers, till lines, versions and dealers of the JSON
// file given as the second argument and writing every change back to that file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PortalStub
{
    public static class Program
    {
        private const string Api = "/api/ControlCenter/";
        private static string _dataFile;
        private static JObject _data;

        public static void Main(string[] args)
        {
            _dataFile = args[1];
            _data = JObject.Parse(File.ReadAllText(_dataFile));
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Portal-Stub hört auf " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                object result = null;
                try
                {
                    context.Response.StatusCode = (int)handle(context.Request, out result);
                }
                catch (KeyNotFoundException)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is JsonException)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                }
                if (result != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        private static HttpStatusCode handle(HttpListenerRequest request, out object result)
        {
            result = null;
            string route = request.Url.AbsolutePath;
            NameValueCollection query = request.QueryString;
            if (route == "/")
            {
                return HttpStatusCode.OK;
            }
            if (!route.StartsWith(Api))
            {
                throw new KeyNotFoundException(route);
            }

            JToken versionen = _data["Versionen"];
            JToken zeile;
            switch (route.Substring(Api.Length))
            {
                case "KundennrZeilennr":
                    string lizenzname = text(query["lizenzname"]);
                    JToken treffer = _data["Kunden"].SelectMany(k => k["Zeilen"]).FirstOrDefault(z => (string)z["Lizenzname"] == lizenzname) ?? throw new KeyNotFoundException(lizenzname);
                    // Zeile -> Zeilen-Liste -> Eigenschaft "Zeilen" -> Kunde
                    result = new[] { (int)treffer.Parent.Parent.Parent["Kundennr"], (int)treffer["Zeilennr"] };
                    return HttpStatusCode.OK;
                case "GetLicenseNumber":
                    result = findZeile(query["kundennr"], query["zeilennr"])["Lizenznummer"];
                    return HttpStatusCode.OK;
                case "GetVersions":
                    result = versionen;
                    return HttpStatusCode.OK;
                case "GetVersionsByCustomer":
                    zeile = findZeile(query["kundennr"], query["zeilennr"]);
                    result = new JObject(zeile["Versionen"].Select(id => new JProperty((string)id, versionen[(string)id])));
                    return HttpStatusCode.OK;
                case "GetVersionString":
                    string versionId = number(query["id"]).ToString();
                    result = versionen[versionId] ?? throw new KeyNotFoundException(versionId);
                    return HttpStatusCode.OK;
                case "GetUpdateInfo":
                    zeile = findZeile(query["kundennr"], query["zeilennr"]);
                    if (!zeile["Update"].HasValues)
                    {
                        return HttpStatusCode.NotFound;
                    }
                    result = zeile["Update"];
                    return HttpStatusCode.OK;
                case "UpdateCompleted":
                    zeile = findZeile(query["kundennr"], query["zeilennr"]);
                    string version = text(query["version"]);
                    zeile["InstallierteVersion"] = version;
                    // Das anstehende Update ist erledigt, wenn genau seine Version installiert wurde
                    if (zeile["Update"].HasValues && (string)versionen[(string)zeile["Update"]["VersionId"]] == version)
                    {
                        zeile["Update"] = null;
                    }
                    return save();
                case "SetTageswechselZeit":
                    JObject daten;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        daten = JObject.Parse(reader.ReadToEnd());
                    }
                    zeile = findZeile((string)daten["kundennr"], (string)daten["zeilennr"]);
                    zeile["Tageswechselzeit"] = ((DateTime)daten["tageswechseluhrzeit"]).ToString("HH:mm");
                    return save();
                case "DeleteTageswechselZeit":
                    findZeile(query["kundennr"], query["zeilennr"])["Tageswechselzeit"] = null;
                    return save();
                case "GetHaendlerInfo":
                    result = findKunde(query["kundennr"])["Haendler"];
                    return HttpStatusCode.OK;
                default:
                    throw new KeyNotFoundException(route);
            }
        }

        private static JToken findKunde(string kundennr)
        {
            int nummer = number(kundennr);
            return _data["Kunden"].FirstOrDefault(k => (int)k["Kundennr"] == nummer) ?? throw new KeyNotFoundException(kundennr);
        }

        private static JToken findZeile(string kundennr, string zeilennr)
        {
            JToken kunde = findKunde(kundennr);
            int nummer = number(zeilennr);
            return kunde["Zeilen"].FirstOrDefault(z => (int)z["Zeilennr"] == nummer) ?? throw new KeyNotFoundException(zeilennr);
        }

        /// <summary>
        /// Liest eine Zahl wie ASP.NET Web API: Leerzeichen davor und danach sind erlaubt
        /// </summary>
        private static int number(string value)
        {
            int result;
            if (!int.TryParse(value, out result))
            {
                throw new FormatException("Keine Zahl: " + value);
            }
            return result;
        }

        private static string text(string value)
        {
            return value ?? throw new FormatException("Parameter fehlt");
        }

        private static HttpStatusCode save()
        {
            File.WriteAllText(_dataFile, _data.ToString());
            return HttpStatusCode.OK;
        }
    }
}
