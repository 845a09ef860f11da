// Stands in for the CalsaVio web API: in-memory data from data.json, request parsing, routing and shared helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalsaVioApi
{
    public partial class Api
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly object NotFound = new object();
        readonly JObject D;
        readonly string Uploads;
        readonly Dictionary<string, Func<object>> H;
        JObject B = new JObject();                 // body of the current request
        int Pg, Iv;                                // {page}/{interval} of the current request
        IFormCollection Form; IQueryCollection Qs;  // multipart form and query string of the current request

        public void Cleanup() { try { Directory.Delete(Uploads, true); } catch (Exception) { } }

        public Api(string dataFile)
        {
            D = (JObject)Parse(File.ReadAllText(dataFile));
            foreach (var p in D.Descendants().OfType<JProperty>().Where(p => p.Name.StartsWith("dia") && p.Value.Type == JTokenType.Integer).ToList())
                p.Replace(new JProperty("data" + p.Name.Substring(3), DateTime.Today.AddDays((int)p.Value).ToString("yyyy-MM-dd")));
            Uploads = Path.Combine(Path.GetTempPath(), "CalsaVioApi", DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Uploads);
            H = Handlers();
        }

        public async Task Handle(HttpContext ctx)
        {
            var req = ctx.Request;
            string body = "";
            IFormCollection form = null;
            if ((req.ContentType ?? "").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) form = await req.ReadFormAsync();
            else using (var r = new StreamReader(req.Body, Encoding.UTF8)) body = await r.ReadToEndAsync();
            string type = "application/json; charset=utf-8";
            object res;
            lock (D) res = Dispatch(req.Path.Value.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries), body, form, req.Query, ref type);
            if (res == NotFound) { ctx.Response.StatusCode = 404; await ctx.Response.WriteAsync("not found: " + req.Path); return; }
            ctx.Response.ContentType = type;
            if (res is byte[] bytes) await ctx.Response.Body.WriteAsync(bytes);
            else await ctx.Response.WriteAsync((string)res, Encoding.UTF8);
        }

        object Dispatch(string[] seg, string body, IFormCollection form, IQueryCollection qs, ref string type)
        {
            Form = form; Qs = qs; Pg = Iv = 0;
            try { B = Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body) as JObject ?? new JObject(); }
            catch (JsonException) { B = null; }
            if (seg.Length >= 2 && seg[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            {
                var rest = seg.Skip(2).ToList();
                string action = rest.Count > 0 && !int.TryParse(rest[0], out _) ? rest[0] : "";
                var nums = rest.Skip(action == "" ? 0 : 1).Select(s => int.TryParse(s, out int n) ? n : 0).ToList();
                if (nums.Count > 1) { Pg = nums[0]; Iv = nums[1]; }
                if (!H.TryGetValue(seg[1] + "/" + action, out var h)) return NotFound;
                if (B == null) return Json("error");   // unreadable body
                return Json(h());
            }
            return Other(seg, ref type);
        }

        // ---- helpers ----
        static JToken Parse(string s)
        {
            using var r = new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            return JToken.ReadFrom(r);
        }
        static string Json(object o) => JsonConvert.SerializeObject(o);
        static string S(JToken o, string k) => o is JObject j && j[k] is JValue v && v.Value != null ? Convert.ToString(v.Value, Inv) : "";
        static int I(JToken o, string k) => int.TryParse(S(o, k), NumberStyles.Integer, Inv, out int n) ? n : 0;
        static decimal M(JToken o, string k) => decimal.TryParse(S(o, k), NumberStyles.Number, Inv, out decimal d) ? d : 0;
        static string Money(decimal d) => d.ToString("0.##", Inv);
        static string Br(string iso, string fmt = "dd/MM/yyyy") => DateTime.TryParseExact(iso, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d.ToString(fmt, Inv) : iso;
        static DateTime Day(string iso) => DateTime.TryParseExact(iso, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
        static string Today => DateTime.Today.ToString("yyyy-MM-dd");
        static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
        static bool Has(string s, string part) => part == "" || (s ?? "").IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0;

        string Q(string k) => S(B, k);
        IEnumerable<JObject> Rows(string t) => (D[t] as JArray ?? (JArray)(D[t] = new JArray())).OfType<JObject>();
        JObject Row(string t, string id, string key = "id") => id == "" ? null : Rows(t).FirstOrDefault(r => S(r, key) == id);
        int NextId(string t, string key = "id") => Rows(t).Select(r => I(r, key)).DefaultIfEmpty(0).Max() + 1;
        JObject Add(string t, JObject row) { ((JArray)D[t]).Add(row); return row; }
        IEnumerable<T> Page<T>(IEnumerable<T> x) => Iv > 0 ? x.Skip(Pg * Iv).Take(Iv) : x;
        JArray List<T>(IEnumerable<T> x, Func<T, JToken> f) => new JArray(Page(x).Select(f));

        JObject Cli(string id) => Row("clientes", id);
        JObject Eq(string id) => Row("equipamentos", id);
        JObject User(string id) => Row("users", id);
        bool MineCli(JObject c) => c != null && S(c, "bid") == Q("bid");
        bool MineEq(JObject e) => e != null && MineCli(Cli(S(e, "cid")));
        JObject EqByTag(string tag, bool anyCompany = false) =>
            Rows("equipamentos").FirstOrDefault(e => tag != "" && S(e, "tag").Equals(tag.Trim(), StringComparison.OrdinalIgnoreCase) && (anyCompany || MineEq(e)));
        string City(string id) => Rows("estados").SelectMany(s => s["cidades"].OfType<JObject>()).Where(c => S(c, "id") == id).Select(c => S(c, "name")).FirstOrDefault() ?? "";

        // copies keys from src as strings (missing ones as "")
        static JObject Pick(JObject src, string keys, JObject into = null)
        {
            into ??= new JObject();
            foreach (var k in keys.Split(' ')) into[k] = S(src, k);
            return into;
        }
        // copies posted fields, leaving out the ids and credentials that the record keeps apart
        JObject Campos(params string[] skip)
        {
            var c = (JObject)B.DeepClone();
            foreach (var k in new[] { "id", "cid", "eid", "bid", "code", "uid", "photos", "assinatura", "manutencao_id" }.Concat(skip)) c.Remove(k);
            return c;
        }
    }
}
