// Stands in for the CalsaVio web API: the api/ endpoints the app posts to, each answered from the data and the body.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CalsaVioApi
{
    public partial class Api
    {
        Dictionary<string, Func<object>> Handlers() => new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase)
        {
            ["CalsaVioAuth/"] = Auth,
            ["CalsaVioAgenda/List"] = () => List(Rows("agenda").Where(a => S(a, "bid") == Q("bid") && S(a, "uid") == Q("uid") && string.CompareOrdinal(S(a, "data"), Today) >= 0)
                                              .OrderBy(a => S(a, "data") + S(a, "hora")), AgendaOut),
            // service orders
            ["CalsaVioOs/List"] = () => List(Rows("os").Where(o => S(o, "bid") == Q("bid") && (Has(S(o, "numero"), Q("query")) || Has(S(Cli(S(o, "cid")), "nome"), Q("query"))))
                                           .OrderByDescending(o => S(o, "data")), o => OsOut(o, User(Q("uid")))),
            ["CalsaVioOs/GetOs"] = () => Os(Q("query"), "numero") is JObject o ? OsOut(o, User(Q("uid"))) : null,
            ["CalsaVioOs/UpdateStatus"] = () => OsSet("status", Q("query")),
            ["CalsaVioOs/UpdateObs"] = () => OsSet("obs_tecnico", Q("query")),
            // clients
            ["CalsaVioCliente/List"] = () => List(Rows("clientes").Where(c => MineCli(c) && Has(S(c, "nome"), Q("query").Trim())).OrderBy(c => S(c, "nome")),
                                                 c => new JObject { ["id"] = I(c, "id"), ["nome"] = S(c, "nome") }),
            ["CalsaVioCliente/GetCliente"] = () => Cli(Q("cid")) is JObject c && MineCli(c) ? CliOut(c) : new JObject(),
            ["CalsaVioCliente/GetClienteI"] = () => EqByTag(Q("tag"), true) is JObject e ? CliOut(Cli(S(e, "cid"))) : new JObject(),
            ["CalsaVioCliente/Cidades"] = () => new JArray(Rows("estados").Where(s => S(s, "id") == Q("uf")).SelectMany(s => s["cidades"]).Select(c => c.DeepClone())),
            ["CalsaVioCliente/HaveCNPJ"] = () => HaveDoc("cnpj"),
            ["CalsaVioCliente/HaveCPF"] = () => HaveDoc("cpf"),
            ["CalsaVioCliente/"] = SaveCliente,
            ["CalsaVioCliente/Transferencia"] = () =>
            {
                if (!(Cli(Q("cid")) is JObject c) || Q("mensagem").Trim() == "") return "error";
                int id = NextId("transferencias");
                Add("transferencias", new JObject { ["id"] = id, ["bid"] = Q("bid"), ["cid"] = I(c, "id"), ["de_bid"] = I(c, "bid"), ["nome"] = Q("nome"), ["mensagem"] = Q("mensagem"), ["data"] = Today });
                return id.ToString();
            },
            // equipment
            ["CalsaVioEquipamento/List"] = () => EqList(1),
            ["CalsaVioEquipamento/ListOutros"] = () => EqList(0),
            ["CalsaVioEquipamento/GetByTag"] = () => List(Rows("equipamentos").Where(e => MineEq(e) && Q("tag").Trim() != ""
                                                      && S(e, "tag").StartsWith(Q("tag").Trim(), StringComparison.OrdinalIgnoreCase) && (I(B, "cid") == 0 || S(e, "cid") == Q("cid"))), EqOut),
            ["CalsaVioEquipamento/Filiais"] = () => new JArray((Cli(Q("cliente_id"))?["filiais"] ?? new JArray()).Select(f => new JObject { ["id"] = S(f, "id"), ["name"] = S(f, "nome") + " - " + S(f, "rua") })),
            ["CalsaVioCadEquipamento/"] = () => Cli(Q("cid")) is JObject c && MineCli(c) && Q("modelo").Trim() != "" ? S(NewEq(c, 1), "id") : "error",
            // maintenance
            ["CalsaVioManutencao/"] = () => Q("tipo") == "0" || Q("tipo") == "1" ? SaveMan(I(B, "tipo")) : "error",
            ["CalsaVioManutencao/SaveLavagem"] = () => SaveMan(6),
            ["CalsaVioManutencao/SaveDano"] = () => SaveMan(7),
            ["CalsaVioManutencao/List"] = () => List(History(Eq(Q("eid"))).Where(m => Has(S(m, "data") + " - " + (Kinds.ElementAtOrDefault(I(m, "tipo")) ?? ""), Q("query").Trim())), ManOut),
            ["CalsaVioManutencao/ListOutros"] = () => List(History(Eq(Q("eid"))).Where(m => I(m, "outro") == 1), ManOut),
            ["CalsaVioManutencao/GetByTag"] = () => List(History(EqByTag(Q("tag")), false), ManOut),
            ["CalsaVioManutencao/GetOutro"] = () =>
            {
                var m = Row("manutencoes", Q("mid"));
                if (m == null || I(m, "outro") != 1 || S(m, "bid") != Q("bid")) return new JObject();
                var o = (JObject)m["campos"].DeepClone();
                foreach (var k in new[] { "id", "eid", "cid", "tipo", "data", "fotos", "assinatura" }) o[k] = m[k]?.DeepClone() ?? "";
                return o;
            },
            ["CalsaVioManutencao/SaveOutro"] = SaveOutro,
            ["CalsaVioInstalacao/"] = () =>
            {
                var c = Cli(Q("cid"));
                if (!MineCli(c)) return "error";
                var e = Eq(Q("eid"));
                if (e == null) { if (Q("modelo").Trim() == "") return "error"; e = NewEq(c, 1); }
                return MineEq(e) ? Rec(e, 3, Campos()) : "error";
            },
            ["CalsaVioInstalacao/Executantes"] = () => new JArray(Rows("users").Concat(Rows("instaladores")).Where(u => S(u, "bid") == Q("bid"))
                                                      .Select(u => new JObject { ["id"] = S(u, "id"), ["name"] = S(u, "nome") })),
            // PMOC
            ["CalsaVioPmoc/List"] = () => List(Rows("pmocs").Where(p => S(p, "bid") == Q("bid") && Has(S(Cli(S(p, "cid")), "nome"), Q("query").Trim())
                                               && (Q("tag").Trim() == "" || PmocEqs(p).Any(e => S(e, "tag").Equals(Q("tag").Trim(), StringComparison.OrdinalIgnoreCase))))
                                               .OrderBy(p => S(p, "data")),
                                             p => new JObject { ["pmoc_id"] = I(p, "id"), ["data"] = Br(S(p, "data")), ["cliente"] = S(Cli(S(p, "cid")), "nome"), ["tipo"] = I(p, "tipo") }),
            ["CalsaVioPmoc/Fields"] = PmocFields,
            ["CalsaVioPmoc/SaveFields"] = PmocSave,
            // tickets
            ["CalsaVioOcorrencias/List"] = () => List(Rows("chamados").Where(t => S(t, "bid") == Q("bid") && Has(S(t, "descricao") + S(Cli(S(t, "cid")), "nome"), Q("query")))
                                                   .OrderBy(t => I(t, "status") == 3).ThenByDescending(t => I(t, "id")), TicketOut),
            ["CalsaVioOcorrencias/Interactions"] = () => Ticket() == null ? new JArray() : List(Rows("interacoes").Where(x => S(x, "chamado_id") == Q("query"))
                                                   .OrderBy(x => S(x, "data") + S(x, "hora")).ThenBy(x => I(x, "id")), InteractionOut),
            ["CalsaVioOcorrencias/FinalizarChamado"] = () => TicketSet(3),
            ["CalsaVioOcorrencias/ReabrirChamado"] = () => TicketSet(0),
            ["CalsaVioOcorrencias/TechNotification"] = () => Ticket() is JObject t ? Interact(t, Q("uuid"), "Técnico a caminho: " + S(User(Q("uuid")), "nome") + " está indo ao local.") : "error",
            ["CalsaVioOcorrencias/Categorias"] = () => D["chamado_categorias"],
            ["CalsaVioOcorrencias/Save"] = () =>
            {
                var e = EqByTag(Q("tag"));
                var c = D["chamado_categorias"].FirstOrDefault(k => S(k, "id") == Q("categoria_id"));
                if (e == null || c == null || Q("descricao").Trim() == "") return "error";
                int id = NextId("chamados");
                Add("chamados", new JObject { ["id"] = id, ["bid"] = I(B, "bid"), ["cid"] = I(e, "cid"), ["eid"] = I(e, "id"), ["uid"] = I(B, "uid"), ["tipo_id"] = 1, ["categoria_id"] = I(c, "id"),
                    ["categoria"] = S(c, "name"), ["descricao"] = Q("descricao"), ["status"] = 0, ["rating"] = 0, ["data"] = Today, ["data_fim"] = "" });
                return id.ToString();
            },
            ["CalsaVioOcorrencias/SaveInteraction"] = () =>
            {
                var t = Ticket();
                if (t == null || Q("descricao").Trim() == "") return "error";
                if (I(t, "status") != 3) t["status"] = 2;   // answered by the company
                return Interact(t, Q("uid"), Q("descricao"));
            },
            // messages, stock
            ["CalsaVioMensagens/List"] = () => List(Rows("mensagens").Where(m => S(m, "bid") == Q("bid") && (I(m, "uid") == 0 || S(m, "uid") == Q("uid"))).OrderByDescending(m => S(m, "data")),
                                                  m => new JObject { ["message"] = S(m, "message"), ["data"] = Br(S(m, "data")), ["status"] = S(m, "status") }),
            ["CalsaVioEstoqueV2/ProdutoByTag"] = () => Stock("produtos"),
            ["CalsaVioEstoqueV2/InsumoByTag"] = () => Stock("insumos"),
        };

        object Auth()
        {
            var u = Rows("users").FirstOrDefault(x => S(x, "login") == Q("login").Trim() && S(x, "senha") == Q("senha"));
            return new JObject
            {
                ["Id"] = S(u, "id"), ["Bid"] = S(u, "bid"), ["Nome"] = S(u, "nome"), ["Acesso"] = S(u, "acesso"), ["Email"] = S(u, "email"),
                ["Nivel"] = I(u, "nivel"), ["Cargo"] = S(u, "cargo"), ["PhotoPermission"] = S(u, "foto"), ["PmocPermission"] = S(u, "pmoc")
            };
        }

        JObject AgendaOut(JObject a)
        {
            var c = Cli(S(a, "cid"));
            var o = Pick(c, "nome contato rua numero bairro cidade uf cep telefone celular email referencia", new JObject { ["id"] = I(c, "id") });
            o["cidadeTxt"] = City(S(c, "cidade"));
            o["latitude"] = double.TryParse(S(c, "latitude"), System.Globalization.NumberStyles.Float, Inv, out double la) ? la : (double?)null;
            o["longitude"] = double.TryParse(S(c, "longitude"), System.Globalization.NumberStyles.Float, Inv, out double lo) ? lo : (double?)null;
            if (S(a, "referencia") != "") o["referencia"] = S(a, "referencia");
            Pick(a, "tipo descricao evento os", o);
            o["hora"] = Br(S(a, "data")) + " " + S(a, "hora");
            return o;
        }

        // ---- service orders ----
        JObject Os(string v, string key) => Rows("os").FirstOrDefault(o => v != "" && S(o, key) == v && S(o, "bid") == Q("bid"));
        JObject OsOut(JObject o, JObject user)
        {
            var c = Cli(S(o, "cid"));
            var itens = new JArray(o["itens"].Select(it => new JObject
            {
                ["id"] = I(it, "id"), ["item"] = I(it, "item"), ["modelo"] = S(it, "modelo"), ["descricao"] = S(it, "descricao"),
                ["valor_unitario"] = Money(M(it, "valor_unitario")), ["valor_total"] = Money(M(it, "valor_unitario") * Math.Max(1, I(it, "qtd")))
            }));
            decimal sub = itens.Sum(it => M(it, "valor_total")), outros = M(o, "outros");
            return new JObject
            {
                ["id"] = S(o, "id"), ["numero"] = S(o, "numero"), ["data_emissao"] = Br(S(o, "data")), ["cliente"] = S(c, "nome"),
                ["telefone"] = S(c, "telefone") != "" ? S(c, "telefone") : S(c, "celular"), ["money_visible"] = I(user, "nivel") >= 2,
                ["subtotal"] = Money(sub), ["outros"] = Money(outros), ["total"] = Money(sub + outros), ["assinatura"] = S(o, "assinatura"),
                ["status"] = S(o, "status"), ["obs"] = S(o, "obs"), ["obs_tecnico"] = S(o, "obs_tecnico"), ["itens"] = itens
            };
        }
        object OsSet(string key, string value)
        {
            if (!(Os(Q("oid"), "id") is JObject o)) return "error";
            o[key] = value;
            return S(o, "id");
        }

        // ---- clients ----
        JObject CliOut(JObject c)
        {
            var o = Pick(c, "codigo nome nascimento contato tipo cargo profissao rua numero bairro cidade cidadeTxt uf cep telefone celular email site email1 cnpj ie im cpf rg orgao referencia data_cadastro latitude longitude descricao",
                new JObject { ["id"] = I(c, "id"), ["bid"] = I(c, "bid") });
            o["cidadeTxt"] = City(S(c, "cidade"));
            o["data_cadastro"] = Br(S(c, "data"));
            o["ownerid"] = I(c, "ownerid"); o["ativo"] = 1;
            return o;
        }
        bool DocTaken(string key, string v) => Digits(v) != "" && Rows("clientes").Any(c => MineCli(c) && Digits(S(c, key)) == Digits(v));
        object HaveDoc(string key) => DocTaken(key, Q(key)) ? "yes" : "no";
        object SaveCliente()
        {
            if (Q("nome").Trim() == "" || DocTaken("cnpj", Q("cnpj")) || DocTaken("cpf", Q("cpf"))) return "error";
            int id = NextId("clientes");
            var c = Campos();
            c["id"] = id; c["bid"] = I(B, "bid"); c["codigo"] = "C" + id; c["data"] = Today; c["filiais"] = new JArray();
            foreach (var k in new[] { "cnpj", "cpf" }) if (Digits(Q(k)) == "") c[k] = "";
            // a new client gets its address as the first branch
            ((JArray)c["filiais"]).Add(new JObject { ["id"] = Rows("clientes").SelectMany(x => x["filiais"]).Select(f => I(f, "id")).DefaultIfEmpty(0).Max() + 1,
                ["nome"] = "Principal", ["rua"] = (Q("rua") + ", " + Q("numero")).Trim(' ', ',') });
            Add("clientes", c);
            return id.ToString();
        }

        // ---- equipment ----
        JArray EqList(int isar) => List(Rows("equipamentos").Where(e => MineEq(e) && S(e, "cid") == Q("cid") && I(e, "isar") == isar
                                        && Has(S(e, "tag") + " " + S(e, "modelo") + " " + S(e, "marca") + " " + S(e, "local"), Q("query").Trim())).OrderBy(e => S(e, "tag")), EqOut);
        JObject EqOut(JObject e)
        {
            var o = Pick(e, "tag modelo marca capacidade local modelo_evaporadora numero_evaporadora modelo_condensadora numero_condensadora gas_usado tensao",
                new JObject { ["id"] = S(e, "id") });
            // days until the next preventive is due (negative: overdue); blank when never maintained
            var last = History(e).Where(m => I(m, "tipo") == 0 && I(m, "outro") == 0).Select(m => Day(S(m, "data"))).DefaultIfEmpty(DateTime.MinValue).Max();
            o["vencido"] = last == DateTime.MinValue ? "" : ((last.AddDays(I(e, "periodo") > 0 ? I(e, "periodo") : 90) - DateTime.Today).Days).ToString();
            o["selected"] = ""; o["voltagem"] = S(e, "tensao");
            o["isar"] = I(e, "isar"); o["endereco_id"] = I(e, "endereco_id");
            return o;
        }
        JObject NewEq(JObject cli, int isar)
        {
            int id = NextId("equipamentos");
            var e = Pick(B, "modelo marca capacidade local modelo_evaporadora numero_evaporadora modelo_condensadora numero_condensadora gas_usado tensao");
            e["id"] = id; e["cid"] = I(cli, "id"); e["tag"] = "CV" + (1000 + id); e["isar"] = isar; e["periodo"] = 90;
            e["endereco_id"] = I(B, "endereco_id") != 0 ? I(B, "endereco_id") : I(cli["filiais"]?.FirstOrDefault(), "id");
            return Add("equipamentos", e);
        }

        // ---- maintenance ----
        // the maintenance history of an equipment: its records, plus PMOC checklists (tipo 4) and tickets (tipo 5) about it
        IEnumerable<JObject> History(JObject e, bool extra = true)
        {
            if (!MineEq(e)) return Enumerable.Empty<JObject>();
            string eid = S(e, "id");
            var pm = Rows("pmoc_valores").Where(v => S(v, "eid") == eid).GroupBy(v => S(v, "pmoc_id") + "|" + S(v, "date"))
                .Select(g => new JObject { ["id"] = I(g.First(), "pmoc_id"), ["cid"] = I(e, "cid"), ["tipo"] = 4, ["data"] = S(g.First(), "date"), ["fotos"] = "" });
            var tk = Rows("chamados").Where(t => S(t, "eid") == eid)
                .Select(t => new JObject { ["id"] = I(t, "id"), ["cid"] = I(t, "cid"), ["tipo"] = 5, ["data"] = S(t, "data"), ["fotos"] = "" });
            return Rows("manutencoes").Where(m => S(m, "eid") == eid).Concat(extra ? pm.Concat(tk) : Enumerable.Empty<JObject>()).OrderByDescending(m => S(m, "data")).ThenByDescending(m => I(m, "id"));
        }
        static JObject ManOut(JObject m) => new JObject
        {
            ["mid"] = I(m, "id"), ["cid"] = I(m, "cid"), ["data_cadastro"] = S(m, "data"), ["tipo"] = I(m, "tipo"),
            ["hasfotos"] = S(m, "fotos").Split(',', StringSplitOptions.RemoveEmptyEntries).Length
        };
        string Rec(JObject e, int tipo, JObject campos, int outro = 0)
        {
            int id = NextId("manutencoes");
            Add("manutencoes", new JObject { ["id"] = id, ["eid"] = I(e, "id"), ["cid"] = I(e, "cid"), ["bid"] = I(B, "bid"), ["tipo"] = tipo, ["outro"] = outro,
                ["data"] = Today, ["fotos"] = Q("photos"), ["assinatura"] = Q("assinatura"), ["campos"] = campos });
            return id.ToString();
        }
        object SaveMan(int tipo)
        {
            var e = Eq(Q("eid"));
            if (!MineEq(e) || I(e, "isar") != 1) return "error";
            var pecas = B["pecas"] as JArray;
            if (pecas != null && pecas.Any(p => S(p, "peca").Trim() == "")) return "error";
            return Rec(e, tipo, Campos(tipo < 6 ? "tipo" : "_"));
        }
        object SaveOutro()
        {
            var e = Eq(Q("eid"));
            if (!MineEq(e)) return "error";
            var campos = Campos("tipo");
            if (Row("manutencoes", Q("manutencao_id")) is JObject m && I(m, "outro") == 1 && S(m, "bid") == Q("bid"))
            {
                m["campos"] = campos; m["tipo"] = I(B, "tipo");
                if (Q("photos") != "") m["fotos"] = Q("photos");
                if (Q("assinatura") != "") m["assinatura"] = Q("assinatura");
                return S(m, "id");
            }
            return Rec(e, I(B, "tipo"), campos, 1);
        }

        // ---- PMOC ----
        IEnumerable<JObject> PmocEqs(JObject p) => p["eids"].Select(x => Eq((string)x)).Where(e => e != null);
        object PmocFields()
        {
            var p = Row("pmocs", Q("uid"));
            if (p == null || S(p, "bid") != Q("bid")) return new JArray();
            string date = Q("data") != "" ? Q("data") : S(p, "data"), pid = S(p, "id");
            var groups = p["grupos"].Select(g => Row("pmoc_grupos", (string)g)).Where(g => g != null).ToList();
            return new JArray(PmocEqs(p).Where(e => Q("tag").Trim() == "" || S(e, "tag").Equals(Q("tag").Trim(), StringComparison.OrdinalIgnoreCase)).Select(e => new JObject
            {
                ["id"] = I(e, "id"), ["tag"] = S(e, "tag"), ["modelo"] = S(e, "modelo"),
                ["fields"] = new JArray(groups.Select(g => new JObject
                {
                    ["pmoc_id"] = I(p, "id"), ["group_id"] = I(g, "id"), ["group"] = S(g, "nome"),
                    ["list"] = new JArray(g["campos"].Select(f =>
                    {
                        var v = Rows("pmoc_valores").FirstOrDefault(x => S(x, "pmoc_id") == pid && S(x, "date") == date && S(x, "eid") == S(e, "id") && S(x, "field") == S(f, "field"));
                        return new JObject
                        {
                            ["pmoc_id"] = I(p, "id"), ["field"] = S(f, "field"), ["value"] = v == null ? "0" : S(v, "value"),
                            // the app shows data + period as the next date: a saved next date is given back as next - period
                            ["data"] = v == null ? date : Back(Day(S(v, "proxima")), S(f, "period")).ToString("yyyy-MM-dd"),
                            ["period"] = S(f, "period"), ["fieldname"] = S(f, "nome"), ["group_id"] = I(g, "id"), ["groupname"] = S(g, "nome"), ["obs"] = S(v, "obs")
                        };
                    }))
                }))
            }));
        }
        static DateTime Back(DateTime d, string period)
        {
            switch (period.ToLowerInvariant())
            {
                case "q": return d.AddDays(-15);
                case "m": return d.AddMonths(-1);
                case "b": return d.AddMonths(-2);
                case "t": return d.AddMonths(-3);
                case "s": return d.AddMonths(-6);
                case "a": return d.AddYears(-1);
                default: return d;
            }
        }
        object PmocSave()
        {
            var q = B["query"] is JValue js ? Parse((string)js) : B["query"];   // the PEquipo as the app's DataContractJsonSerializer wrote it
            var e = Eq(S(q, "id"));
            var saved = new HashSet<string>();
            foreach (var f in (q?["fields"] as JArray ?? new JArray()).SelectMany(g => g["list"] as JArray ?? new JArray()))
            {
                var p = Row("pmocs", S(f, "pmoc_id"));
                if (p == null || S(p, "bid") != Q("bid") || e == null || !p["eids"].Any(x => (string)x == S(e, "id"))) continue;
                string date = Q("date") != "" ? Q("date") : S(p, "data");
                var v = Rows("pmoc_valores").FirstOrDefault(x => S(x, "pmoc_id") == S(p, "id") && S(x, "date") == date && S(x, "eid") == S(e, "id") && S(x, "field") == S(f, "field"))
                        ?? Add("pmoc_valores", new JObject { ["pmoc_id"] = I(p, "id"), ["date"] = date, ["eid"] = I(e, "id"), ["field"] = S(f, "field") });
                v["value"] = S(f, "value") == "1" ? "1" : "0"; v["proxima"] = S(f, "data").Length >= 10 ? S(f, "data").Substring(0, 10) : date; v["obs"] = S(f, "obs");
                v["uid"] = Q("uid"); saved.Add(S(p, "id"));
            }
            return saved.Count == 0 ? "error" : saved.First();
        }

        // ---- tickets ----
        JObject Ticket() => Rows("chamados").FirstOrDefault(t => S(t, "id") == Q("query") && S(t, "bid") == Q("bid"));
        JObject TicketOut(JObject t)
        {
            var e = Eq(S(t, "eid"));
            return new JObject
            {
                ["chamado_id"] = I(t, "id"), ["tipo_id"] = I(t, "tipo_id"), ["cliente_id"] = I(t, "cid"), ["categoria_id"] = I(t, "categoria_id"), ["equipamento_id"] = I(t, "eid"),
                ["categoria"] = S(t, "categoria"), ["descricao"] = S(t, "descricao"), ["status"] = I(t, "status"), ["rating"] = I(t, "rating"),
                ["data_cadastro"] = Br(S(t, "data")), ["data_fim"] = Br(S(t, "data_fim")), ["tag"] = S(e, "tag"), ["nome"] = S(Cli(S(t, "cid")), "nome"), ["modelo"] = S(e, "modelo")
            };
        }
        static JObject InteractionOut(JObject x) => new JObject
        {
            ["chamado_id"] = I(x, "chamado_id"), ["from_id"] = I(x, "from_id"), ["from_client"] = I(x, "from_client"), ["from_name"] = S(x, "from_name"),
            ["descricao"] = S(x, "descricao"), ["data_cadastro"] = Br(S(x, "data")) + " " + S(x, "hora")
        };
        string Interact(JObject t, string uid, string text)
        {
            int id = NextId("interacoes");
            Add("interacoes", new JObject { ["id"] = id, ["chamado_id"] = I(t, "id"), ["from_id"] = int.TryParse(uid, out int u) ? u : 0, ["from_client"] = 0,
                ["from_name"] = S(User(uid), "nome"), ["descricao"] = text, ["data"] = Today, ["hora"] = DateTime.Now.ToString("HH:mm") });
            return id.ToString();
        }
        object TicketSet(int status)
        {
            if (!(Ticket() is JObject t)) return "error";
            t["status"] = status; t["data_fim"] = status == 3 ? Today : "";
            return S(t, "id");
        }

        // ---- stock ----
        object Stock(string table) => Rows(table).FirstOrDefault(x => S(x, "bid") == Q("bid") && Q("tag").Trim() != "" && S(x, "tag").Equals(Q("tag").Trim(), StringComparison.OrdinalIgnoreCase)) is JObject s
            ? Pick(s, table == "produtos" ? "estoque_id tag nome categoria fabricante valor_compra valor_venda qtd qtd_min foto" : "estoque_id tag nome categoria valor_compra valor_venda qtd qtd_min foto")
            : new JObject();
    }
}
