// Stand-in for the servers' data stores: catalogue, customers, tokens, baskets, orders and offers, in memory, seeded from catalogue.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

/// <summary>An error answer: status plus JSON body (an OCAPI fault envelope unless built otherwise).</summary>
public class ApiError : Exception
{
    public int Status;
    public JsonNode Body;

    public ApiError(int status, JsonNode body) : base(body?.ToJsonString())
    {
        Status = status;
        Body = body;
    }

    /// <summary>
    /// Every fault body carries _v "19.5" whatever version the call named (see Call.Version),
    /// whereas OCAPI answers with the version that the request used.
    /// </summary>
    public static ApiError Fault(int status, string type, string message, JsonObject args = null) =>
        new(status, J.O(("_v", "19.5"), ("fault", J.O(("type", type), ("message", message), ("arguments", args)))));
}

/// <summary>A non-200 answer or one with extra headers.</summary>
public class Reply
{
    public int Status = 200;
    public JsonNode Body;
}

/// <summary>JSON building (omits nulls and empty arrays unless wrapped in Req) and reading.</summary>
public static class J
{
    public sealed class Keep { public object V; }

    public static Keep Req(object v) => new() { V = v };

    public static JsonObject O(params (string K, object V)[] props)
    {
        var o = new JsonObject();
        foreach (var (k, v) in props)
        {
            var keep = v is Keep;
            var n = Node(keep ? ((Keep)v).V : v);
            if (!keep && (n == null || n is JsonArray { Count: 0 } || n is JsonObject { Count: 0 }))
            {
                continue;
            }
            o[k] = n;
        }
        return o;
    }

    public static JsonArray A(IEnumerable<object> items) => new(items.Select(Node).Where(n => n != null).ToArray());

    public static JsonNode Node(object v) => v switch
    {
        null => null,
        Keep k => Node(k.V),
        JsonNode n => n.DeepClone(),
        string s => JsonValue.Create(s),
        bool b => JsonValue.Create(b),
        int i => JsonValue.Create(i),
        long l => JsonValue.Create(l),
        double d => JsonValue.Create(d),
        decimal m => JsonValue.Create(m),
        DateTime t => JsonValue.Create(t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")),
        System.Collections.IEnumerable e => A(e.Cast<object>()),
        _ => JsonSerializer.SerializeToNode(v, Db.Json)
    };

    public static string Str(JsonNode n) => n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

    public static decimal? Dec(JsonNode n) => n is JsonValue v
        ? (v.TryGetValue<decimal>(out var d) ? d : decimal.TryParse(Str(n), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : null)
        : null;

    public static int? Int(JsonNode n) => Dec(n) is decimal d ? (int)d : null;

    public static bool? Bool(JsonNode n) => n is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    public static decimal Money(decimal d) => Math.Round(d, 2, MidpointRounding.AwayFromZero);

    /// <summary>Copies the c_* attributes of a request body into a store; a null value removes one.</summary>
    public static void Custom(JsonNode body, JsonObject into, params string[] except)
    {
        if (body is not JsonObject o)
        {
            return;
        }
        foreach (var (k, v) in o.ToList())
        {
            if (k.StartsWith("c_") && !except.Contains(k))
            {
                if (v == null)
                {
                    into.Remove(k);
                }
                else
                {
                    into[k] = v.DeepClone();
                }
            }
        }
    }

    /// <summary>Adds the stored c_* attributes to a document.</summary>
    public static JsonObject With(this JsonObject doc, JsonObject custom)
    {
        foreach (var (k, v) in custom)
        {
            doc[k] = v?.DeepClone();
        }
        return doc;
    }
}

// ---- catalogue (read from catalogue.json) ----

public class Settings
{
    public string ApiVersion, ClientId, BasicAuthUser, BasicAuthPassword, DataApiClient, DataApiSecret,
        SubscriptionKeyHeader, SubscriptionKey, SmartyAuthId, SmartyAuthToken, BranchKey, EinsteinRecommender, OffersBrand;
}

public class SiteDef
{
    public string Id, Country, Currency, Storefront, ListBook, SaleBook;
    public decimal DefaultTaxRate;
}

public class CatDef
{
    public string Id, Name, Css, Thumbnail, Image;
    public bool Menu = true;
    public List<CatDef> Children = new();
    public CatDef Parent;
}

public class ColorDef
{
    public string Value, Name, Family;
}

public class ProductDef
{
    public string Id, Name, ShortDescription, LongDescription, ComingSoon, Created;
    public List<string> Categories = new(), Sizes = new(), Drops = new();
    public List<ColorDef> Colors = new();
    public Dictionary<string, decimal[]> Prices = new();
    public Dictionary<string, int> Stock = new();
    public bool Video, GiftCard, NotSellable;
}

public class Variant
{
    public string Id, Color, Size, Drop;
    public ProductDef P;
}

public class SetDef
{
    public string Id, Name, Image, Created;
    public List<string> Categories = new(), Products = new();
    public Dictionary<string, List<string>> VisibleIn = new();
}

public class PromoDef
{
    public string Id, Name, Type, Coupon, StartDate, EndDate, Callout;
    public decimal Percent, Amount, Threshold;
    public int MaxBonusItems = 1;
    public List<string> Categories = new(), Products = new(), Methods = new(), BonusProducts = new();

    public bool Active => (StartDate == null || Db.Utc(StartDate) <= DateTime.UtcNow) && (EndDate == null || Db.Utc(EndDate) >= DateTime.UtcNow);
}

public class ShipDef
{
    public string Id, Name, Description, Arrival;
    public Dictionary<string, decimal> Prices = new();
    public bool StorePickup, Default;
}

public class StoreDef
{
    public string Id, Name, Address1, Address2, City, StateCode, PostalCode, CountryCode, Phone;
    public double Latitude, Longitude;
    public Dictionary<string, int> Stock = new();
}

public class PointDef
{
    public string Id, Name, Network, Type, Street1, Street2, City, Region, Postcode;
    public double Latitude, Longitude;
}

public class StreetDef
{
    public string Street, City, State, Zipcode, Dpv = "Y", RecordType = "S";
}

public class GiftCardDef
{
    public string Number, Pin;
    public decimal Balance;
}

public class OfferDef
{
    public string Id, Kind, PosCode, EcomCode, Brand, Country, Cta, ImageEn, ImageFr, StartDate, EndDate;
}

public class CardTypeDef
{
    public string CardType, Name;
    public List<string> NumberLengths = new(), NumberPrefixes = new();
    public int SecurityCodeLength;
}

public class Catalogue
{
    public Settings Settings;
    public List<SiteDef> Sites = new();
    public List<CatDef> Categories = new();
    public List<ProductDef> Products = new();
    public List<SetDef> Sets = new();
    public List<PromoDef> Promotions = new();
    public List<ShipDef> ShippingMethods = new();
    public List<StoreDef> Stores = new();
    public List<PointDef> CollectPoints = new();
    public Dictionary<string, double[]> Postcodes = new();
    public List<StreetDef> Streets = new();
    public List<GiftCardDef> GiftCards = new();
    public List<OfferDef> Offers = new();
    public List<CardTypeDef> CardTypes = new();
    public Dictionary<string, string> PaymentMethods = new();
    public Dictionary<string, decimal> TaxRates = new();
    public Dictionary<string, string> Upcs = new();
    public Dictionary<string, JsonObject> BranchLinks = new();
    public List<Customer> Customers = new();
}

// ---- live state ----

public class Loyalty
{
    public string CardNumber, RewardExpiration;
    public int Level;
    public decimal Points, Awards;
}

public class Card
{
    public string Id, CardType, Number, SecurityCode;
    public int ExpirationMonth, ExpirationYear;

    public string Masked => new string('*', Number.Length - 4) + Number[^4..];
}

public class WishItem
{
    public string Id, ProductId;
    public int Quantity = 1;
}

public class Customer
{
    public string CustomerId, CustomerNo, Email, Password, FirstName, LastName, Birthday, PhoneHome, Sscid, WishlistId;
    public int Gender;
    public bool Guest, Legacy, Migrated, Subscribed;
    public DateTime Created = DateTime.UtcNow;
    public DateTime? PasswordResetRequested;
    public Dictionary<string, Loyalty> Loyalty = new();
    public List<JsonObject> Addresses = new();
    public List<Card> Cards = new();
    public List<WishItem> Wishlist = new();
    public List<string> Offers = new();
    public List<JsonObject> History = new();
    public JsonObject Custom = new();
}

public class Token
{
    public Customer C;
    public DateTime Expires;
    public bool Revoked;
}

public class Item
{
    public string Id, ProductId, ShipmentId, StoreId, BonusLineId;
    public int Qty;
    public JsonObject Custom = new();
}

public class Shipment
{
    public string Id, MethodId;
    public JsonObject Address;
    public JsonObject Custom = new();
}

public class Payment
{
    public string Id, MethodId;
    public decimal? Amount;
    public JsonObject Data = new();
}

public class Basket
{
    public string Id, SiteId, Email;
    public Customer C;
    public DateTime Created = DateTime.UtcNow, Modified = DateTime.UtcNow;
    public List<Item> Items = new();
    public List<Shipment> Shipments = new() { new Shipment { Id = "me" } };
    public List<(string Id, string Code)> Coupons = new();
    public JsonObject Billing;
    public List<Payment> Payments = new();
    public JsonObject Custom = new();
    public bool Reward;
    public string KlarnaSession, KlarnaToken;
    public int Seq;
}

public class Order
{
    public string No, SiteId;
    public Customer C;
    public DateTime Created;
    public JsonObject Doc;
}

/// <summary>All state of the stand-in servers, with lookups over the catalogue.</summary>
public class Db
{
    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    public Catalogue Cat;
    public Settings Set => Cat.Settings;
    public TimeSpan TokenLifetime;
    public List<Customer> Customers;
    public Dictionary<string, Token> Tokens = new();
    public Dictionary<string, DateTime> DataTokens = new();
    public List<Basket> Baskets = new();
    public List<Order> Orders = new();
    public Dictionary<string, JsonObject> NotifyMe = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> Stock = new();
    public Dictionary<string, decimal> GiftBalances = new();
    public List<JsonObject> RapidOnboarding = new();
    public Dictionary<string, Variant> Variants = new();
    public Dictionary<string, CatDef> Categories = new();
    public int NextCustomerNo = 1001, NextOrderNo = 1001, NextId = 1;
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

    public Db(string cataloguePath, TimeSpan tokenLifetime)
    {
        Cat = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(cataloguePath), Json);
        TokenLifetime = tokenLifetime;
        Customers = Cat.Customers;
        void Index(CatDef c, CatDef parent)
        {
            c.Parent = parent;
            Categories[c.Id] = c;
            c.Children.ForEach(ch => Index(ch, c));
        }
        Index(new CatDef { Id = "root", Name = "Root", Children = Cat.Categories }, null);
        foreach (var p in Cat.Products)
        {
            foreach (var col in p.Colors)
            {
                foreach (var size in p.Sizes)
                {
                    foreach (var drop in p.Drops.Count == 0 ? new List<string> { null } : p.Drops)
                    {
                        var v = new Variant { Id = $"{p.Id}-{col.Value}-{size}" + (drop == null ? "" : "-" + drop), Color = col.Value, Size = size, Drop = drop, P = p };
                        Variants[v.Id] = v;
                        Stock[v.Id] = p.Stock.TryGetValue(v.Id, out var n) || p.Stock.TryGetValue(size, out n) || p.Stock.TryGetValue("*", out n) ? n : 0;
                    }
                }
            }
        }
        Cat.GiftCards.ForEach(g => GiftBalances[g.Number] = g.Balance);
        NextCustomerNo += Customers.Count;
    }

    public string NewId(string prefix) => prefix + (NextId++).ToString("D4") + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();

    // ---- sites ----

    public SiteDef Site(string id) => Cat.Sites.FirstOrDefault(s => s.Id == id)
        ?? throw ApiError.Fault(404, "SiteNotFoundException", $"No site with the id '{id}' exists.");

    public SiteDef SiteByStorefront(string sf) => Cat.Sites.FirstOrDefault(s => s.Storefront == sf)
        ?? throw new ApiError(404, J.O(("success", false), ("statusItems", new[] { J.O(("message", $"Unknown storefront '{sf}'")) })));

    // ---- tokens ----

    public string Issue(Customer c)
    {
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var now = DateTimeOffset.UtcNow;
        var exp = now + TokenLifetime;
        var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        var body = B64(JsonSerializer.SerializeToUtf8Bytes(new { sub = c.CustomerId, iss = "stubs/Server", iat = now.ToUnixTimeSeconds(), exp = exp.ToUnixTimeSeconds(), jti = Guid.NewGuid().ToString("N") }));
        var token = head + "." + body + "." + B64(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(head + "." + body)));
        Tokens[token] = new Token { C = c, Expires = exp.UtcDateTime };
        return token;
    }

    /// <summary>The token's record; 401 InvalidAccessTokenException if unknown, revoked or its customer gone, 401 ExpiredTokenException if expired (unless allowed).</summary>
    public Token Check(string token, bool allowExpired = false)
    {
        if (string.IsNullOrEmpty(token) || !Tokens.TryGetValue(token, out var t) || t.Revoked || !Customers.Contains(t.C))
        {
            throw ApiError.Fault(401, "InvalidAccessTokenException", "The access token is invalid.");
        }
        if (!allowExpired && t.Expires < DateTime.UtcNow)
        {
            throw ApiError.Fault(401, "ExpiredTokenException", "The access token has expired.");
        }
        return t;
    }

    public void Revoke(Customer c)
    {
        foreach (var t in Tokens.Values.Where(t => t.C == c))
        {
            t.Revoked = true;
        }
    }

    // ---- catalogue lookups ----

    /// <summary>Resolves a master, variation group (master-colour) or variant id: (product, colour or null, variant or null).</summary>
    public (ProductDef P, string Color, Variant V) Find(string id)
    {
        if (id == null)
        {
            return default;
        }
        if (Variants.TryGetValue(id, out var v))
        {
            return (v.P, v.Color, v);
        }
        var p = Cat.Products.FirstOrDefault(x => x.Id == id);
        if (p != null)
        {
            return (p, null, null);
        }
        p = Cat.Products.FirstOrDefault(x => id.StartsWith(x.Id + "-") && x.Colors.Any(c => x.Id + "-" + c.Value == id));
        return p == null ? default : (p, id[(p.Id.Length + 1)..], null);
    }

    public IEnumerable<Variant> VariantsOf(ProductDef p, string color = null) =>
        Variants.Values.Where(v => v.P == p && (color == null || v.Color == color));

    public decimal ListPrice(ProductDef p, SiteDef s) => p.Prices.TryGetValue(s.Currency, out var a) ? a[0] : 0;

    public decimal SalePrice(ProductDef p, SiteDef s) => p.Prices.TryGetValue(s.Currency, out var a) ? a[^1] : 0;

    public bool InCategory(IEnumerable<string> cats, string catId) =>
        cats.Any(c => Categories.TryGetValue(c, out var d) && Ancestors(d).Any(a => a.Id == catId));

    public IEnumerable<CatDef> Ancestors(CatDef c)
    {
        for (; c != null; c = c.Parent)
        {
            yield return c;
        }
    }

    public StoreDef Store(string id) => Cat.Stores.FirstOrDefault(s => s.Id == id);

    public int StoreStock(StoreDef s, string variantId)
    {
        var v = Variants.GetValueOrDefault(variantId);
        return s.Stock.TryGetValue(variantId, out var n) || (v != null && s.Stock.TryGetValue(v.P.Id, out n)) ? n : 0;
    }

    public string Image(string imageBase, string file) => $"{imageBase}upload/f_auto,q_auto/NA/Style/ECOMM/{file}";

    public Customer ByEmail(string email) => Customers.FirstOrDefault(c => !c.Guest && string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase));

    public static DateTime Utc(string s) => DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture,
        System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);

    public static double Miles(double lat1, double lng1, double lat2, double lng2)
    {
        static double R(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lng2 - lng1) / 2), 2);
        return 3958.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
}

/// <summary>One request: route, query, headers, parsed body and the auth checks the servers make.</summary>
public class Call
{
    public HttpContext Http;
    public Db Db;
    public JsonNode Body;
    public string Text;

    public JsonObject Obj => Body as JsonObject;

    public string R(string k) => Http.Request.RouteValues[k]?.ToString();

    public string Q(string k) => Http.Request.Query.TryGetValue(k, out var v) ? v.ToString() : null;

    /// <summary>A query value decoded without turning '+' into a space (for emails the app sends unencoded).</summary>
    public string QRaw(string k) => (Http.Request.QueryString.Value ?? "").TrimStart('?').Split('&')
        .Select(p => p.Split('=', 2)).Where(p => p[0] == k).Select(p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : "")).FirstOrDefault();

    public string H(string k) => Http.Request.Headers.TryGetValue(k, out var v) ? v.ToString() : null;

    public string S(string k) => J.Str(Obj?[k]);

    public SiteDef Site => Db.Site(R("site"));

    public string Version => (R("ver") ?? Db.Set.ApiVersion).Replace('_', '.');

    public string ImageBase => $"{Http.Request.Scheme}://{Http.Request.Host}/images/";

    public string Bearer => H("Authorization") is string a && a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? a[7..].Trim() : null;

    public (string User, string Pass)? Basic
    {
        get
        {
            var a = H("Authorization");
            if (a == null || !a.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                var s = Encoding.UTF8.GetString(Convert.FromBase64String(a[6..].Trim()));
                var i = s.IndexOf(':');
                return i < 0 ? null : (s[..i], s[(i + 1)..]);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    /// <summary>Shop calls without a bearer token must name the client (header x-dw-client-id or query client_id).</summary>
    public void Client()
    {
        if (Bearer is string t && Db.Tokens.ContainsKey(t))
        {
            return;
        }
        var id = H("x-dw-client-id") ?? Q("client_id");
        if (id != Db.Set.ClientId)
        {
            throw ApiError.Fault(400, id == null ? "MissingClientIdException" : "InvalidClientIdException", "The request does not name a known client id.");
        }
    }

    /// <summary>The customer of the bearer token; when the path names a customer it must be the token's.</summary>
    public Customer Customer(string pathCustomerId = null)
    {
        var c = Db.Check(Bearer).C;
        if (pathCustomerId != null && pathCustomerId != c.CustomerId)
        {
            throw ApiError.Fault(403, "CustomerAccessForbiddenException", "The access token does not belong to this customer.");
        }
        return c;
    }

    public void SetToken(string token) => Http.Response.Headers["Authorization"] = "Bearer " + token;
}
