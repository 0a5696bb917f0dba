// Stand-in for the other servers: OCAPI Data API and its OAuth token host, ocapiex controllers, mobile API, mobile Ex (offers) API, Einstein, HubBox, SmartyStreets, video specs, Branch link read.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server;

/// <summary>Routes of every server other than the OCAPI Shop API.</summary>
public static class OtherApis
{
    private const string Data = "/s/-/dw/data/v{ver}";
    private const string Ex = "/s/{site}/{locale}/ocapiex";
    private const string Mobile = "/mobile/{storefront}";
    private const string Lg = "/lgapi/v2";

    public static void Map(Action<string, string, Func<Call, object>> on, Db db)
    {
        // ---- Data API OAuth (client credentials) ----
        on("POST", "/dwsso/oauth2/access_token", c =>
        {
            if (c.Basic is not { } b || b.User != db.Set.DataApiClient || b.Pass != db.Set.DataApiSecret)
            {
                return new Reply { Status = 401, Body = J.O(("error", "invalid_client"), ("error_description", "Client authentication failed")) };
            }
            if (!(c.Text ?? "").Split('&').Contains("grant_type=client_credentials"))
            {
                return new Reply { Status = 400, Body = J.O(("error", "unsupported_grant_type")) };
            }
            var token = "dat-" + Guid.NewGuid().ToString("N");
            db.DataTokens[token] = DateTime.UtcNow.AddSeconds(1799);
            return J.O(("access_token", token), ("scope", "mail"), ("token_type", "Bearer"), ("expires_in", 1799));
        });

        // ---- OCAPI Data API ----
        on("GET", Data + "/products/{code}", c =>
        {
            DataAuth(c);
            var site = db.Site(c.Q("site_id"));
            var code = c.R("code");
            var (p, color, v) = db.Find(code);
            if (p == null)
            {
                throw ApiError.Fault(404, "ProductNotFoundException", $"No product with the id '{code}'.");
            }
            var col = p.Colors.FirstOrDefault(x => x.Value == color) ?? p.Colors.First();
            return J.O(("_v", c.Version), ("_type", "product"), ("id", code), ("name", J.O(("default", p.Name))),
                ("image", J.O(("abs_url", db.Image(c.ImageBase, $"{p.Id}-{col.Value}-1")))), ("c_obdenoColorGroup", color == null ? null : col.Name),
                ("c_obdenoSize", v?.Size), ("price", db.SalePrice(p, site)),
                ("product_sets", db.Cat.Sets.Where(s => s.Products.Contains(p.Id)).Select(s => J.O(("id", s.Id), ("creation_date", s.Created),
                    ("name", J.O(("default", s.Name))), ("image", J.O(("abs_url", db.Image(c.ImageBase, s.Image))))))));
        });
        on("DELETE", Data + "/customer_lists/{list}/customers/{no}", c =>
        {
            DataAuth(c);
            var cust = db.Customers.FirstOrDefault(x => !x.Guest && x.CustomerNo == c.R("no"))
                ?? throw ApiError.Fault(404, "CustomerNotFoundException", $"No customer with the number '{c.R("no")}'.");
            db.Revoke(cust);
            db.Customers.Remove(cust);
            db.Baskets.RemoveAll(b => b.C == cust);
            db.Orders.RemoveAll(o => o.C == cust);
            return null;
        });
        on("GET", Data + "/custom_objects/{type}/{key}", c =>
        {
            DataAuth(c);
            return db.NotifyMe.TryGetValue(c.R("type") + "/" + c.R("key"), out var o) ? o
                : throw ApiError.Fault(404, "CustomObjectNotFoundException", $"No custom object '{c.R("type")}' with the key '{c.R("key")}'.");
        });
        on("PUT", Data + "/custom_objects/{type}/{key}", c =>
        {
            DataAuth(c);
            var o = (c.Obj ?? new JsonObject()).DeepClone().AsObject().With(J.O(("_v", c.Version), ("_type", "custom_object"),
                ("object_type", c.R("type")), ("key_value_string", c.R("key"))));
            // In this stub key_property falls back to email for every object type, unlike the
            // OCAPI Data API, where the key attribute comes from the custom object type's
            // definition.
            o["key_property"] ??= "email";
            db.NotifyMe[c.R("type") + "/" + c.R("key")] = o;
            return o;
        });

        // ---- OCAPI Ex (custom controllers) ----
        on("POST", Ex + "/loyaltyAccount", c =>
        {
            ExAuth(c);
            var cust = db.Customers.FirstOrDefault(x => !x.Guest && x.CustomerNo == c.S("customerNo"))
                ?? throw ApiError.Fault(404, "CustomerNotFoundException", $"No customer with the number '{c.S("customerNo")}'.");
            var region = c.Site.Country == "US" ? "US" : "CA";
            if (!cust.Loyalty.ContainsKey(region))
            {
                cust.Loyalty[region] = new Loyalty { CardNumber = (region == "US" ? "77" : "78") + cust.CustomerNo.PadLeft(10, '0'), Level = 1 };
            }
            cust.Subscribed |= J.Bool(c.Obj?["addguesslist"]) == true;
            return ShopApi.CustomerDoc(db, c, cust);
        });
        on("GET", Ex + "/CustomerRegistration", c =>
        {
            ExAuth(c);
            var cust = db.ByEmail(c.Q("email"));
            return J.O(("registered", cust != null), ("legacy", cust?.Legacy == true), ("migrated", cust?.Migrated == true));
        });
        on("POST", Ex + "/CheckBalance", c =>
        {
            ExAuth(c);
            var card = db.Cat.GiftCards.FirstOrDefault(g => g.Number == c.S("cardNo") && g.Pin == c.S("cardPin"));
            return card == null ? J.O(("fault", J.O(("type", "InvalidGiftCardException"), ("message", "The gift card number or PIN is wrong."))))
                : J.O(("result", J.O(("cardNo", card.Number), ("balance", db.GiftBalances[card.Number]))));
        });
        on("POST", Ex + "/searchStocks", c =>
        {
            ExAuth(c);
            var pid = c.S("productId");
            if (!db.Variants.ContainsKey(pid ?? ""))
            {
                throw ApiError.Fault(404, "ProductNotFoundException", $"No product with the id '{pid}'.");
            }
            double? lat = (double?)J.Dec(c.Obj?["latitude"]), lng = (double?)J.Dec(c.Obj?["longitude"]);
            var radius = (double?)J.Dec(c.Obj?["distanceRadius"]) ?? 250;
            var stores = c.S("storeId") is string sid
                ? db.Cat.Stores.Where(s => s.Id == sid).Select(s => (s, d: 0.0))
                : db.Cat.Stores.Select(s => (s, d: lat == null || lng == null ? double.MaxValue : Db.Miles(lat.Value, lng.Value, s.Latitude, s.Longitude)))
                    .Where(x => x.d <= radius).OrderBy(x => x.d);
            var hits = stores.Select(x => J.O(
                ("store", J.O(("id", x.s.Id), ("name", x.s.Name), ("distance", Math.Round(x.d, 1)), ("phone", x.s.Phone),
                    ("address", J.O(("address1", x.s.Address1), ("address2", x.s.Address2), ("city", x.s.City), ("stateCode", x.s.StateCode), ("postalCode", x.s.PostalCode))))),
                ("stock", J.O(("productId", pid), ("quantityAvailable", Math.Max(0, db.StoreStock(x.s, pid)))))));
            return J.O(("hits", J.Req(hits)));
        });
        on("GET", Ex + "/product", c =>
        {
            ExAuth(c);
            return db.Cat.Upcs.TryGetValue(c.Q("id") ?? "", out var pid) ? J.O(("productId", pid))
                : J.O(("fault", J.O(("type", "EmptySearchHitsException"), ("message", $"No product has the UPC '{c.Q("id")}'."))));
        });

        // ---- mobile API ----
        on("GET", Mobile + "/loyalty/transactionHistory", c =>
        {
            var (cust, site) = MobileAuth(c);
            return Ok(History(c, cust, site).Select(o => J.O(("orderNumber", J.Str(o["customerOrderNumber"])), ("transactionDate", J.Str(o["orderDate"])),
                ("transactionTotal", J.Dec(o["summary"]?["totalAmount"]) ?? 0))));
        });
        on("GET", Mobile + "/loyalty/customer", c =>
        {
            var (cust, site) = MobileAuth(c);
            var l = cust.Loyalty.GetValueOrDefault(site.Country == "US" ? "US" : "CA");
            return Ok(J.O(("customer", J.O(("email", cust.Email), ("firstName", cust.FirstName), ("lastName", cust.LastName),
                ("signupDate", cust.Created.ToString("yyyy-MM-dd")), ("birthDate", cust.Birthday), ("loyaltyCardNumber", l?.CardNumber)))));
        });
        on("GET", Mobile + "/order/history", c =>
        {
            var (cust, site) = MobileAuth(c);
            var first = Math.Max(1, int.TryParse(c.Q("first"), out var f) ? f : 100);
            var page = History(c, cust, site).Skip(first * Math.Max(0, int.TryParse(c.Q("offset"), out var o) ? o : 0)).Take(first).ToList();
            return Ok(J.O(("count", page.Count), ("items", J.Req(page))));
        });

        // ---- mobile Ex API (offers) ----
        on("GET", Lg + "/coupons", c =>
        {
            db.Check(c.Bearer);
            var cust = db.ByEmail(c.QRaw("email"));
            return J.A(db.Cat.Offers.Where(x => cust?.Offers.Contains(x.Id) == true && Brand(c, x)).Select(OfferDoc));
        });
        on("GET", Lg + "/signup_ecom_coupons", c =>
        {
            db.Check(c.Bearer);
            return J.A(db.Cat.Offers.Where(x => x.Kind == "signup" && Brand(c, x)).Select(OfferDoc));
        });
        on("GET", Lg + "/InjectEcomCoupon", c => Inject(c, "ro"));
        on("GET", Lg + "/InjectEcomSignupCoupon", c => Inject(c, "signup"));
        on("GET", Lg + "/InjectStoreCoupon", c => Inject(c, "store"));
        on("POST", Lg + "/rapid_onboarding", c =>
        {
            db.Check(c.Bearer);
            var rec = (c.Obj ?? new JsonObject()).DeepClone().AsObject();
            db.RapidOnboarding.Add(rec);
            return rec;
        });

        // ---- Einstein recommendations ----
        on("POST", "/einstein/personalization/recs/{realm}/{recommender}", c =>
        {
            if (c.H("clientId") != db.Set.ClientId)
            {
                return new Reply { Status = 401, Body = J.O(("error", "The clientId header is missing or unknown.")) };
            }
            var realm = c.R("realm");
            db.Site(realm.StartsWith("bdrr-") ? realm[5..] : realm);
            if (c.R("recommender") != db.Set.EinsteinRecommender)
            {
                return new Reply { Status = 404, Body = J.O(("error", $"No recommender '{c.R("recommender")}'.")) };
            }
            var ids = (c.Obj?["products"] as JsonArray ?? new JsonArray()).Select(x => J.Str(x?["id"])).ToList();
            // Recommendations here come only from category overlap with the posted products:
            // shared categories rank first, then shared parent categories. The list is capped at
            // eight, never includes gift cards and leaves out the posted products themselves.
            // Einstein instead ranks with recommenders trained on shopper activity.
            var inputs = ids.Select(id => db.Find(id).P).Where(p => p != null).ToList();
            var recs = db.Cat.Products.Where(p => !inputs.Contains(p) && !p.GiftCard)
                .OrderByDescending(p => inputs.Sum(i => i.Categories.Intersect(p.Categories).Count()))
                .ThenByDescending(p => inputs.Sum(i => i.Categories.Count(ic => db.InCategory(p.Categories, db.Categories[ic].Parent?.Id ?? ic))))
                .Take(8);
            return J.O(("recoUUID", Guid.NewGuid().ToString()), ("recs", J.Req(recs.Select(p => J.O(("id", $"{p.Id}-{p.Colors[0].Value}"), ("product_name", p.Name))))));
        });

        // ---- HubBox collect points ----
        on("GET", "/hubbox/nearest", c =>
        {
            static double? Num(string s) => double.TryParse(s?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
            double? lat = Num(c.Q("lat")), lng = Num(c.Q("lng"));
            var query = c.Q("query")?.Trim();
            if (query != null)
            {
                var key = db.Cat.Postcodes.Keys.FirstOrDefault(k => string.Equals(k.Replace(" ", ""), query.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
                (lat, lng) = key == null ? ((double?)null, (double?)null) : (db.Cat.Postcodes[key][0], db.Cat.Postcodes[key][1]);
            }
            var dist = Num(c.Q("dist")) ?? 50;
            var size = (int)(Num(c.Q("size")) ?? 10);
            var page = (int)(Num(c.Q("page")) ?? 0);
            var points = lat == null || lng == null ? new List<(PointDef p, double d)>()
                : db.Cat.CollectPoints.Select(p => (p, d: Db.Miles(lat.Value, lng.Value, p.Latitude, p.Longitude))).Where(x => x.d <= dist).OrderBy(x => x.d).ToList();
            return J.O(("_embedded", J.O(("collectPoints", J.Req(points.Skip(page * size).Take(size).Select(x => J.O(("id", x.p.Id), ("name", x.p.Name),
                    ("distance", Math.Round(x.d, 2)), ("coordinates", J.O(("lat", x.p.Latitude), ("lng", x.p.Longitude))),
                    ("meta", J.O(("network", x.p.Network), ("type", x.p.Type))),
                    ("address", J.O(("street1", x.p.Street1), ("street2", x.p.Street2), ("city", x.p.City), ("region", x.p.Region), ("postcode", x.p.Postcode))))))))),
                ("page", J.O(("size", size), ("totalElements", points.Count), ("totalPages", (points.Count + size - 1) / Math.Max(size, 1)), ("number", page))));
        });

        // ---- SmartyStreets US street address ----
        on("GET", "/smartystreets/street-address", c =>
        {
            if (c.Q("auth-id") != db.Set.SmartyAuthId || c.Q("auth-token") != db.Set.SmartyAuthToken)
            {
                return new Reply { Status = 401, Body = J.O(("errors", new[] { J.O(("message", "Unauthorized: the auth-id and auth-token are not valid.")) })) };
            }
            var street = Norm(c.Q("street"));
            var zip = (c.Q("zipcode") ?? "").Trim();
            JsonObject Candidate(string dpv, string recordType, StreetDef s) => J.O(("input_index", 0), ("candidate_index", 0),
                ("delivery_line_1", s?.Street ?? c.Q("street")), ("last_line", s == null ? null : $"{s.City} {s.State} {s.Zipcode}"),
                ("components", s == null ? null : J.O(("city_name", s.City), ("state_abbreviation", s.State), ("zipcode", s.Zipcode))),
                ("metadata", J.O(("record_type", recordType))), ("analysis", J.O(("dpv_match_code", dpv))));
            // A street line starting with BOX or PO BOX always gets a valid P-record candidate
            // with no city, state or ZIP. Any other line matches only the catalogue's street list
            // after Norm, and when nothing matches the stub still returns one candidate with
            // dpv_match_code N. The SmartyStreets service checks addresses against USPS data and,
            // by default, returns an empty array when nothing matches.
            if (Regex.IsMatch(street, @"^(P ?O )?BOX \d+"))
            {
                return J.A(new[] { Candidate("Y", "P", null) });
            }
            var match = db.Cat.Streets.FirstOrDefault(s => Norm(s.Street) == street
                && (s.Zipcode == (zip.Length >= 5 ? zip[..5] : zip) || (Norm(s.City) == Norm(c.Q("city")) && string.Equals(s.State, c.Q("state"), StringComparison.OrdinalIgnoreCase))));
            return J.A(new[] { match == null ? Candidate("N", null, null) : Candidate(match.Dpv, match.RecordType, match) });
        });

        // ---- video specs ----
        on("GET", "/video/list/{file}", c =>
        {
            var m = Regex.Match(c.R("file"), "^NA-ECOMM-(.+)\\.json$");
            var hit = db.Cat.Products.Where(p => p.Video).SelectMany(p => p.Colors.Select(col => (p, col)))
                .FirstOrDefault(x => m.Success && new[] { "1", "2", "sw" }.Any(s => $"{x.p.Id}-{x.col.Value}-{s}" == m.Groups[1].Value));
            return hit.p == null ? new Reply { Status = 404, Body = J.O(("error", J.O(("message", $"Resource not found - {c.R("file")}")))) }
                : J.O(("resources", new[] { J.O(("public_id", $"NA/Style/ECOMM/video/{hit.p.Id}-{hit.col.Value}"), ("format", "mp4"),
                    ("resource_type", "video"), ("type", "upload")) }));
        });

        // ---- Branch link read ----
        on("GET", "/branch/v1/url", c =>
        {
            if (c.Q("branch_key") != db.Set.BranchKey)
            {
                return new Reply { Status = 400, Body = J.O(("error", J.O(("code", 400), ("message", "Invalid or missing app id, Branch key, or secret")))) };
            }
            var url = c.Q("url") ?? "";
            if (db.Cat.BranchLinks.TryGetValue(url, out var data))
            {
                return J.O(("url", url), ("type", 0), ("data", data));
            }
            // A URL that is not in the catalogue still answers with its own query parameters as
            // the link data. Branch only returns data for links it created.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Query.Length > 1)
            {
                return J.O(("url", url), ("type", 0), ("data", J.O(uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2))
                    .Select(p => (Uri.UnescapeDataString(p[0]), (object)Uri.UnescapeDataString(p.Length > 1 ? p[1].Replace('+', ' ') : ""))).ToArray())));
            }
            return new Reply { Status = 404, Body = J.O(("error", J.O(("code", 404), ("message", $"The link '{url}' was not found.")))) };
        });
    }

    private static readonly Dictionary<string, string> Abbrev = new()
    {
        ["AVENUE"] = "AVE", ["STREET"] = "ST", ["ROAD"] = "RD", ["LANE"] = "LN", ["DRIVE"] = "DR", ["BOULEVARD"] = "BLVD", ["COURT"] = "CT",
        ["PLACE"] = "PL", ["PLAZA"] = "PLZ", ["FIFTH"] = "5TH", ["WEST"] = "W", ["EAST"] = "E", ["NORTH"] = "N", ["SOUTH"] = "S", ["NORTHWEST"] = "NW"
    };

    /// <summary>Upper case, no punctuation, USPS street abbreviations ("350 Fifth Avenue" and "350 5th Ave." compare equal).</summary>
    private static string Norm(string s) => string.Join(" ", Regex.Replace((s ?? "").ToUpperInvariant(), "[^A-Z0-9 ]", " ")
        .Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => Abbrev.GetValueOrDefault(w, w))).Replace("POST OFFICE", "PO");

    private static void DataAuth(Call c)
    {
        if (c.Bearer is not string t || !c.Db.DataTokens.TryGetValue(t, out var exp) || exp < DateTime.UtcNow)
        {
            throw ApiError.Fault(401, "InvalidAccessTokenException", "The access token is missing, unknown or expired.");
        }
    }

    private static void ExAuth(Call c)
    {
        c.Db.Site(c.R("site"));
        if (c.H("x-dw-client-id") != c.Db.Set.ClientId || c.Basic is not { } b || b.User != c.Db.Set.BasicAuthUser || b.Pass != c.Db.Set.BasicAuthPassword)
        {
            throw ApiError.Fault(401, "AuthenticationFailedException", "The client id or basic credentials are wrong.");
        }
    }

    private static (Customer, SiteDef) MobileAuth(Call c)
    {
        var site = c.Db.SiteByStorefront(c.R("storefront"));
        if (c.H(c.Db.Set.SubscriptionKeyHeader) != c.Db.Set.SubscriptionKey)
        {
            throw new ApiError(401, J.O(("statusCode", 401), ("message", "Access denied due to missing or invalid subscription key.")));
        }
        try
        {
            return (c.Db.Check(c.Bearer).C, site);
        }
        catch (ApiError e)
        {
            throw new ApiError(401, J.O(("name", "AuthenticationError"), ("message", J.Str(e.Body["fault"]?["message"]))));
        }
    }

    private static JsonObject Ok(object result) => J.O(("success", true), ("statusItems", J.Req(new JsonArray())), ("result", J.Req(result)));

    /// <summary>The customer's orders in the mobile API's shape (seeded history plus orders placed on the site), newest first, within startDate..endDate when those parse.</summary>
    private static IEnumerable<JsonObject> History(Call c, Customer cust, SiteDef site)
    {
        var db = c.Db;
        static DateTime? Date(string s) => new[] { CultureInfo.InvariantCulture, new CultureInfo("en-US"), new CultureInfo("fr-CA"), new CultureInfo("en-CA") }
            .Select(ci => DateTime.TryParse(s, ci, DateTimeStyles.AdjustToUniversal, out var d) ? d : (DateTime?)null).FirstOrDefault(d => d != null);
        DateTime? from = Date(c.Q("startDate")), to = Date(c.Q("endDate"));
        var placed = db.Orders.Where(o => o.C == cust && o.SiteId == site.Id).Select(o =>
        {
            var doc = o.Doc;
            var items = doc["product_items"].AsArray().OfType<JsonObject>().ToList();
            var sub = J.Dec(doc["product_sub_total"]) ?? 0;
            var orderDiscount = -(doc["order_price_adjustments"] as JsonArray ?? new JsonArray()).Sum(a => J.Dec(a["price"]) ?? 0);
            var addr = doc["shipments"]?[0]?["shipping_address"];
            return J.O(("customerOrderNumber", o.No), ("orderDate", o.Created),
                ("summary", J.O(("fulfillmentStatus", "Pending"), ("taxTotal", J.Dec(doc["tax_total"])), ("shippingTotal", J.Dec(doc["shipping_total"])),
                    ("totalAmount", J.Dec(doc["order_total"])))),
                ("orderItems", J.Req(items.SelectMany(i =>
                {
                    var v = db.Variants[J.Str(i["product_id"])];
                    var qty = J.Int(i["quantity"]) ?? 1;
                    var after = J.Dec(i["price_after_item_discount"]) ?? 0;
                    var unit = J.Dec(i["base_price"]) ?? 0;
                    return Enumerable.Range(0, qty).Select(_ => J.O(("sku", J.O(("id", v.Id), ("productName", v.P.Name), ("productCode", $"{v.P.Id}-{v.Color}"),
                            ("color", J.O(("name", v.P.Colors.First(x => x.Value == v.Color).Name))), ("size", J.O(("name", v.Size))))),
                        ("status", "Pending"), ("unitShipped", 0), ("unitCanceled", 0), ("unitRejected", 0), ("unitListPrice", db.ListPrice(v.P, site)),
                        ("unitPrice", unit), ("unitItemDiscount", J.Money(unit - after / qty)),
                        ("unitOrderDiscount", sub == 0 ? 0 : J.Money(orderDiscount * after / sub / qty))));
                }))),
                ("shippingInfo", addr == null ? null : J.O(("firstName", J.Str(addr["first_name"])), ("lastName", J.Str(addr["last_name"])),
                    ("addressLine1", J.Str(addr["address1"])), ("addressLine2", J.Str(addr["address2"])), ("city", J.Str(addr["city"])),
                    ("stateProvince", J.Str(addr["state_code"])), ("postalCode", J.Str(addr["postal_code"])))));
        });
        return cust.History.Select(h => (JsonObject)h.DeepClone()).Concat(placed)
            .Select(h => (h, d: DateTime.TryParse(J.Str(h["orderDate"]), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue))
            .Where(x => (from == null || x.d >= from) && (to == null || x.d <= to.Value.AddDays(1)))
            .OrderByDescending(x => x.d).Select(x => x.h).ToList();
    }

    private static bool Brand(Call c, OfferDef o) => c.Q("brand") == null || string.Equals(o.Brand, c.Q("brand"), StringComparison.OrdinalIgnoreCase);

    private static JsonObject OfferDoc(OfferDef o) => J.O(("id", o.Id), ("pos_code", o.PosCode), ("ecom_code", o.EcomCode), ("brand", J.Req(o.Brand)),
        ("country", o.Country), ("cta", o.Cta), ("image_en", J.Req(o.ImageEn)), ("image_fr", J.Req(o.ImageFr)),
        ("start_date", J.Req(o.StartDate)), ("end_date", J.Req(o.EndDate)));

    /// <summary>Adds the offers of one kind (for the brand, and region for store coupons) to the member's wallet, once; answers the first such offer.</summary>
    private static JsonObject Inject(Call c, string kind)
    {
        var db = c.Db;
        db.Check(c.Bearer);
        var cust = db.ByEmail(c.QRaw("email")) ?? throw ApiError.Fault(404, "CustomerNotFoundException", $"No member with the email '{c.QRaw("email")}'.");
        var region = c.Q("region");
        var offers = db.Cat.Offers.Where(o => o.Kind == kind && Brand(c, o) && (region == null || string.IsNullOrEmpty(o.Country)
            || string.Equals(o.Country, region, StringComparison.OrdinalIgnoreCase))).ToList();
        cust.Offers.AddRange(offers.Select(o => o.Id).Where(id => !cust.Offers.Contains(id)));
        return offers.Count == 0 ? new JsonObject() : OfferDoc(offers[0]);
    }
}
