// Stands in for the CalsaVio web API: GET lists (json/*.json), photo/signature uploads (services/*.ashx) and printable reports.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CalsaVioApi
{
    public partial class Api
    {
        object Other(string[] seg, ref string type)
        {
            string path = string.Join("/", seg).ToLowerInvariant(), file = seg.LastOrDefault() ?? "";
            switch (path)
            {
                case "json/modelos.json": return Json(new JArray(D["modelos"].Select(m => new JObject { ["id"] = (string)m, ["name"] = (string)m })));
                case "json/manutencao_tipo.json": return Json(D["manutencao_tipo"]);
                case "json/pessoas.json": return Json(D["pessoas"]);
                case "json/estadosm.json": return Json(new JArray(Rows("estados").Select(s => new JObject { ["id"] = S(s, "id"), ["name"] = S(s, "name") })));
                case "services/mobileupload.ashx":
                case "services/manutencao_signature.ashx":
                case "services/estoqueupload.ashx":
                case "services/os_signature.ashx":
                    type = "text/plain; charset=utf-8";
                    return Upload(path);
            }
            if ((seg[0] == "print" && file.EndsWith(".html")) || (seg[0] == "services" && file.EndsWith(".aspx")))
            {
                type = "text/html; charset=utf-8";
                return Report(Path.GetFileNameWithoutExtension(file).ToLowerInvariant());
            }
            return NotFound;
        }

        string Qv(string k) => Qs[k].ToString();

        // stores the multipart field "File" in this server's temp folder; answers the stored name (plain text) or "error"
        string Upload(string path)
        {
            var f = Form?.Files["File"];
            if (f == null || f.Length == 0) return "error";
            JObject target = null;
            if (path.EndsWith("os_signature.ashx") && (target = Rows("os").FirstOrDefault(o => S(o, "id") == Qv("os_id") && S(o, "bid") == Qv("bid"))) == null) return "error";
            if (path.EndsWith("estoqueupload.ashx") && (target = Rows(Qv("isp") == "1" ? "insumos" : "produtos")
                    .FirstOrDefault(x => S(x, "estoque_id") == Qv("eid") && S(x, "bid") == Qv("bid"))) == null) return "error";
            string ext = Path.GetExtension(Path.GetFileName(f.FileName ?? "")).ToLowerInvariant();
            string name = $"{Qv("bid")}_{Guid.NewGuid():N}{(ext.Length > 1 && ext.Length <= 5 ? ext : ".jpg")}";
            using (var s = File.Create(Path.Combine(Uploads, name))) f.CopyTo(s);
            if (target != null) target[path.EndsWith("os_signature.ashx") ? "assinatura" : "foto"] = name;
            return name;
        }

        // the maintenance kinds by tipo, as the app names them (ManutencaoItem.GetManutencao)
        static readonly string[] Kinds = { "Preventiva", "Corretiva", "", "Instalação", "PMOC", "Ocorrência", "Lavagem", "Dano" };

        // ---- printable views (the app's WebViews open these pages by path, whatever the host) ----
        string Report(string name)
        {
            string Enc(string v) => (v ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
            var h = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>CalsaVio</title></head><body>");
            void Tr(string k, string v) => h.Append("<tr><th align=left>").Append(Enc(k)).Append("</th><td>").Append(Enc(v)).Append("</td></tr>");
            void Hd(string t) => h.Append("<h2>").Append(Enc(t)).Append("</h2><table>");
            if (name.StartsWith("equipamentos_"))
                foreach (var id in Qv("ids").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var m = Rows("manutencoes").FirstOrDefault(x => S(x, "id") == id.Trim());
                    if (m == null) { h.Append("<p>Manutenção ").Append(Enc(id)).Append(" não encontrada</p>"); continue; }
                    var e = Eq(S(m, "eid"));
                    Hd(I(m, "outro") == 1 ? "Manutenção de equipamento" : "Manutenção " + Kinds[Math.Clamp(I(m, "tipo"), 0, 7)]);
                    Tr("Cliente", S(Cli(S(m, "cid")), "nome")); Tr("Equipamento", S(e, "tag") + " " + S(e, "modelo") + " " + S(e, "marca")); Tr("Data", Br(S(m, "data")));
                    foreach (var p in ((JObject)m["campos"]).Properties().Where(p => p.Name != "pecas")) Tr(p.Name, p.Value.ToString());
                    foreach (var p in m["campos"]["pecas"] ?? new JArray()) Tr("Peça", string.Join(" / ", ((JObject)p).Properties().Select(x => x.Value.ToString())));
                    if (S(m, "fotos") != "") Tr("Fotos", S(m, "fotos"));
                    if (S(m, "assinatura") != "") Tr("Assinatura", S(m, "assinatura"));
                    h.Append("</table>");
                }
            else if (name == "osprint" && Rows("os").FirstOrDefault(o => S(o, "id") == Qv("q")) is JObject os)
            {
                var o = OsOut(os, new JObject { ["nivel"] = 2 });   // the printed OS shows the values
                Hd("Ordem de Serviço " + S(o, "numero"));
                foreach (var k in new[] { "data_emissao", "cliente", "telefone", "status", "obs", "obs_tecnico", "subtotal", "outros", "total", "assinatura" }) Tr(k, S(o, k));
                foreach (var it in o["itens"]) Tr("(" + S(it, "item") + ") " + S(it, "modelo"), S(it, "descricao") + " - " + S(it, "valor_total"));
                h.Append("</table>");
            }
            else if (name == "pmocprintmobile")
            {
                Hd("PMOC " + Qv("id") + " - " + Br(Qv("data")));
                foreach (var v in Rows("pmoc_valores").Where(v => S(v, "pmoc_id") == Qv("id") && (Qv("data") == "" || S(v, "date") == Qv("data"))))
                    Tr(S(Eq(S(v, "eid")), "tag") + " campo " + S(v, "field"), (S(v, "value") == "1" ? "feito" : "pendente") + ", próxima " + Br(S(v, "proxima")) + " " + S(v, "obs"));
                h.Append("</table>");
            }
            else if (name == "ocorrencia" && Row("chamados", Qv("q")) is JObject t)
            {
                Hd("Ocorrência " + S(t, "id"));
                Tr("Cliente", S(Cli(S(t, "cid")), "nome")); Tr("Descrição", S(t, "descricao")); Tr("Status", S(t, "status"));
                foreach (var x in Rows("interacoes").Where(x => S(x, "chamado_id") == S(t, "id"))) Tr(S(x, "from_name") + " " + Br(S(x, "data")), S(x, "descricao"));
                h.Append("</table>");
            }
            else if (name == "relatoriolavagens" || name == "relatoriodanos")
            {
                int tipo = name == "relatoriolavagens" ? 6 : 7;
                Hd((tipo == 6 ? "Lavagens" : "Danos") + " " + Br(Qv("ini")) + " a " + Br(Qv("fim")));
                foreach (var m in Rows("manutencoes").Where(m => I(m, "tipo") == tipo && I(m, "outro") == 0 && S(m, "cid") == Qv("q") && (Qv("e") == "" || S(m, "eid") == Qv("e"))
                                                           && string.CompareOrdinal(S(m, "data"), Qv("ini")) >= 0 && (Qv("fim") == "" || string.CompareOrdinal(S(m, "data"), Qv("fim")) <= 0)))
                    Tr(Br(S(m, "data")) + " " + S(Eq(S(m, "eid")), "tag"), (S(m["campos"], "tipo") == "2" ? "Condensadora" : "Evaporadora") + ": " + S(m["campos"], "info"));
                h.Append("</table>");
            }
            else h.Append("<p>Nada encontrado</p>");
            return h.Append("</body></html>").ToString();
        }
    }
}
