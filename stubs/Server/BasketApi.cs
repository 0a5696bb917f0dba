// Stand-in for the OCAPI Shop basket and order resources: a basket engine recomputed on every change, and orders made from baskets (no payment is taken).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

/// <summary>Prices, promotions, shipping, tax and totals of one basket, computed from its state.</summary>
public class Calc
{
    public Dictionary<Item, (decimal Base, decimal Price, List<JsonObject> Adj)> Lines = new();
    public List<JsonObject> OrderAdj = new();
    public Dictionary<Shipment, (ShipDef M, decimal Price, List<JsonObject> Adj, decimal Total)> Ships = new();
    public List<PromoDef> Bonus = new();
    public HashSet<string> Applied = new(StringComparer.OrdinalIgnoreCase);
    public decimal SubTotal, ProductTotal, ShippingTotal, Tax, MerchTax, OrderTotal, Reward, Open;
    public Payment OpenPayment;

    /// <summary>
    /// All figures are rebuilt from the basket's state each time a Calc is built, using only the
    /// fixed promotions, shipping prices and tax rates in the catalog data, whereas an OCAPI server
    /// calculates baskets through the site's own calculate hook and its configured promotion,
    /// shipping and tax settings.
    /// </summary>
    public Calc(Db db, Basket b)
    {
        var site = db.Site(b.SiteId);
        var n = 0;
        string AdjId() => $"{b.Id}-pa{++n}";
        bool Usable(PromoDef p) => p.Active && (p.Coupon == null || b.Coupons.Any(x => string.Equals(x.Code, p.Coupon, StringComparison.OrdinalIgnoreCase)));
        JsonObject Adj(PromoDef p, decimal amount, string type) => J.O(("price_adjustment_id", AdjId()), ("promotion_id", p.Id), ("price", -amount),
            ("item_text", p.Name), ("coupon_code", p.Coupon), ("applied_discount", J.O(("type", type),
                ("percentage", type == "percentage" ? p.Percent : null), ("amount", type == "amount" ? amount : null))));

        foreach (var i in b.Items)
        {
            var v = db.Variants[i.ProductId];
            var basePrice = db.SalePrice(v.P, site);
            var price = J.Money(basePrice * i.Qty);
            var adj = new List<JsonObject>();
            if (i.BonusLineId != null)
            {
                var promo = db.Cat.Promotions.First(p => "bonus-" + p.Id == i.BonusLineId);
                adj.Add(J.O(("price_adjustment_id", AdjId()), ("promotion_id", promo.Id), ("price", -price), ("item_text", promo.Name),
                    ("applied_discount", J.O(("type", "bonus_choice")))));
            }
            else
            {
                foreach (var p in db.Cat.Promotions.Where(p => p.Type == "item_percent" && Usable(p)
                    && (p.Products.Contains(v.P.Id) || p.Categories.Any(cat => db.InCategory(v.P.Categories, cat)))))
                {
                    adj.Add(Adj(p, J.Money(price * p.Percent / 100), "percentage"));
                    if (p.Coupon != null)
                    {
                        Applied.Add(p.Coupon);
                    }
                }
            }
            Lines[i] = (basePrice, price, adj);
        }
        SubTotal = Lines.Values.Sum(l => l.Price + l.Adj.Sum(a => J.Dec(a["price"]) ?? 0));
        var qualifying = Lines.Where(l => l.Key.BonusLineId == null).Sum(l => l.Value.Price + l.Value.Adj.Sum(a => J.Dec(a["price"]) ?? 0));
        Bonus = db.Cat.Promotions.Where(p => p.Type == "gwp" && Usable(p) && qualifying >= p.Threshold && qualifying > 0).ToList();

        var running = SubTotal;
        foreach (var p in db.Cat.Promotions.Where(p => p.Type is "order_percent" or "order_amount" && Usable(p) && qualifying >= p.Threshold).OrderBy(p => p.Coupon != null))
        {
            var amount = Math.Min(J.Money(p.Type == "order_percent" ? SubTotal * p.Percent / 100 : p.Amount), running);
            if (amount > 0)
            {
                running -= amount;
                OrderAdj.Add(Adj(p, amount, p.Type == "order_percent" ? "percentage" : "amount"));
                if (p.Coupon != null)
                {
                    Applied.Add(p.Coupon);
                }
            }
        }
        var awards = b.Reward ? BasketApi.Awards(b.C, site) : 0;
        if (awards > 0 && running > 0)
        {
            Reward = Math.Min(awards, running);
            running -= Reward;
            OrderAdj.Add(J.O(("price_adjustment_id", AdjId()), ("promotion_id", "loyaltyPoints"), ("price", -Reward), ("item_text", "Rewards"),
                ("applied_discount", J.O(("type", "amount"), ("amount", Reward)))));
        }
        ProductTotal = J.Money(Math.Max(0, running));

        foreach (var s in b.Shipments.Where(s => s.MethodId != null))
        {
            var m = db.Cat.ShippingMethods.First(x => x.Id == s.MethodId);
            var price = b.Items.Any(i => i.ShipmentId == s.Id) ? m.Prices.GetValueOrDefault(site.Currency) : 0;
            var adj = ShippingPromos(db, b, m, ProductTotal).Where(_ => price > 0).Select(p => Adj(p, price, "free")).ToList();
            Ships[s] = (m, price, adj, price + adj.Sum(a => J.Dec(a["price"]) ?? 0));
        }
        ShippingTotal = Ships.Values.Sum(x => x.Total);
        var addr = b.Shipments.Where(s => s.Address != null && b.Items.Any(i => i.ShipmentId == s.Id))
            .OrderBy(s => db.Cat.ShippingMethods.FirstOrDefault(m => m.Id == s.MethodId)?.StorePickup == true).Select(s => s.Address)
            .FirstOrDefault() ?? b.Shipments.FirstOrDefault(s => s.Address != null)?.Address ?? b.Billing;
        var state = J.Str(addr?["state_code"]);
        var rate = addr == null ? 0 : state != null && db.Cat.TaxRates.TryGetValue(state, out var r) ? r : site.DefaultTaxRate;
        Tax = J.Money(rate * (ProductTotal + ShippingTotal));
        MerchTax = J.Money(rate * ProductTotal);
        OrderTotal = ProductTotal + ShippingTotal + Tax;
        OpenPayment = b.Payments.FirstOrDefault(p => p.Amount == null);
        Open = Math.Max(0, OrderTotal - b.Payments.Sum(p => p.Amount ?? 0));
    }

    /// <summary>Shipping promotions that apply to this method for this basket.</summary>
    public static IEnumerable<PromoDef> ShippingPromos(Db db, Basket b, ShipDef m, decimal productTotal) =>
        db.Cat.Promotions.Where(p => p.Type == "shipping_free" && p.Active && p.Methods.Contains(m.Id) && productTotal >= p.Threshold
            && (p.Coupon == null || b.Coupons.Any(x => string.Equals(x.Code, p.Coupon, StringComparison.OrdinalIgnoreCase))));
}

/// <summary>Basket and order routes and documents.</summary>
public static class BasketApi
{
    private const string Shop = ShopApi.Shop;

    public static void Map(Action<string, string, Func<Call, object>> on, Db db)
    {
        on("GET", Shop + "/customers/{cid}/baskets", c =>
        {
            var cust = c.Customer(c.R("cid"));
            var list = db.Baskets.Where(b => b.C == cust && b.SiteId == c.Site.Id).ToList();
            return J.O(("_v", c.Version), ("baskets", list.Select(b => Doc(c, b))), ("total", list.Count));
        });
        // This route returns the customer's existing basket for the site if there is one and
        // ignores the request body, whereas OCAPI creates a basket from the posted document and
        // answers with an error such as CustomerBasketsQuotaExceededException once the customer's
        // basket limit is reached.
        on("POST", Shop + "/baskets", c =>
        {
            var cust = c.Customer();
            var b = db.Baskets.FirstOrDefault(x => x.C == cust && x.SiteId == c.Site.Id);
            if (b == null)
            {
                b = new Basket { Id = db.NewId("bk"), SiteId = c.Site.Id, C = cust, Email = cust.Email };
                db.Baskets.Add(b);
            }
            return Doc(c, b);
        });
        on("DELETE", Shop + "/baskets/{bid}", c =>
        {
            db.Baskets.Remove(Get(c));
            return null;
        });
        on("PATCH", Shop + "/baskets/{bid}", c =>
        {
            var b = Get(c);
            if (c.S("c_priceAdjustment") is "REWARD" or "DELETE_REWARD")
            {
                b.Reward = c.S("c_priceAdjustment") == "REWARD";
            }
            if (c.S("c_klarnaSession") == "UPDATE")
            {
                if (b.KlarnaSession == null)
                {
                    throw ApiError.Fault(400, "KlarnaSessionNotFoundException", "The basket has no Klarna session to update.");
                }
                b.KlarnaToken = "klarna-client-" + Guid.NewGuid().ToString("N");
            }
            J.Custom(c.Body, b.Custom, "c_priceAdjustment", "c_klarnaSession");
            return Changed(c, b);
        });
        on("PUT", Shop + "/baskets/{bid}/customer", c =>
        {
            var b = Get(c);
            b.Email = c.S("email") ?? b.Email;
            return Changed(c, b);
        });
        on("PUT", Shop + "/baskets/{bid}/billing_address", c =>
        {
            var b = Get(c);
            b.Billing = Addr(c.Body);
            return Changed(c, b);
        });

        // ---- items ----
        on("POST", Shop + "/baskets/{bid}/items", c =>
        {
            var b = Get(c);
            // A single item object is accepted as well as an array, while OCAPI expects an array
            // of product items here.
            foreach (var body in c.Body is JsonArray a ? a.OfType<JsonObject>() : new[] { c.Obj ?? new JsonObject() })
            {
                var pid = J.Str(body["product_id"]);
                var qty = J.Int(body["quantity"]) ?? 1;
                var store = J.Str(body["c_fromStoreId"]);
                var bonus = J.Str(body["bonus_discount_line_item_id"]);
                var sid = store != null ? "me" : J.Str(body["shipment_id"]) ?? "me";
                Shipment(b, sid);
                var v = Variant(db, pid);
                var storeDef = store == null ? null : db.Store(store) ?? throw ApiError.Fault(400, "StoreNotFoundException", $"No store with the id '{store}'.");
                if (bonus != null)
                {
                    var promo = new Calc(db, b).Bonus.FirstOrDefault(p => "bonus-" + p.Id == bonus)
                        ?? throw ApiError.Fault(400, "InvalidBonusDiscountLineItemException", $"The bonus discount line item '{bonus}' is not offered.");
                    if (!promo.BonusProducts.Any(x => x == v.Id || x == v.P.Id || x == $"{v.P.Id}-{v.Color}") || qty > promo.MaxBonusItems)
                    {
                        throw ApiError.Fault(400, "InvalidBonusProductException", $"'{pid}' is not a bonus product of '{promo.Id}' in that quantity.");
                    }
                }
                CheckStock(db, v, storeDef, qty);
                var item = b.Items.FirstOrDefault(i => i.ProductId == pid && i.ShipmentId == sid && i.StoreId == store && i.BonusLineId == bonus);
                if (item == null)
                {
                    item = new Item { Id = $"{b.Id}-i{++b.Seq}", ProductId = pid, ShipmentId = sid, StoreId = store, BonusLineId = bonus };
                    b.Items.Add(item);
                }
                item.Qty = qty;
                J.Custom(body, item.Custom, "c_fromStoreId");
                if (storeDef != null)
                {
                    Pickup(db, b, storeDef);
                }
            }
            return Changed(c, b);
        });
        on("PATCH", Shop + "/baskets/{bid}/items/{iid}", c =>
        {
            var b = Get(c);
            var item = b.Items.FirstOrDefault(i => i.Id == c.R("iid")) ?? throw ApiError.Fault(404, "BasketItemNotFoundException", $"No item '{c.R("iid")}' in the basket.");
            var qty = J.Int(c.Obj?["quantity"]) ?? item.Qty;
            if (qty <= 0)
            {
                b.Items.Remove(item);
                return Changed(c, b);
            }
            var pid = c.S("product_id") ?? item.ProductId;
            var sid = c.S("shipment_id") ?? item.ShipmentId;
            var target = Shipment(b, sid);
            var store = c.S("c_fromStoreId") ?? item.StoreId;
            if (sid != item.ShipmentId && !IsPickup(db, target))
            {
                store = null;
            }
            var v = Variant(db, pid);
            CheckStock(db, v, store == null ? null : db.Store(store), qty);
            (item.ProductId, item.ShipmentId, item.StoreId, item.Qty) = (pid, sid, store, qty);
            item.BonusLineId = c.S("bonus_discount_line_item_id") ?? item.BonusLineId;
            J.Custom(c.Body, item.Custom, "c_fromStoreId");
            return Changed(c, b);
        });

        // ---- coupons ----
        on("POST", Shop + "/baskets/{bid}/coupons", c =>
        {
            var b = Get(c);
            var code = c.S("code") ?? "";
            code = db.Cat.Promotions.FirstOrDefault(p => string.Equals(p.Coupon, code, StringComparison.OrdinalIgnoreCase))?.Coupon
                ?? throw ApiError.Fault(400, "InvalidCouponCodeException", $"The coupon code '{code}' is not valid.");
            if (b.Coupons.Any(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase)))
            {
                throw ApiError.Fault(400, "CouponAlreadyInBasketException", $"The coupon code '{code}' is already in the basket.");
            }
            b.Coupons.Add((db.NewId("ci"), code));
            return Changed(c, b);
        });
        on("DELETE", Shop + "/baskets/{bid}/coupons/{ciid}", c =>
        {
            var b = Get(c);
            if (b.Coupons.RemoveAll(x => x.Id == c.R("ciid")) == 0)
            {
                throw ApiError.Fault(404, "CouponItemNotFoundException", $"No coupon item '{c.R("ciid")}' in the basket.");
            }
            return Changed(c, b);
        });

        // ---- payment ----
        on("GET", Shop + "/baskets/{bid}/payment_methods", c =>
        {
            Get(c);
            // Every payment method in the catalog is listed whatever the basket holds, while OCAPI
            // lists only the methods applicable to the basket, for example by amount or country.
            return J.O(("_v", c.Version), ("applicable_payment_methods", db.Cat.PaymentMethods.Select(m => J.O(("id", m.Key), ("name", m.Value),
                ("cards", m.Key == "CREDIT_CARD" ? db.Cat.CardTypes.Select(t => J.O(("card_type", t.CardType), ("name", t.Name),
                    ("number_lengths", t.NumberLengths), ("number_prefixes", t.NumberPrefixes), ("security_code_length", t.SecurityCodeLength))) : null)))));
        });
        on("POST", Shop + "/baskets/{bid}/payment_instruments", c =>
        {
            var b = Get(c);
            var p = new Payment { Id = db.NewId("pi") };
            Fill(c, b, p);
            b.Payments.Add(p);
            return Changed(c, b);
        });
        on("PATCH", Shop + "/baskets/{bid}/payment_instruments/{pid}", c =>
        {
            var b = Get(c);
            Fill(c, b, Pay(b, c.R("pid")));
            return Changed(c, b);
        });
        on("DELETE", Shop + "/baskets/{bid}/payment_instruments/{pid}", c =>
        {
            var b = Get(c);
            var p = Pay(b, c.R("pid"));
            b.Payments.Remove(p);
            if (p.MethodId == "KLARNA_PAYMENTS")
            {
                b.KlarnaSession = b.KlarnaToken = null;
            }
            return Changed(c, b);
        });

        // ---- shipments ----
        on("POST", Shop + "/baskets/{bid}/shipments", c =>
        {
            var b = Get(c);
            var id = c.S("shipment_id") ?? Enumerable.Range(1, 99).Select(n => $"Shipment_{n}").First(x => b.Shipments.All(s => s.Id != x));
            if (b.Shipments.Any(s => s.Id == id))
            {
                throw ApiError.Fault(400, "DuplicateShipmentIdException", $"The basket already has a shipment '{id}'.");
            }
            var s = new Shipment { Id = id, MethodId = Method(db, c.Obj?["shipping_method"])?.Id, Address = c.Obj?["shipping_address"] is JsonObject a ? Addr(a) : null };
            J.Custom(c.Body, s.Custom);
            b.Shipments.Add(s);
            return Changed(c, b);
        });
        on("PATCH", Shop + "/baskets/{bid}/shipments/{sid}", c =>
        {
            var b = Get(c);
            var s = Shipment(b, c.R("sid"));
            var m = Method(db, c.Obj?["shipping_method"]);
            if (m != null)
            {
                if (IsPickup(db, s) && !m.StorePickup)
                {
                    s.Address = null;
                }
                s.MethodId = m.Id;
                var store = b.Items.Where(i => i.ShipmentId == s.Id && i.StoreId != null).Select(i => db.Store(i.StoreId)).FirstOrDefault();
                if (m.StorePickup && store != null)
                {
                    s.Address = StoreAddress(store);
                }
            }
            if (c.Obj?["shipping_address"] is JsonObject a)
            {
                s.Address = Addr(a);
            }
            J.Custom(c.Body, s.Custom);
            foreach (var k in s.Custom.Where(kv => J.Str(kv.Value) == "").Select(kv => kv.Key).ToList())
            {
                s.Custom.Remove(k);
            }
            return Changed(c, b);
        });
        on("DELETE", Shop + "/baskets/{bid}/shipments/{sid}", c =>
        {
            var b = Get(c);
            var s = Shipment(b, c.R("sid"));
            if (s.Id == "me")
            {
                throw ApiError.Fault(400, "DefaultShipmentDeletionException", "The default shipment 'me' cannot be removed.");
            }
            b.Shipments.Remove(s);
            b.Items.RemoveAll(i => i.ShipmentId == s.Id);
            return Changed(c, b);
        });
        on("PUT", Shop + "/baskets/{bid}/shipments/{sid}/shipping_address", c =>
        {
            var b = Get(c);
            Shipment(b, c.R("sid")).Address = Addr(c.Body);
            return Changed(c, b);
        });
        on("GET", Shop + "/baskets/{bid}/shipments/{sid}/shipping_methods", c =>
        {
            var b = Get(c);
            Shipment(b, c.R("sid"));
            var total = new Calc(db, b).ProductTotal;
            // Every shipping method is listed whatever the shipment's address, while OCAPI lists
            // only the methods applicable to that shipment.
            return J.O(("_v", c.Version), ("applicable_shipping_methods", db.Cat.ShippingMethods.Select(m => MethodDoc(db, b, m, total))),
                ("default_shipping_method_id", db.Cat.ShippingMethods.FirstOrDefault(m => m.Default)?.Id));
        });

        // ---- orders ----
        on("POST", Shop + "/orders", c =>
        {
            var cust = c.Customer();
            var b = db.Baskets.FirstOrDefault(x => x.Id == c.S("basket_id") && x.C == cust)
                ?? throw ApiError.Fault(404, "BasketNotFoundException", $"No basket with the id '{c.S("basket_id")}'.");
            Prune(db, b);
            var k = new Calc(db, b);
            if (b.Items.Count == 0)
            {
                throw ApiError.Fault(400, "EmptyBasketException", "The basket has no items.");
            }
            foreach (var s in b.Shipments.Where(s => b.Items.Any(i => i.ShipmentId == s.Id)))
            {
                if (s.MethodId == null || s.Address == null)
                {
                    throw ApiError.Fault(400, s.MethodId == null ? "MissingShippingMethodException" : "MissingShippingAddressException",
                        $"Shipment '{s.Id}' has no shipping {(s.MethodId == null ? "method" : "address")}.");
                }
            }
            if (b.Billing == null)
            {
                throw ApiError.Fault(400, "MissingBillingAddressException", "The basket has no billing address.");
            }
            var paid = b.Payments.Sum(p => p.Amount ?? 0) + (k.OpenPayment != null ? k.Open : 0);
            if (b.Payments.Count == 0 || Math.Abs(paid - k.OrderTotal) > 0.01m)
            {
                throw ApiError.Fault(400, "PaymentAmountMismatchException", $"The payment instruments cover {paid} of the order total {k.OrderTotal}.");
            }
            foreach (var i in b.Items)
            {
                CheckStock(db, db.Variants[i.ProductId], i.StoreId == null ? null : db.Store(i.StoreId), i.Qty);
            }
            var doc = Doc(c, b);
            var keep = b.Shipments.Where(s => b.Items.Any(i => i.ShipmentId == s.Id)).Select(s => s.Id).ToHashSet();
            doc["shipments"] = J.A(doc["shipments"].AsArray().Where(s => keep.Contains(J.Str(s["shipment_id"]))));
            if (doc["shipping_items"] is JsonArray si)
            {
                doc["shipping_items"] = J.A(si.Where(s => keep.Contains(J.Str(s["shipment_id"]))));
            }
            var order = new Order { No = (db.NextOrderNo++).ToString("D8"), SiteId = b.SiteId, C = cust, Created = DateTime.UtcNow };
            doc.Remove("basket_id");
            order.Doc = doc.With(J.O(("_type", "order"), ("order_no", order.No), ("creation_date", order.Created), ("status", "created"),
                ("payment_status", "not_paid"), ("confirmation_status", "not_confirmed"), ("shipping_status", "not_shipped"), ("export_status", "not_exported")));
            foreach (var i in b.Items)
            {
                if (i.StoreId == null)
                {
                    db.Stock[i.ProductId] -= i.Qty;
                }
                else
                {
                    var st = db.Store(i.StoreId);
                    st.Stock[i.ProductId] = db.StoreStock(st, i.ProductId) - i.Qty;
                }
            }
            var loyalty = cust.Loyalty.GetValueOrDefault(db.Site(b.SiteId).Country == "US" ? "US" : "CA");
            if (loyalty != null)
            {
                loyalty.Awards -= k.Reward;
                loyalty.Points += Math.Floor(k.ProductTotal);
            }
            db.Baskets.Remove(b);
            db.Orders.Add(order);
            return order.Doc;
        });
        // Only the method id, card type and custom fields are written to the stored order
        // document: no payment authorizer runs and payment_status stays not_paid, whereas OCAPI
        // passes the order and the updated instrument to the payment authorizer.
        on("PATCH", Shop + "/orders/{no}/payment_instruments/{pid}", c =>
        {
            var cust = c.Customer();
            var o = db.Orders.FirstOrDefault(x => x.No == c.R("no") && x.C == cust) ?? throw ApiError.Fault(404, "OrderNotFoundException", $"No order '{c.R("no")}'.");
            var pi = (o.Doc["payment_instruments"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(p => J.Str(p["payment_instrument_id"]) == c.R("pid"))
                ?? throw ApiError.Fault(404, "PaymentInstrumentNotFoundException", $"No payment instrument '{c.R("pid")}' in the order.");
            if (c.S("payment_method_id") != null)
            {
                pi["payment_method_id"] = c.S("payment_method_id");
            }
            if (c.Obj?["payment_card"]?["card_type"] is JsonNode ct && pi["payment_card"] is JsonObject card)
            {
                card["card_type"] = ct.DeepClone();
            }
            J.Custom(c.Body, pi);
            return o.Doc;
        });
    }

    /// <summary>Reward money available to the customer in the site's region (0 once expired).</summary>
    public static decimal Awards(Customer c, SiteDef site)
    {
        var l = c.Loyalty.GetValueOrDefault(site.Country == "US" ? "US" : "CA");
        return l == null || l.Awards <= 0 || (DateTime.TryParse(l.RewardExpiration, out var exp) && exp.Date < DateTime.UtcNow.Date) ? 0 : l.Awards;
    }

    private static Basket Get(Call c)
    {
        var cust = c.Customer();
        var b = c.Db.Baskets.FirstOrDefault(x => x.Id == c.R("bid")) ?? throw ApiError.Fault(404, "BasketNotFoundException", $"No basket with the id '{c.R("bid")}'.");
        return b.C == cust ? b : throw ApiError.Fault(403, "BasketAccessForbiddenException", "The basket belongs to another customer.");
    }

    private static JsonObject Changed(Call c, Basket b)
    {
        b.Modified = DateTime.UtcNow;
        Prune(c.Db, b);
        return Doc(c, b);
    }

    /// <summary>Drops bonus lines whose promotion no longer qualifies.</summary>
    private static void Prune(Db db, Basket b)
    {
        var offered = new Calc(db, b).Bonus.Select(p => "bonus-" + p.Id).ToHashSet();
        b.Items.RemoveAll(i => i.BonusLineId != null && !offered.Contains(i.BonusLineId));
    }

    private static Shipment Shipment(Basket b, string id) => b.Shipments.FirstOrDefault(s => s.Id == id)
        ?? throw ApiError.Fault(404, "ShipmentNotFoundException", $"No shipment '{id}' in the basket.");

    private static Payment Pay(Basket b, string id) => b.Payments.FirstOrDefault(p => p.Id == id)
        ?? throw ApiError.Fault(404, "PaymentInstrumentNotFoundException", $"No payment instrument '{id}' in the basket.");

    private static bool IsPickup(Db db, Shipment s) => db.Cat.ShippingMethods.Any(m => m.Id == s.MethodId && m.StorePickup);

    private static ShipDef Method(Db db, JsonNode body)
    {
        var id = J.Str(body?["id"]);
        return id == null ? null : db.Cat.ShippingMethods.FirstOrDefault(m => m.Id == id)
            ?? throw ApiError.Fault(400, "InvalidShippingMethodIdException", $"No shipping method '{id}'.");
    }

    private static Variant Variant(Db db, string pid)
    {
        if (pid != null && db.Variants.TryGetValue(pid, out var v))
        {
            return v;
        }
        throw db.Find(pid).P == null
            ? ApiError.Fault(404, "ProductNotFoundException", $"No product with the id '{pid}'.")
            : ApiError.Fault(400, "InvalidProductItemException", $"'{pid}' is not a variant; choose a colour and size.");
    }

    private static void CheckStock(Db db, Variant v, StoreDef store, int qty)
    {
        var ats = store == null ? db.Stock[v.Id] : db.StoreStock(store, v.Id);
        if (qty > ats)
        {
            var what = $"{v.P.Name} ({v.P.Colors.First(x => x.Value == v.Color).Name}, {v.Size}{(v.Drop == null ? "" : "/" + v.Drop)})";
            var where = store == null ? "" : $" at {store.Name}";
            throw ApiError.Fault(400, "ProductItemNotAvailableException",
                ats <= 0 ? $"{what} is out of stock{where}." : $"Only {ats} of {what} {(ats == 1 ? "is" : "are")} available{where}.",
                J.O(("quantity", Math.Max(ats, 0)), ("productItemId", v.Id)));
        }
    }

    /// <summary>Store pickup goes to shipment "me" with the pickup method and the store's address; home-delivery items in "me" move to a home shipment.</summary>
    private static void Pickup(Db db, Basket b, StoreDef store)
    {
        var me = b.Shipments.First(s => s.Id == "me");
        var home = b.Items.Where(i => i.ShipmentId == "me" && i.StoreId == null).ToList();
        if (home.Count > 0)
        {
            var target = b.Shipments.FirstOrDefault(s => s.Id != "me" && !IsPickup(db, s));
            if (target == null)
            {
                target = new Shipment
                {
                    Id = Enumerable.Range(1, 99).Select(n => $"Shipment_{n}").First(x => b.Shipments.All(s => s.Id != x)),
                    MethodId = IsPickup(db, me) ? db.Cat.ShippingMethods.First(m => m.Default).Id : me.MethodId ?? db.Cat.ShippingMethods.First(m => m.Default).Id,
                    Address = IsPickup(db, me) ? null : me.Address
                };
                b.Shipments.Add(target);
            }
            home.ForEach(i => i.ShipmentId = target.Id);
        }
        me.MethodId = db.Cat.ShippingMethods.First(m => m.StorePickup).Id;
        me.Address = StoreAddress(store);
    }

    private static JsonObject StoreAddress(StoreDef s) => J.O(("first_name", s.Name), ("last_name", "Store"), ("address1", s.Address1), ("address2", s.Address2),
        ("city", s.City), ("state_code", s.StateCode), ("postal_code", s.PostalCode), ("country_code", s.CountryCode), ("phone", s.Phone), ("c_storeId", s.Id));

    /// <summary>A basket address as sent; its id is echoed as both id and address_id.</summary>
    private static JsonObject Addr(JsonNode body)
    {
        var a = ShopApi.Address(body, null);
        var id = J.Str(body?["id"]) ?? J.Str(body?["address_id"]);
        if (id != null)
        {
            a["id"] = id;
            a["address_id"] = id;
        }
        return a;
    }

    /// <summary>Sets a basket payment instrument from a request body (card from the saved instrument, gift certificate against its balance, Klarna session).</summary>
    private static void Fill(Call c, Basket b, Payment p)
    {
        var db = c.Db;
        var method = c.S("payment_method_id") ?? (c.S("customer_payment_instrument_id") != null ? "CREDIT_CARD" : p.MethodId);
        if (method == null || !db.Cat.PaymentMethods.ContainsKey(method))
        {
            throw ApiError.Fault(400, "InvalidPaymentMethodIdException", $"The payment method '{method}' is not applicable.");
        }
        p.MethodId = method;
        var amount = J.Dec(c.Obj?["amount"]);
        p.Amount = amount is null or 0 ? null : J.Money(amount.Value);
        switch (method)
        {
            case "CREDIT_CARD":
                var cpi = c.S("customer_payment_instrument_id") ?? J.Str(p.Data["customer_payment_instrument_id"]);
                var card = b.C.Cards.FirstOrDefault(k => k.Id == cpi)
                    ?? throw ApiError.Fault(400, "CustomerPaymentInstrumentNotFoundException", $"No saved card '{cpi}'.");
                p.Data["customer_payment_instrument_id"] = card.Id;
                p.Data["payment_card"] = ShopApi.CardPart(card);
                break;
            case "GIFT_CERTIFICATE":
                var number = c.S("c_giftcardNumber") ?? c.S("gift_certificate_code");
                string pin;
                try
                {
                    pin = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(Convert.FromBase64String(c.S("c_encodedPin") ?? ""))));
                }
                catch (FormatException)
                {
                    pin = null;
                }
                if (!db.Cat.GiftCards.Any(g => g.Number == number && g.Pin == pin))
                {
                    throw ApiError.Fault(400, "InvalidGiftCertificateException", "The gift card number or PIN is wrong.");
                }
                if (p.Amount == null || p.Amount > db.GiftBalances[number])
                {
                    throw ApiError.Fault(400, "GiftCertificateInsufficientBalanceException", $"The gift card amount must be above 0 and at most its balance {db.GiftBalances[number]}.");
                }
                p.Data["gift_certificate_code"] = number;
                break;
            case "KLARNA_PAYMENTS":
                if (b.KlarnaSession == null)
                {
                    b.KlarnaSession = "klarna-session-" + Guid.NewGuid().ToString("N");
                    b.KlarnaToken = "klarna-client-" + Guid.NewGuid().ToString("N");
                }
                break;
        }
        J.Custom(c.Body, p.Data);
    }

    private static JsonObject MethodDoc(Db db, Basket b, ShipDef m, decimal productTotal) => J.O(("_type", "shipping_method"), ("id", m.Id), ("name", m.Name), ("description", m.Description),
        ("price", J.Req(m.Prices.GetValueOrDefault(db.Site(b.SiteId).Currency))), ("c_estimatedArrivalTime", m.Arrival), ("c_storePickupEnabled", m.StorePickup),
        ("shipping_promotions", Calc.ShippingPromos(db, b, m, productTotal).Select(p => J.O(("promotion_id", p.Id), ("promotion_name", p.Name), ("callout_msg", p.Callout)))));

    /// <summary>The basket document (OCAPI names; shipments and coupon status_code always present).</summary>
    public static JsonObject Doc(Call c, Basket b)
    {
        var db = c.Db;
        var k = new Calc(db, b);
        var site = db.Site(b.SiteId);
        return J.O(("_v", c.Version), ("_type", "basket"), ("basket_id", b.Id), ("currency", site.Currency), ("creation_date", b.Created), ("last_modified", b.Modified),
            ("customer_info", J.O(("customer_id", b.C.CustomerId), ("customer_no", b.C.CustomerNo), ("email", b.Email))),
            ("product_items", b.Items.Select(i =>
            {
                var v = db.Variants[i.ProductId];
                var (basePrice, price, adj) = k.Lines[i];
                return J.O(("_type", "product_item"), ("item_id", i.Id), ("product_id", i.ProductId), ("product_name", v.P.Name), ("item_text", v.P.Name),
                    ("quantity", i.Qty), ("base_price", basePrice), ("price", price), ("price_after_item_discount", price + adj.Sum(a => J.Dec(a["price"]) ?? 0)),
                    ("price_adjustments", adj), ("shipment_id", i.ShipmentId), ("c_fromStoreId", i.StoreId), ("bonus_discount_line_item_id", i.BonusLineId),
                    ("bonus_product_line_item", i.BonusLineId != null), ("c_isGiftCard", v.P.GiftCard ? true : null)).With(i.Custom);
            })),
            ("shipments", J.Req(b.Shipments.Select(s =>
            {
                var has = k.Ships.TryGetValue(s, out var sh);
                return J.O(("_type", "shipment"), ("shipment_id", s.Id), ("shipping_method", has ? MethodDoc(db, b, sh.M, k.ProductTotal) : null),
                    ("shipping_address", s.Address), ("shipping_total", has ? sh.Total : 0m)).With(s.Custom);
            }))),
            ("shipping_items", k.Ships.Select(kv => J.O(("_type", "shipping_item"), ("item_id", $"{b.Id}-si-{kv.Key.Id}"), ("shipment_id", kv.Key.Id),
                ("item_text", "Shipping"), ("price", kv.Value.Price), ("price_adjustments", kv.Value.Adj), ("price_after_item_discount", kv.Value.Total)))),
            ("coupon_items", b.Coupons.Select(x => J.O(("_type", "coupon_item"), ("coupon_item_id", x.Id), ("code", x.Code),
                ("status_code", J.Req(k.Applied.Contains(x.Code) ? "applied" : "no_applicable_promotion")), ("valid", true)))),
            ("order_price_adjustments", k.OrderAdj),
            ("bonus_discount_line_items", k.Bonus.Select(p => J.O(("_type", "bonus_discount_line_item"), ("id", "bonus-" + p.Id), ("promotion_id", p.Id),
                ("max_bonus_items", p.MaxBonusItems), ("bonus_products", p.BonusProducts.Select(id => J.O(("product_id", id), ("product_name", db.Find(id).P?.Name))))))),
            ("billing_address", b.Billing),
            ("payment_instruments", b.Payments.Select(p => J.O(("_type", "order_payment_instrument"), ("payment_instrument_id", p.Id),
                ("payment_method_id", J.Req(p.MethodId)), ("amount", p.Amount ?? (p == k.OpenPayment ? k.Open : 0))).With(p.Data))),
            ("c_encryptedData", b.KlarnaSession == null ? null : JsonSerializer.Serialize(new { klarna = new { session_id = b.KlarnaSession, client_token = b.KlarnaToken } })),
            ("product_sub_total", k.SubTotal), ("product_total", k.ProductTotal), ("shipping_total", k.ShippingTotal), ("tax_total", k.Tax),
            ("merchandize_total_tax", k.MerchTax), ("adjusted_merchandize_total_tax", k.MerchTax), ("adjusted_shipping_total_tax", k.Tax - k.MerchTax),
            ("order_total", k.OrderTotal), ("taxation", "net")).With(b.Custom);
    }
}
