// Stands in for the app's web service host: the SOAP 1.1 endpoint /AUApp/JALDETIAServiceExt.asmx (operation
// Execute(Guid fid, byte[] paras)) and the resource download files/<appid>/version.txt and <version>.zip, on 127.0.0.1.
// Arguments: --port (default 60010) --insured <csv> (default insured.csv beside the program)
// --data <folder for registered users and uploads> (default data) --resources <folder of <appid>/<version>.xml> (default resources).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Cryptography;
using CyneZo.Framework.Encryption;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace EvneTra.Server
{
    public class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tns = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var cfg = builder.Configuration;
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, cfg.GetValue("port", 60010)));
            var app = builder.Build();
            var service = new JALDETIAService(cfg["insured"] ?? Path.Combine(AppContext.BaseDirectory, "insured.csv"), cfg["data"] ?? "data");
            var resources = cfg["resources"] ?? "resources";

            app.MapPost("/AUApp/JALDETIAServiceExt.asmx", async (HttpContext ctx) =>
            {
                XElement answer;
                try
                {
                    var call = (await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted)).Descendants(Tns + "Execute").Single();
                    var result = service.Execute(Guid.Parse((string)call.Element(Tns + "fid")), Convert.FromBase64String((string)call.Element(Tns + "paras")));
                    answer = new XElement(Tns + "ExecuteResponse", new XElement(Tns + "ExecuteResult", Convert.ToBase64String(result)));
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
                }
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer));
                await ctx.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting));
            });

            // The latest <version>.xml (an NDataSet's XML) of the app is offered; the zip is GZip + AES (FromKey) with the
            // password ResourceUpdateService derives from the app id, the digest the MD5 of the XML.
            app.MapGet("/files/{appid:guid}/{name}", (Guid appid, string name) =>
            {
                var dir = Path.Combine(resources, appid.ToString());
                var latest = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").OrderBy(x => x, StringComparer.Ordinal).LastOrDefault() : null;
                if (latest == null) return Results.NotFound();
                var version = Path.GetFileNameWithoutExtension(latest);
                var xml = File.ReadAllBytes(latest);
                if (name == "version.txt")
                    return Results.Text(version + "\r\n" + CryptographyUtils.ToHexString(Digest.MD5.Compute(xml)) + "\r\n");
                if (name == version + ".zip")
                    return Results.Bytes(Cryptor.AES.Encrypt(Compressor.GZip.Compress(xml), Convert.ToBase64String(appid.ToByteArray()).Substring(10), IVMode.FromKey), "application/zip");
                return Results.NotFound();
            });
            return app;
        }
    }
}
