// Stand-in for OCAPI Shop product_search: text match, refine_N refinements with hit counts, sorting and paging over the catalogue.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server;

/// <summary>GET product_search.</summary>
public static class Search
{
    /// <summary>
    /// The sorting options are a fixed list here. In B2C Commerce they come from the site's
    /// configured sorting rules.
    /// </summary>
    private static readonly (string Id, string Label)[] Sorts =
    {
        ("best-matches", "Best Matches"), ("price-low-to-high", "Price Low To High"), ("price-high-to-low", "Price High To Low"),
        ("product-name-ascending", "Product Name A - Z"), ("newest", "Newest")
    };

    private static readonly (decimal Lo, decimal Hi)[] PriceRanges = { (0, 25), (25, 50), (50, 100), (100, 500) };

    /// <summary>One tile: a variation group (a colour of a master) or a set.</summary>
    private class Hit
    {
        public string Id, Name, Type, Color, Family, Image, Text, Created;
        public ProductDef P;
        public List<string> Categories, Sizes;
        public decimal List, Sale;
        public bool Orderable;
    }

    public static JsonObject Run(Call c)
    {
        c.Client();
        var db = c.Db;
        var site = c.Site;
        var hits = new List<Hit>();
        foreach (var p in db.Cat.Products)
        {
            foreach (var col in p.Colors)
            {
                var vs = db.VariantsOf(p, col.Value).ToList();
                hits.Add(new Hit
                {
                    Id = $"{p.Id}-{col.Value}", Name = p.Name, Type = "variation_group", Color = col.Value, Family = col.Family, P = p,
                    Image = db.Image(c.ImageBase, $"{p.Id}-{col.Value}-1"), Categories = p.Categories, Sizes = vs.Select(v => v.Size).Distinct().ToList(),
                    List = db.ListPrice(p, site), Sale = db.SalePrice(p, site), Orderable = vs.Any(v => db.Stock[v.Id] > 0), Created = p.Created,
                    Text = $"{p.Id} {p.Name} {p.ShortDescription} {p.LongDescription} {col.Name} {col.Family}"
                });
            }
        }
        foreach (var s in db.Cat.Sets)
        {
            var members = s.Products.Select(id => db.Find(id).P).Where(p => p != null).ToList();
            hits.Add(new Hit
            {
                Id = s.Id, Name = s.Name, Type = "set", Image = db.Image(c.ImageBase, s.Image), Categories = s.Categories, Sizes = new(),
                List = members.Sum(p => db.ListPrice(p, site)), Sale = members.Sum(p => db.SalePrice(p, site)), Orderable = true, Created = s.Created,
                Text = $"{s.Id} {s.Name} " + string.Join(" ", members.Select(p => p.Name))
            });
        }

        var q = c.Q("q");
        // Each word must appear as a plain case-insensitive substring of the hit's combined text.
        // There is no stemming, spelling correction or relevance scoring as in the platform's
        // search index, so best-matches keeps catalogue order.
        foreach (var word in (q ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            hits = hits.Where(h => h.Text.Contains(word, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        var matched = hits;
        var refines = c.Http.Request.Query.Where(kv => kv.Key.StartsWith("refine")).Select(kv => kv.Value.ToString().Split('=', 2))
            .Where(p => p.Length == 2).Select(p => (Attr: p[0], Values: p[1].Split('|'))).ToList();
        bool Refined(Hit h, string exceptAttr) => refines.Where(r => r.Attr != exceptAttr).All(r => r.Values.Any(v => Matches(db, h, r.Attr, v)));
        hits = hits.Where(h => Refined(h, null)).ToList();

        var sort = Sorts.Any(s => s.Id == c.Q("sort")) ? c.Q("sort") : "best-matches";
        hits = (sort switch
        {
            "price-low-to-high" => hits.OrderBy(h => h.Sale).ThenBy(h => h.Name),
            "price-high-to-low" => hits.OrderByDescending(h => h.Sale).ThenBy(h => h.Name),
            "product-name-ascending" => hits.OrderBy(h => h.Name).ThenBy(h => h.Id),
            "newest" => hits.OrderByDescending(h => h.Created).ThenBy(h => h.Name),
            _ => hits.AsEnumerable()
        }).ToList();

        var start = Math.Max(0, int.TryParse(c.Q("start"), out var st) ? st : 0);
        var count = Math.Clamp(int.TryParse(c.Q("count"), out var ct) ? ct : 25, 1, 200);
        var page = hits.Skip(start).Take(count).ToList();

        // Refinement values with hit counts over the hits filtered by the other attributes' refinements.
        var cgid = refines.LastOrDefault(r => r.Attr == "cgid").Values?.FirstOrDefault();
        var parent = cgid != null && db.Categories.TryGetValue(cgid, out var pc) ? pc : db.Categories["root"];
        JsonObject Values(string attr, string label, IEnumerable<(string Value, string Label)> values)
        {
            var others = matched.Where(h => Refined(h, attr)).ToList();
            return J.O(("attribute_id", attr), ("label", label),
                ("values", values.Select(v => (v.Value, v.Label, N: others.Count(h => Matches(db, h, attr, v.Value)))).Where(v => v.N > 0)
                    .Select(v => J.O(("value", v.Value), ("label", v.Label), ("hit_count", v.N)))));
        }
        var refinements = new[]
        {
            Values("cgid", "Category", parent.Children.Where(ch => ch.Menu).Select(ch => (ch.Id, ch.Name))),
            Values("c_refinementColor", "Color", db.Cat.Products.SelectMany(p => p.Colors).Select(x => x.Family).Distinct().Select(f => (f, f))),
            Values("c_size", "Size", db.Cat.Products.SelectMany(p => p.Sizes).Distinct().Select(s => (s, s))),
            Values("price", "Price", PriceRanges.Select(r => ($"({r.Lo}..{r.Hi})", $"${r.Lo} - ${r.Hi}")))
        }.Where(r => r["values"] != null);

        return J.O(("_v", c.Version), ("_type", "product_search_result"), ("count", page.Count),
            ("hits", page.Select(h => J.O(("_type", "product_search_hit"), ("currency", site.Currency), ("hit_type", h.Type),
                ("image", J.O(("alt", h.Name), ("link", h.Image), ("title", h.Name))), ("orderable", h.Orderable), ("price", h.Sale),
                ("prices", J.O((site.ListBook, h.List), (site.SaleBook, h.Sale))), ("product_id", h.Id), ("product_name", h.Name),
                ("product_type", J.O((h.Type, true))),
                ("represented_product", h.P == null ? null : J.O(("id", db.VariantsOf(h.P, h.Color).First().Id)))))),
            ("query", q), ("refinements", refinements), ("selected_refinements", J.O(refines.Select(r => (r.Attr, (object)string.Join("|", r.Values))).ToArray())),
            ("selected_sorting_option", sort), ("sorting_options", Sorts.Select(s => J.O(("_type", "product_search_sorting_option"), ("id", s.Id), ("label", s.Label)))),
            ("start", start), ("total", hits.Count));
    }

    private static bool Matches(Db db, Hit h, string attr, string value)
    {
        switch (attr)
        {
            case "cgid":
                return db.InCategory(h.Categories, value);
            case "c_refinementColor":
                return string.Equals(h.Family, value, StringComparison.OrdinalIgnoreCase);
            case "c_size":
                return h.Sizes.Contains(value);
            case "price":
                var parts = value.Trim('(', ')').Split("..");
                return parts.Length == 2 && decimal.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var lo)
                    && decimal.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var hi) && h.Sale >= lo && h.Sale < hi;
            default:
                return false;
        }
    }
}
