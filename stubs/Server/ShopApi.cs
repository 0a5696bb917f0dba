// Stand-in for the OCAPI Shop API: customers and auth, addresses, saved cards, wishlists, categories, products, promotions and stores.
using System.Net;
using System.Text.Json.Nodes;

namespace Server;

/// <summary>OCAPI Shop API routes other than baskets and orders, plus the customer and product documents.</summary>
public static class ShopApi
{
    public const string Shop = "/s/{site}/dw/shop/v{ver}";
    private static readonly string[] AddressFields = { "address_id", "title", "first_name", "last_name", "full_name", "company_name", "address1", "address2", "city", "state_code", "postal_code", "country_code", "phone" };

    public static void Map(Action<string, string, Func<Call, object>> on, Db db)
    {
        // ---- auth & account ----
        on("POST", Shop + "/customers/auth", c =>
        {
            switch (c.S("type"))
            {
                case "credentials":
                {
                    c.Client();
                    var b = c.Basic;
                    var cust = b == null ? null : db.ByEmail(b.Value.User);
                    if (cust == null || cust.Password != b.Value.Pass)
                    {
                        throw ApiError.Fault(401, "AuthenticationFailedException", "The login or password is wrong.");
                    }
                    c.SetToken(db.Issue(cust));
                    return CustomerDoc(db, c, cust);
                }
                case "guest":
                {
                    c.Client();
                    var guest = new Customer { CustomerId = db.NewId("g"), Guest = true };
                    db.Customers.Add(guest);
                    c.SetToken(db.Issue(guest));
                    return CustomerDoc(db, c, guest);
                }
                case "refresh":
                {
                    var t = db.Check(c.Bearer, allowExpired: true);
                    t.Revoked = true;
                    c.SetToken(db.Issue(t.C));
                    return CustomerDoc(db, c, t.C);
                }
                default:
                    throw ApiError.Fault(400, "InvalidAuthTypeException", $"Unknown auth type '{c.S("type")}'.");
            }
        });
        on("DELETE", Shop + "/customers/auth", c =>
        {
            db.Check(c.Bearer, allowExpired: true).Revoked = true;
            return null;
        });
        on("POST", Shop + "/customers", c =>
        {
            c.Client();
            db.Check(c.Bearer);
            var body = c.Obj?["customer"] as JsonObject ?? new JsonObject();
            var login = J.Str(body["login"]) ?? J.Str(body["email"]);
            var password = c.S("password");
            if (string.IsNullOrWhiteSpace(login))
            {
                throw ApiError.Fault(400, "InvalidCustomerException", "The customer has no login.");
            }
            if (db.ByEmail(login) != null)
            {
                throw ApiError.Fault(400, "LoginAlreadyInUseException", $"The login '{login}' is already in use.");
            }
            if (password == null || password.Length < 5)
            {
                throw ApiError.Fault(400, "InvalidPasswordException", "The password must have at least 5 characters.");
            }
            var cust = new Customer
            {
                CustomerId = db.NewId("c"),
                CustomerNo = (db.NextCustomerNo++).ToString("D8"),
                Email = J.Str(body["email"]) ?? login,
                Password = password,
                FirstName = J.Str(body["first_name"]),
                LastName = J.Str(body["last_name"]),
                Birthday = J.Str(body["birthday"]),
                PhoneHome = J.Str(body["phone_home"]),
                Gender = J.Int(body["gender"]) ?? 0
            };
            db.Customers.Add(cust);
            c.SetToken(db.Issue(cust));
            return CustomerDoc(db, c, cust);
        });
        on("POST", Shop + "/customers/password_reset", c =>
        {
            c.Client();
            var cust = db.ByEmail(c.S("identification") ?? "");
            if (cust != null)
            {
                cust.PasswordResetRequested = DateTime.UtcNow;
                if (c.Q("migration") == "true" && cust.Legacy)
                {
                    cust.Migrated = true;
                }
            }
            return null;
        });
        on("GET", Shop + "/customers/{cid}", c => CustomerDoc(db, c, c.Customer(c.R("cid"))));
        on("PATCH", Shop + "/customers/{cid}", c =>
        {
            var cust = c.Customer(c.R("cid"));
            cust.FirstName = c.S("first_name") ?? cust.FirstName;
            cust.LastName = c.S("last_name") ?? cust.LastName;
            cust.Gender = J.Int(c.Obj?["gender"]) ?? cust.Gender;
            cust.Birthday = c.S("birthday") ?? cust.Birthday;
            cust.PhoneHome = c.S("phone_home") ?? cust.PhoneHome;
            J.Custom(c.Body, cust.Custom);
            return CustomerDoc(db, c, cust);
        });

        // ---- addresses ----
        on("GET", Shop + "/customers/{cid}/addresses", c =>
        {
            var list = c.Customer(c.R("cid")).Addresses;
            return J.O(("_v", c.Version), ("count", list.Count), ("data", list), ("total", list.Count));
        });
        on("POST", Shop + "/customers/{cid}/addresses", c =>
        {
            var cust = c.Customer(c.R("cid"));
            var id = c.S("address_id");
            id = string.IsNullOrWhiteSpace(id) ? "address" + (cust.Addresses.Count + 1) : id;
            if (cust.Addresses.Any(a => string.Equals(J.Str(a["address_id"]), id, StringComparison.OrdinalIgnoreCase)))
            {
                throw ApiError.Fault(400, "CustomerAddressAlreadyExistsException", $"An address with the id '{id}' already exists.");
            }
            var addr = Address(c.Body, id);
            cust.Addresses.Add(addr);
            return addr;
        });
        on("PATCH", Shop + "/customers/{cid}/addresses/{aid}", c =>
        {
            var cust = c.Customer(c.R("cid"));
            var i = FindAddress(cust, c.R("aid"));
            // PATCH here rebuilds the address from the request body alone, so any stored field the
            // request leaves out is dropped. The Shop API's PATCH changes only the fields that are
            // sent.
            cust.Addresses[i] = Address(c.Body, J.Str(cust.Addresses[i]["address_id"]));
            return cust.Addresses[i];
        });
        on("DELETE", Shop + "/customers/{cid}/addresses/{aid}", c =>
        {
            var cust = c.Customer(c.R("cid"));
            cust.Addresses.RemoveAt(FindAddress(cust, c.R("aid")));
            return null;
        });

        // ---- saved payment cards ----
        on("GET", Shop + "/customers/{cid}/payment_instruments", c =>
        {
            var cards = c.Customer(c.R("cid")).Cards;
            return J.O(("_v", c.Version), ("count", cards.Count), ("data", cards.Select(CardDoc)), ("total", cards.Count));
        });
        on("POST", Shop + "/customers/{cid}/payment_instruments", c =>
        {
            var cust = c.Customer(c.R("cid"));
            if (c.S("payment_method_id") != "CREDIT_CARD")
            {
                throw ApiError.Fault(400, "InvalidPaymentMethodIdException", $"Only CREDIT_CARD instruments can be saved, not '{c.S("payment_method_id")}'.");
            }
            var pc = c.Obj?["payment_card"] as JsonObject ?? new JsonObject();
            var number = new string((J.Str(pc["number"]) ?? "").Where(char.IsDigit).ToArray());
            var type = CardType(db, J.Str(pc["card_type"]), number);
            int month = J.Int(pc["expiration_month"]) ?? 0, year = J.Int(pc["expiration_year"]) ?? 0;
            if (type == null || !Luhn(number))
            {
                throw ApiError.Fault(400, "InvalidPaymentCardNumberException", "The card number is not valid for the card type.");
            }
            if (month < 1 || month > 12 || year * 12 + month < DateTime.UtcNow.Year * 12 + DateTime.UtcNow.Month)
            {
                throw ApiError.Fault(400, "PaymentCardExpiredException", "The card has expired.");
            }
            var cvv = c.S("c_security_code");
            if (cvv != null && (cvv.Length != type.SecurityCodeLength || !cvv.All(char.IsDigit)))
            {
                throw ApiError.Fault(400, "InvalidSecurityCodeException", $"The security code must have {type.SecurityCodeLength} digits.");
            }
            var card = new Card { Id = db.NewId("cpi"), CardType = type.CardType, Number = number, ExpirationMonth = month, ExpirationYear = year, SecurityCode = cvv };
            cust.Cards.Add(card);
            return CardDoc(card);
        });
        on("DELETE", Shop + "/customers/{cid}/payment_instruments/{pid}", c =>
        {
            var cust = c.Customer(c.R("cid"));
            if (cust.Cards.RemoveAll(x => x.Id == c.R("pid")) == 0)
            {
                throw ApiError.Fault(404, "CustomerPaymentInstrumentNotFoundException", $"No payment instrument '{c.R("pid")}'.");
            }
            return null;
        });

        // ---- wishlist (product lists) ----
        on("GET", Shop + "/customers/{cid}/product_lists", c =>
        {
            var cust = c.Customer(c.R("cid"));
            var n = cust.WishlistId == null ? 0 : 1;
            return J.O(("_v", c.Version), ("count", n), ("data", n == 0 ? null : new[] { ListDoc(cust) }), ("total", n));
        });
        on("POST", Shop + "/customers/{cid}/product_lists", c =>
        {
            var cust = c.Customer(c.R("cid"));
            // This stub accepts only wish_list and keeps at most one list per customer, whose id
            // is WishlistId. The Shop API also creates other list types, such as gift_registry and
            // shopping_list, and lets a customer hold several lists.
            if (c.S("type") != "wish_list")
            {
                throw ApiError.Fault(400, "InvalidProductListTypeException", $"Only wish_list lists are kept, not '{c.S("type")}'.");
            }
            cust.WishlistId ??= db.NewId("wl");
            return ListDoc(cust);
        });
        on("POST", Shop + "/customers/{cid}/product_lists/{lid}/items", c =>
        {
            var cust = List(c);
            var pid = c.S("product_id");
            if (db.Find(pid).P == null && db.Cat.Sets.All(s => s.Id != pid))
            {
                throw ApiError.Fault(404, "ProductNotFoundException", $"No product with the id '{pid}'.");
            }
            var item = cust.Wishlist.FirstOrDefault(i => i.ProductId == pid);
            if (item == null)
            {
                item = new WishItem { Id = db.NewId("wli"), ProductId = pid, Quantity = J.Int(c.Obj?["quantity"]) ?? 1 };
                cust.Wishlist.Add(item);
            }
            return ItemDoc(item);
        });
        on("DELETE", Shop + "/customers/{cid}/product_lists/{lid}/items/{iid}", c =>
        {
            if (List(c).Wishlist.RemoveAll(i => i.Id == c.R("iid")) == 0)
            {
                throw ApiError.Fault(404, "ProductListItemNotFoundException", $"No list item '{c.R("iid")}'.");
            }
            return null;
        });

        // ---- catalogue ----
        on("GET", Shop + "/categories/{id}", c =>
        {
            c.Client();
            var levels = int.TryParse(c.Q("levels"), out var l) ? l : 1;
            var id = c.R("id");
            if (id.StartsWith("("))
            {
                var list = Ids(id).Select(x => db.Categories.GetValueOrDefault(x)).Where(x => x != null).Select(x => CategoryDoc(c, x, levels)).ToList();
                return J.O(("_v", c.Version), ("count", list.Count), ("data", list), ("total", list.Count));
            }
            var cat = db.Categories.GetValueOrDefault(id) ?? throw ApiError.Fault(404, "CategoryNotFoundException", $"No category with the id '{id}'.");
            return CategoryDoc(c, cat, levels).With(J.O(("_v", c.Version)));
        });
        on("GET", Shop + "/product_search", c => Search.Run(c));
        on("GET", Shop + "/products/{id}", c =>
        {
            c.Client();
            var id = c.R("id");
            if (id.StartsWith("("))
            {
                var list = Ids(id).Select(x => (x, f: db.Find(x))).Where(x => x.f.P != null).Select(x => ProductDoc(c, x.x)).ToList();
                return J.O(("_v", c.Version), ("count", list.Count), ("data", list), ("total", list.Count));
            }
            return ProductDoc(c, id).With(J.O(("_v", c.Version)));
        });
        on("GET", Shop + "/promotions/{id}", c =>
        {
            c.Client();
            var p = db.Cat.Promotions.FirstOrDefault(x => x.Id == c.R("id")) ?? throw ApiError.Fault(404, "PromotionNotFoundException", $"No promotion with the id '{c.R("id")}'.");
            return J.O(("_v", c.Version), ("_type", "promotion"), ("id", p.Id), ("name", p.Name), ("callout_msg", p.Callout),
                ("currency", c.Site.Currency), ("start_date", p.StartDate == null ? null : Db.Utc(p.StartDate)),
                ("end_date", p.EndDate == null ? null : Db.Utc(p.EndDate)));
        });
        on("GET", Shop + "/stores/{id}", c =>
        {
            c.Client();
            var s = db.Store(c.R("id")) ?? throw ApiError.Fault(404, "StoreNotFoundException", $"No store with the id '{c.R("id")}'.");
            return StoreDoc(s).With(J.O(("_v", c.Version)));
        });
    }

    public static IEnumerable<string> Ids(string paren) => paren.Trim('(', ')').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    // ---- documents ----

    public static JsonObject CustomerDoc(Db db, Call c, Customer cust)
    {
        if (cust.Guest)
        {
            return J.O(("_v", c.Version), ("_type", "customer"), ("auth_type", "guest"), ("customer_id", cust.CustomerId));
        }
        var us = cust.Loyalty.GetValueOrDefault("US");
        var ca = cust.Loyalty.GetValueOrDefault("CA");
        return J.O(("_v", c.Version), ("_type", "customer"), ("auth_type", "registered"), ("customer_id", cust.CustomerId),
            ("customer_no", cust.CustomerNo), ("email", cust.Email), ("login", cust.Email), ("first_name", cust.FirstName),
            ("last_name", cust.LastName), ("gender", cust.Gender == 0 ? null : cust.Gender), ("birthday", cust.Birthday),
            ("phone_home", cust.PhoneHome), ("creation_date", cust.Created), ("c_sscid", cust.Sscid),
            ("c_loyaltyCardNumber", us?.CardNumber), ("c_loyaltyLevel", us?.Level), ("c_loyaltyPoints", us?.Points),
            ("c_totalAwards", us?.Awards), ("c_rewardExpiration", us?.RewardExpiration),
            ("c_CALoyaltyCardNumber", ca?.CardNumber), ("c_CALoyaltyLevel", ca?.Level), ("c_CALoyaltyPoints", ca?.Points),
            ("c_CATotalAwards", ca?.Awards), ("c_CARewardExpiration", ca?.RewardExpiration)).With(cust.Custom);
    }

    /// <summary>An address stored as sent: the known fields and c_* attributes that are not null.</summary>
    public static JsonObject Address(JsonNode body, string id)
    {
        var a = new JsonObject();
        if (body is JsonObject o)
        {
            foreach (var (k, v) in o)
            {
                if (v != null && (AddressFields.Contains(k) || k.StartsWith("c_")))
                {
                    a[k] = v.DeepClone();
                }
            }
        }
        if (id != null)
        {
            a["address_id"] = id;
        }
        return a;
    }

    private static int FindAddress(Customer cust, string id)
    {
        var i = cust.Addresses.FindIndex(a => J.Str(a["address_id"]) == id);
        return i >= 0 ? i : throw ApiError.Fault(404, "CustomerAddressNotFoundException", $"No address with the id '{id}'.");
    }

    private static JsonObject CardDoc(Card k) => J.O(("_type", "customer_payment_instrument"), ("payment_instrument_id", k.Id),
        ("payment_method_id", "CREDIT_CARD"), ("payment_card", CardPart(k)));

    public static JsonObject CardPart(Card k) => J.O(("card_type", k.CardType), ("masked_number", k.Masked), ("number_last_digits", k.Number[^4..]),
        ("expiration_month", k.ExpirationMonth), ("expiration_year", k.ExpirationYear));

    private static CardTypeDef CardType(Db db, string name, string number)
    {
        bool Fits(CardTypeDef t) => t.NumberLengths.Any(l => InRange(l, number.Length.ToString(), false)) && t.NumberPrefixes.Any(p => InRange(p, number, true));
        var named = db.Cat.CardTypes.FirstOrDefault(t => string.Equals(t.CardType, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(t.Name?.Replace(" ", ""), name?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
        return named != null ? (Fits(named) ? named : null) : db.Cat.CardTypes.FirstOrDefault(Fits);
    }

    /// <summary>"51-55" / "4" against the number's leading digits (prefix) or "13-16" / "16" against a length.</summary>
    private static bool InRange(string spec, string value, bool prefix)
    {
        var parts = spec.Split('-');
        var n = prefix ? (value.Length >= parts[0].Length ? long.Parse(value[..parts[0].Length]) : -1) : long.Parse(value);
        return n >= long.Parse(parts[0]) && n <= long.Parse(parts[^1]);
    }

    private static bool Luhn(string number)
    {
        var sum = 0;
        for (var i = 0; i < number.Length; i++)
        {
            var d = number[number.Length - 1 - i] - '0';
            sum += i % 2 == 1 ? (d * 2 > 9 ? d * 2 - 9 : d * 2) : d;
        }
        return number.Length > 0 && sum % 10 == 0;
    }

    private static Customer List(Call c)
    {
        var cust = c.Customer(c.R("cid"));
        return cust.WishlistId != null && cust.WishlistId == c.R("lid") ? cust
            : throw ApiError.Fault(404, "ProductListNotFoundException", $"No product list '{c.R("lid")}'.");
    }

    private static JsonObject ListDoc(Customer cust) => J.O(("_type", "customer_product_list"), ("id", cust.WishlistId), ("type", "wish_list"),
        ("public", false), ("customer_product_list_items", cust.Wishlist.Select(ItemDoc)));

    private static JsonObject ItemDoc(WishItem i) => J.O(("_type", "customer_product_list_item"), ("id", i.Id), ("product_id", i.ProductId),
        ("quantity", i.Quantity), ("type", "product"), ("public", false), ("priority", 0));

    private static JsonObject CategoryDoc(Call c, CatDef cat, int levels) => J.O(("_type", "category"), ("id", cat.Id), ("name", cat.Name),
        ("parent_category_id", cat.Parent?.Id), ("thumbnail", cat.Thumbnail == null ? null : $"{c.ImageBase}upload/f_auto,q_auto/NA/Category/{cat.Thumbnail}"),
        ("image", cat.Image == null ? null : $"{c.ImageBase}upload/f_auto,q_auto/NA/Category/{cat.Image}"), ("c_showInMenu", cat.Menu),
        ("c_menuCssClass", cat.Css), ("categories", levels > 0 ? cat.Children.Select(ch => CategoryDoc(c, ch, levels - 1)) : null));

    public static JsonObject StoreDoc(StoreDef s) => J.O(("_type", "store"), ("id", s.Id), ("name", s.Name), ("address1", s.Address1),
        ("address2", s.Address2), ("city", s.City), ("state_code", s.StateCode), ("postal_code", s.PostalCode), ("country_code", s.CountryCode),
        ("phone", s.Phone), ("latitude", s.Latitude), ("longitude", s.Longitude));

    /// <summary>A product document for a master, variation group, variant or set id (404 ProductNotFoundException otherwise).</summary>
    public static JsonObject ProductDoc(Call c, string id)
    {
        var db = c.Db;
        var set = db.Cat.Sets.FirstOrDefault(s => s.Id == id);
        if (set != null)
        {
            var members = set.Products.Select(pid => ProductDoc(c, pid).With(J.O(("c_visibleInCountries", set.VisibleIn.GetValueOrDefault(pid))))).ToList();
            return J.O(("_type", "product"), ("id", set.Id), ("name", set.Name), ("type", J.O(("set", true))), ("currency", c.Site.Currency),
                ("price", members.Sum(m => J.Dec(m["price"]) ?? 0)),
                ("image_groups", new[] { J.O(("view_type", "large"), ("images", new[] { J.O(("link", db.Image(c.ImageBase, set.Image)), ("alt", set.Name), ("title", set.Name)) })) }),
                ("set_products", members), ("c_isSoldOut", members.All(m => J.Bool(m["c_isSoldOut"]) == true)));
        }
        var (p, color, v) = db.Find(id);
        if (p == null)
        {
            throw ApiError.Fault(404, "ProductNotFoundException", $"No product with the id '{id}'.");
        }
        var site = c.Site;
        decimal list = db.ListPrice(p, site), sale = db.SalePrice(p, site);
        var variants = db.VariantsOf(p).ToList();
        int Ats(IEnumerable<Variant> vs) => vs.Sum(x => db.Stock[x.Id]);
        // A coming-soon product is served for preorder: orderable with no stock, never sold out.
        var soon = p.ComingSoon != null;
        bool Orderable(IEnumerable<Variant> vs) => soon || Ats(vs) > 0;
        JsonObject Attr(string attrId, string name, IEnumerable<(string Value, string Name)> values, Func<Variant, string> of) =>
            J.O(("id", attrId), ("name", name), ("values", values.Select(x => J.O(("value", x.Value), ("name", x.Name), ("orderable", Orderable(variants.Where(vv => of(vv) == x.Value)))))));
        JsonObject Group(ColorDef col, string view, params string[] suffixes) => J.O(("view_type", view),
            ("images", suffixes.Select(s => J.O(("link", db.Image(c.ImageBase, $"{p.Id}-{col.Value}-{s}")), ("alt", $"{p.Name}, {col.Name}"), ("title", $"{p.Name}, {col.Name}")))),
            ("variation_attributes", new[] { J.O(("id", "color"), ("values", new[] { J.O(("value", col.Value)) })) }));
        var ats = Ats(v != null ? new[] { v } : color != null ? db.VariantsOf(p, color) : variants);
        // Every variant, variation group and the master get the same sale price, and backorderable
        // is fixed at false. The Shop API prices each variant on its own and takes backorder
        // status from the inventory record.
        return J.O(("_type", "product"), ("id", id), ("name", p.Name), ("short_description", p.ShortDescription), ("long_description", p.LongDescription),
            ("currency", site.Currency), ("price", sale), ("prices", J.O((site.ListBook, list), (site.SaleBook, sale))),
            ("primary_category_id", p.Categories.FirstOrDefault()),
            ("type", J.O((v != null ? "variant" : color != null ? "variation_group" : "master", true))),
            ("master", J.O(("master_id", p.Id), ("orderable", Orderable(variants)), ("price", sale))),
            ("variants", variants.Select(x => J.O(("product_id", x.Id), ("price", sale), ("orderable", soon || db.Stock[x.Id] > 0),
                ("variation_values", J.O(("color", x.Color), ("size", x.Size), ("drop", x.Drop)))))),
            ("variation_attributes", new[]
            {
                Attr("color", "Color", p.Colors.Select(x => (x.Value, x.Name)), x => x.Color),
                Attr("size", "Size", p.Sizes.Select(x => (x, x)), x => x.Size),
                p.Drops.Count == 0 ? null : Attr("drop", "Inseam", p.Drops.Select(x => (x, x)), x => x.Drop)
            }),
            ("variation_groups", J.Req(p.Colors.Select(x => J.O(("product_id", $"{p.Id}-{x.Value}"), ("price", sale),
                ("orderable", Orderable(db.VariantsOf(p, x.Value))), ("variation_values", J.O(("color", x.Value))))))),
            ("image_groups", p.Colors.Select(x => Group(x, "large", "1", "2")).Concat(p.Colors.Select(x => Group(x, "swatch", "sw")))),
            ("inventory", J.O(("id", "inventory_" + site.Country.ToLowerInvariant()), ("ats", ats), ("stock_level", ats), ("orderable", soon || ats > 0),
                ("backorderable", false), ("preorderable", soon))),
            ("c_isSoldOut", !soon && Ats(variants) == 0), ("c_isSellable", !p.NotSellable), ("c_comingSoon", p.ComingSoon),
            ("c_hasCloudinaryVideo", p.Video), ("c_isGiftCard", p.GiftCard ? true : null));
    }
}
