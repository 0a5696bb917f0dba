// Stand-in for every server the app calls (OCAPI shop/data/ocapiex, mobile API, mobile Ex API, Einstein, HubBox, SmartyStreets, video specs, Data-API OAuth, Branch): one host, routed by path.
//
// URL table for http://127.0.0.1:5080 (config key -> value; the app's defaults file points its base URLs here):
//   ocapi_base_url            http://127.0.0.1:5080/            shop  /s/{site}/dw/shop/v19_5/...  (the app sends //s/..., slashes are collapsed)
//                                                              data  /s/-/dw/data/v19_5/...
//                                                              ex    /s/{site}/{ll_CC}/ocapiex/...
//   api_2_baseurl             http://127.0.0.1:5080/mobile/     /mobile/{storefront}/loyalty/..., /mobile/{storefront}/order/history
//   LgapiUrl (mobile Ex)      http://127.0.0.1:5080/lgapi/      /lgapi/v2/...
//   einstein_base_url         http://127.0.0.1:5080/einstein/   /einstein/personalization/recs/bdrr-{site}/{recommender}
//   hubbox_base_url           http://127.0.0.1:5080/hubbox/     /hubbox/nearest
//   video spec base           http://127.0.0.1:5080/video/list/ /video/list/NA-ECOMM-{style}.json
//   smartystreets base        http://127.0.0.1:5080/smartystreets/  /smartystreets/street-address
//   data-api token url        http://127.0.0.1:5080/dwsso/oauth2/access_token
//   branch api url            http://127.0.0.1:5080/branch/v1/url
//   ImageBaseUrl              http://127.0.0.1:5080/images/     (prefix of the image links the server hands out; not served)
// Site ids, client id, credentials and the other accepted values are in catalogue.json "settings"/"sites"
// (and in /tmp/brief/server-urls.md). Options: --TokenLifetimeSeconds=N (customer JWT lifetime, default 1800).
using System.Text.Json.Nodes;

namespace Server;

/// <summary>Builds the server with all routes and fresh state seeded from catalogue.json.</summary>
public static class ServerApp
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var lifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("TokenLifetimeSeconds", 1800.0));
        var db = new Db(Path.Combine(AppContext.BaseDirectory, "catalogue.json"), lifetime);

        // Collapse repeated slashes, drop a trailing slash, apply x-dw-http-method-override, answer errors as JSON.
        app.Use(async (ctx, next) =>
        {
            var path = System.Text.RegularExpressions.Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/");
            ctx.Request.Path = path.Length > 1 ? path.TrimEnd('/') : path;
            if (HttpMethods.IsPost(ctx.Request.Method) && ctx.Request.Headers["x-dw-http-method-override"] is { Count: > 0 } m)
            {
                ctx.Request.Method = m.ToString().ToUpperInvariant();
            }
            try
            {
                await next();
            }
            catch (ApiError e)
            {
                await Write(ctx, e.Status, e.Body);
            }
            catch (System.Text.Json.JsonException e)
            {
                await Write(ctx, 400, ApiError.Fault(400, "MalformedJsonException", e.Message).Body);
            }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                await Write(ctx, 500, ApiError.Fault(500, "InternalServerError", e.Message).Body);
            }
        });
        app.UseRouting();

        void On(string method, string pattern, Func<Call, object> handler) =>
            app.MapMethods(pattern, new[] { method }, async ctx =>
            {
                var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var call = new Call { Http = ctx, Db = db, Text = text, Body = string.IsNullOrWhiteSpace(text) || !(ctx.Request.ContentType ?? "application/json").Contains("json") ? null : JsonNode.Parse(text) };
                object result;
                lock (db)
                {
                    result = handler(call);
                }
                if (result is Reply r)
                {
                    await Write(ctx, r.Status, r.Body);
                }
                else
                {
                    await Write(ctx, result == null ? 204 : 200, result as JsonNode);
                }
            });

        ShopApi.Map(On, db);
        BasketApi.Map(On, db);
        OtherApis.Map(On, db);
        app.MapFallback(ctx => Write(ctx, 404, ApiError.Fault(404, "ResourcePathNotFoundException", $"No resource at '{ctx.Request.Method} {ctx.Request.Path}'.").Body));
        return app;
    }

    private static readonly System.Text.Json.JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static async Task Write(HttpContext ctx, int status, JsonNode body)
    {
        ctx.Response.StatusCode = status;
        if (body != null)
        {
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(body.ToJsonString(Relaxed));
        }
    }
}

/// <summary>Entry point: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080</summary>
public static class Program
{
    public static void Main(string[] args) => ServerApp.Create(args).Run();
}
