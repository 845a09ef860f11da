/*
 * Plain data models, nearly all built from public get/set properties, with no logic beyond
 * constructors and a few computed members. Several classes have a constructor that copies each
 * argument into the property of the same name, plus an empty constructor so an instance can be
 * created first and filled afterwards. DbLoginItem and DbUserItem carry sqlite-net attributes that
 * map them onto local tables. A few members derive display values: text and Xamarin.Forms colors
 * are computed from tipo, hasfotos or vencido when read, while System.Drawing colors are stored
 * whenever from_client or status is assigned. Types link only by holding one another: OsItem holds
 * OsItemService rows, PEquipo and PEquipoI hold PFields groups, and each PFields holds a PField
 * list.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;

namespace CalsaVio.app.Models
{
    /// <summary>
    /// Coordinates here are nullable doubles, so a missing position is null rather than zero;
    /// ClienteFull keeps the same coordinates as strings, so moving values between the two needs
    /// parsing.
    /// </summary>
    public class AgendaItem
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string contato { get; set; }
        public string tipo { get; set; }
        //ENDERECO
        public string rua { get; set; }
        public string numero { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string cidadeTxt { get; set; }
        public string uf { get; set; }
        public string cep { get; set; }
        public string telefone { get; set; }
        public string celular { get; set; }
        public string email { get; set; }
        public string referencia { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public string descricao { get; set; }
        public string evento { get; set; }
        public string hora { get; set; }
        public string os { get; set; }

        /// <summary>
        /// Arguments are positional and many share the string type, so swapping two neighbours
        /// still compiles and silently fills the wrong properties; nothing is validated and nulls
        /// are stored as given.
        /// </summary>
        public AgendaItem(int id, string nome, string contato,
                    string tipo, string rua,
                    string numero, string bairro,
                    string cidade, string cidadeTxt, string uf,
                    string cep, string telefone, string celular,
                    string email, string referencia,
                    double? latitude, double? longitude, string descricao,
string evento, string hora, string os)
        {
            this.id = id;
            this.nome = nome;
            this.contato = contato;
            this.tipo = tipo;
            this.rua = rua;
            this.numero = numero;
            this.bairro = bairro;
            this.cidade = cidade;
            this.cidadeTxt = cidadeTxt;
            this.uf = uf;
            this.cep = cep;
            this.telefone = telefone;
            this.celular = celular;
            this.email = email;
            this.referencia = referencia;
            this.latitude = latitude;
            this.longitude = longitude;
            this.descricao = descricao;
            this.evento = evento;
            this.hora = hora;
            this.os = os;
        }

        /// <summary>
        /// Leaves every string and coordinate null and id at 0, for callers that set properties one
        /// by one.
        /// </summary>
        public AgendaItem() { }
    }

    /// <summary>
    /// Nivel is the only integer member; the two permission values are kept as strings, so any
    /// check against them compares text.
    /// </summary>
    public class Auth
    {
        public string Id { get; set; }
        public string Bid { get; set; }
        public string Nome { get; set; }
        public string Acesso { get; set; }
        public string Email { get; set; }
        public int Nivel { get; set; }
        public string Cargo { get; set; }
        //PERMISSION
        public string PhotoPermission { get; set; }
        public string PmocPermission { get; set; }
    }

    /// <summary>
    /// Unlike AgendaItem, latitude and longitude are strings here, and ativo and ownerid are ints.
    /// </summary>
    public class ClienteFull
    {
        public int id { get; set; }
        public int bid { get; set; }
        public string codigo { get; set; }
        public string nome { get; set; }
        public string nascimento { get; set; }
        public string contato { get; set; }
        public string tipo { get; set; }
        public string cargo { get; set; }
        public string profissao { get; set; }
        public string rua { get; set; }
        public string numero { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string cidadeTxt { get; set; }
        public string uf { get; set; }
        public string cep { get; set; }
        public string telefone { get; set; }
        public string celular { get; set; }
        public string email { get; set; }
        public string site { get; set; }
        public string email1 { get; set; }
        public string cnpj { get; set; }
        public string ie { get; set; }
        public string im { get; set; }
        public string cpf { get; set; }
        public string rg { get; set; }
        public string orgao { get; set; }
        public string referencia { get; set; }
        public string data_cadastro { get; set; }
        public int ownerid { get; set; }
        public int ativo { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string descricao { get; set; }

        /// <summary>
        /// Takes 34 positional arguments in the same order as the properties above; keep call sites
        /// in this exact order when adding or moving a member, since most neighbours are strings
        /// and a shift would not fail to compile.
        /// </summary>
        public ClienteFull(int id, int bid, string codigo,
                    string nome, string nascimento, string contato,
                    string tipo, string cargo, string profissao,
                    string rua, string numero, string bairro,
                    string cidade, string cidadeTxt, string uf,
                    string cep, string telefone, string celular,
                    string email, string site, string email1,
                    string cnpj, string ie, string im,
                    string cpf, string rg, string orgao,
                    string referencia, string data_cadastro,
                    int ownerid, int ativo, string latitude, string longitude, string descricao)
        {
            this.id = id;
            this.bid = bid;
            this.codigo = codigo;
            this.nome = nome;
            this.nascimento = nascimento;
            this.contato = contato;
            this.tipo = tipo;
            this.cargo = cargo;
            this.profissao = profissao;
            this.rua = rua;
            this.numero = numero;
            this.bairro = bairro;
            this.cidade = cidade;
            this.cidadeTxt = cidadeTxt;
            this.uf = uf;
            this.cep = cep;
            this.telefone = telefone;
            this.celular = celular;
            this.email = email;
            this.site = site;
            this.email1 = email1;
            this.cnpj = cnpj;
            this.ie = ie;
            this.im = im;
            this.cpf = cpf;
            this.rg = rg;
            this.orgao = orgao;
            this.referencia = referencia;
            this.data_cadastro = data_cadastro;
            this.ownerid = ownerid;
            this.ativo = ativo;
            this.latitude = latitude;
            this.longitude = longitude;
            this.descricao = descricao;
        }

        public ClienteFull() { }
    }

    /// <summary>
    /// Holds only the id and nome pair, with no address or document data.
    /// </summary>
    public class ClienteItem
    {
        public int id { get; set; }
        public string nome { get; set; }
        public ClienteItem(int id, string nome)
        {
            this.id = id;
            this.nome = nome;
        }

        public ClienteItem() { }
    }

    /// <summary>
    /// The Table attribute fixes the SQLite table name as DbLogin regardless of the class name.
    /// </summary>
    [Table("DbLogin")]
    public class DbLoginItem
    {

        /// <summary>
        /// PrimaryKey without AutoIncrement means the caller must supply Id, and inserting a second
        /// row with the same Id breaks the key constraint unless an insert-or-replace call is used.
        /// </summary>
        [PrimaryKey, MaxLength(11)]
        public int Id { get; set; }

        /// <summary>
        /// sqlite-net writes MaxLength into the column type as varchar(30), but SQLite does not
        /// enforce declared lengths, so longer text is still stored.
        /// </summary>
        [MaxLength(30)]
        public string Login { get; set; }

        [MaxLength(30)]
        public string Senha { get; set; }
    }

    /// <summary>
    /// Mapped to the DbUser table with the same caller-supplied Id key as DbLoginItem; Uid and Bid
    /// are stored as text here.
    /// </summary>
    [Table("DbUser")]
    public class DbUserItem
    {
        [PrimaryKey, MaxLength(11)]
        public int Id { get; set; }

        [MaxLength(11)]
        public string Uid { get; set; }

        [MaxLength(11)]
        public string Bid { get; set; }

        [MaxLength(255)]
        public string Nome { get; set; }
    }

    /// <summary>
    /// Differs from DropdownString only in that id is an int; selected is a string in both, not a
    /// bool.
    /// </summary>
    public class Dropdown
    {
        public int id { get; set; }
        public string name { get; set; }
        public string selected { get; set; }
    }

    public class DropdownString
    {
        public string id { get; set; }
        public string name { get; set; }
        public string selected { get; set; }
    }

    /// <summary>
    /// Row model whose two computed getters build display text and a background color from the
    /// plain fields.
    /// </summary>
    public class EquipamentoItem
    {
        public string id { get; set; }
        public string tag { get; set; }
        public string modelo { get; set; }
        public string marca { get; set; }
        public string capacidade { get; set; }
        public string local { get; set; }
        public string vencido { get; set; }
        public string selected { get; set; }
        /// <summary>
        /// Builds "tag - local modelo / marca" and collapses doubled spaces left by empty parts;
        /// Replace makes one pass, so with local "" and modelo "" the three spaces become two,
        /// giving "T1 -  / B".
        /// </summary>
        public string GetEquipamento { get => $"{tag} - {local} {modelo} / {marca}".Replace("  ", " "); }
        /// <summary>
        /// Parses vencido as an integer: below 0 gives a pale red tint, 1 to 6 a pale yellow, and 0
        /// or 7 and above translucent white; for example "-3" is red, "5" yellow, "10" white.
        /// </summary>
        public Color GetColor
        {
            get
            {
                try
                {
                    // Convert.ToInt32 turns a null string into 0, so null vencido falls to white;
                    // text such as "abc" or "2.5" throws and is caught below.
                    return Convert.ToInt32(vencido) < 0 ? Color.FromRgba(255, 231, 231, 150) : Convert.ToInt32(vencido) > 0 && Convert.ToInt32(vencido) < 7 ? Color.FromRgba(255, 255, 227, 150) : Color.FromRgba(255, 255, 255, 100);
                }
                catch (Exception)
                {
                    // Any parse failure, including format and overflow errors, gets the same
                    // translucent white as the non-urgent case.
                    return Color.FromRgba(255, 255, 255, 100);
                }
            }
        }
        public int isar { get; set; }
    }

    /// <summary>
    /// Same base fields as EquipamentoItem, without computed members, plus evaporator and condenser
    /// data and an integer endereco_id.
    /// </summary>
    public class Equipamento
    {
        public string id { get; set; }
        public string tag { get; set; }
        public string modelo { get; set; }
        public string marca { get; set; }
        public string capacidade { get; set; }
        public string local { get; set; }
        public string vencido { get; set; }
        public string selected { get; set; }
        public string modelo_evaporadora { get; set; }
        public string numero_evaporadora { get; set; }
        public string modelo_condensadora { get; set; }
        public string numero_condensadora { get; set; }
        public string gas_usado { get; set; }
        public string tensao { get; set; }
        public string voltagem { get; set; }
        public int endereco_id { get; set; }
    }

    /// <summary>
    /// Quantities and prices are strings, so sorting or totals require parsing by the caller.
    /// </summary>
    public class EstoqueInsumo
    {
        public string estoque_id { get; set; }
        public string tag { get; set; }
        public string nome { get; set; }
        public string categoria { get; set; }
        public string valor_compra { get; set; }
        public string valor_venda { get; set; }
        public string qtd { get; set; }
        public string qtd_min { get; set; }
        public string foto { get; set; }
    }

    /// <summary>
    /// Same shape as EstoqueInsumo plus fabricante.
    /// </summary>
    public class EstoqueProduto
    {
        public string estoque_id { get; set; }
        public string tag { get; set; }
        public string nome { get; set; }
        public string categoria { get; set; }
        public string fabricante { get; set; }
        public string valor_compra { get; set; }
        public string valor_venda { get; set; }
        public string qtd { get; set; }
        public string qtd_min { get; set; }
        public string foto { get; set; }
    }

    /// <summary>
    /// obj is untyped, so whoever reads it must know what type was stored for the given type value.
    /// </summary>
    public class FormField
    {
        public int id { get; set; }
        public string field_name { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public object obj { get; set; }
        /// <summary>
        /// Stored as a plain delegate property rather than an event, so assigning it replaces any
        /// previous handler instead of adding to it.
        /// </summary>
        public EventHandler CheckedChanged { get; set; }
        public string Source { get; set; }
        public string SourcePost { get; set; }
        /// <summary>
        /// The initializer makes every field visible unless a caller sets it to false.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public string Mask { get; set; }
    }

    public class InteractionItem
    {
        public int chamado_id { get; set; }
        public int from_id { get; set; }

        private int _from_client;
        /// <summary>
        /// The setter also recomputes tcolor; comparing ToString() with "0" is the same as testing
        /// the value for zero, so 0 gives Green and any other value, negatives included, gives Red.
        /// </summary>
        public int from_client
        {
            get => _from_client;
            set
            {
                _from_client = value;
                if (_from_client.ToString() == "0")
                    _tcolor = System.Drawing.Color.Green;
                else
                    _tcolor = System.Drawing.Color.Red;
            }
        }
        public string from_name { get; set; }
        public string descricao { get; set; }
        public string data_cadastro { get; set; }
        /// <summary>
        /// System.Drawing.Color is written out in full because the Xamarin.Forms import makes a
        /// bare Color mean Xamarin.Forms.Color.
        /// </summary>
        private System.Drawing.Color _tcolor;
        /// <summary>
        /// Read-only; until from_client is assigned, even to 0, it holds
        /// default(System.Drawing.Color), which is Color.Empty rather than Green.
        /// </summary>
        public System.Drawing.Color tcolor => _tcolor;
    }

    public class ManutencaoItem
    {
        public int mid { get; set; }
        public int cid { get; set; }
        public string data_cadastro { get; set; }
        public int tipo { get; set; }
        public int hasfotos { get; set; }

        /// <summary>
        /// Maps tipo to a label and prefixes data_cadastro; tipo 4 with data "10/05" gives "10/05 -
        /// PMOC", while 2, negatives or values above 7 match no case and yield "10/05 - ".
        /// </summary>
        public string GetManutencao
        {
            get
            {
                var s = "";
                switch (tipo)
                {
                    case 0:
                        s = "Preventiva";
                        break;
                    case 1:
                        s = "Corretiva";
                        break;
                    case 3:
                        s = "Instalação";
                        break;
                    case 4:
                        s = "PMOC";
                        break;
                    case 5:
                        s = "Ocorrência";
                        break;
                    case 6:
                        s = "Lavagem";
                        break;
                    case 7:
                        s = "Dano";
                        break;
                }
                return $"{data_cadastro} - {s}";
            }
        }

        /// <summary>
        /// True only for a positive hasfotos count; 0 or negative hides.
        /// </summary>
        public bool GetVisible
        {
            get
            {
                return hasfotos > 0;
            }
        }

        /// <summary>
        /// False only when tipo is 4; every other value, unmapped ones included, is visible.
        /// </summary>
        public bool GetCVisible
        {
            get
            {
                return tipo == 4 ? false : true;
            }
        }

        /// <summary>
        /// Returns one fixed translucent white, the same value EquipamentoItem uses for its
        /// non-urgent case.
        /// </summary>
        public Color GetColor
        {
            get
            {
                return Color.FromRgba(255, 255, 255, 100);
            }
        }
    }

    public class MensagemItem
    {
        public string message { get; set; }
        public string data { get; set; }
        public string status { get; set; }
    }

    public class OcorrenciaItem
    {
        public int chamado_id { get; set; }
        public int tipo_id { get; set; }
        public int cliente_id { get; set; }
        public int categoria_id { get; set; }
        public int equipamento_id { get; set; }
        public string categoria { get; set; }
        public string descricao { get; set; }
        private int _status;
        /// <summary>
        /// Assigning status also sets tcolor: 0 Red, 1 Orange, 2 Green, anything else Gray.
        /// </summary>
        public int status
        {
            get => _status;
            set
            {
                _status = value;
                switch (value)
                {
                    case 0:
                        _tcolor = System.Drawing.Color.Red;
                        break;
                    case 1:
                        _tcolor = System.Drawing.Color.Orange;
                        break;
                    case 2:
                        _tcolor = System.Drawing.Color.Green;
                        break;
                    default:
                        _tcolor = System.Drawing.Color.Gray;
                        break;
                }
            }
        }

        public int rating { get; set; }
        public string data_cadastro { get; set; }
        public string data_fim { get; set; }
        //EQUIPAMENTO
        public string tag { get; set; }
        public string nome { get; set; }
        public string modelo { get; set; }
        private System.Drawing.Color _tcolor;
        public System.Drawing.Color tcolor => _tcolor;

        /// <summary>
        /// Does not run the status setter, so a new instance has status 0 but tcolor still
        /// Color.Empty, not Red, until status is assigned.
        /// </summary>
        public OcorrenciaItem() { }

        public OcorrenciaItem(
                    int chamado_id,
                    int tipo_id, int cliente_id, int categoria_id, int equipamento_id,
                    string categoria, string descricao,
                    int status, int rating, string data_cadastro, string data_fim,
                    string tag, string nome, string modelo)
        {
            this.chamado_id = chamado_id;
            this.tipo_id = tipo_id;
            this.cliente_id = cliente_id;
            this.categoria_id = categoria_id;
            this.equipamento_id = equipamento_id;
            this.categoria = categoria;
            this.descricao = descricao;
            // Assigning through the property, not the backing field, is what gives tcolor its
            // value when this constructor is used.
            this.status = status;
            this.rating = rating;
            this.data_cadastro = data_cadastro;
            this.data_fim = data_fim;
            this.tag = tag;
            this.nome = nome;
            this.modelo = modelo;

        }
    }
    /// <summary>
    /// Money values and status stay strings, and itens is null until a list is assigned.
    /// </summary>
    public class OsItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string id { get; set; }
        public string numero { get; set; }
        public string data_emissao { get; set; }
        public string cliente { get; set; }
        public string telefone { get; set; }
        public bool money_visible { get; set; }
        public string subtotal { get; set; }
        public string outros { get; set; }
        public string total { get; set; }
        public string assinatura { get; set; }
        public string status { get; set; }
        public string obs { get; set; }
        public string obs_tecnico { get; set; }
        public List<OsItemService> itens { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// Line row of an OsItem: id and item are ints, while both money values are strings.
    /// </summary>
    public class OsItemService
    {
        public int id { get; set; }
        public int item { get; set; }
        public string modelo { get; set; }
        public string descricao { get; set; }
        public string valor_unitario { get; set; }
        public string valor_total { get; set; }
        public OsItemService(int id, int item, string modelo, 
                        string descricao, string valor_unitario, string valor_total)
        {
            this.id = id;
            this.item = item;
            this.modelo = modelo;
            this.descricao = descricao;
            this.valor_unitario = valor_unitario;
            this.valor_total = valor_total;
        }

        public OsItemService() { }
    }

    public class PmocFull
    {
        public PmocFull()
        {
        }
    }

    /// <summary>
    /// Groups PFields by equipment; PEquipoI adds marca, capacidade and local to the same shape.
    /// </summary>
    public class PEquipo
    {
        public int id { get; set; }
        public string tag { get; set; }
        public string modelo { get; set; }
        public PFields[] fields { get; set; }
        public PEquipo(int id, string tag, string modelo, PFields[] fields)
        {
            this.id = id;
            this.tag = tag;
            this.modelo = modelo;
            this.fields = fields;
        }

        public PEquipo() { }
    }

    public class PEquipoI
    {
        public int id { get; set; }
        public string tag { get; set; }
        public string modelo { get; set; }
        public string marca { get; set; }
        public string capacidade { get; set; }
        public string local { get; set; }
        public PFields[] fields { get; set; }
        public PEquipoI(int id, string tag, string modelo, string marca, string capacidade, string local,
            PFields[] fields)
        {
            this.id = id;
            this.tag = tag;
            this.modelo = modelo;
            this.marca = marca;
            this.capacidade = capacidade;
            this.local = local;
            this.fields = fields;
        }

        public PEquipoI() { }
    }

    /// <summary>
    /// pmoc_id and group_id are repeated in each contained PField, so both levels must be kept in
    /// step when editing.
    /// </summary>
    public class PFields
    {
        public int pmoc_id { get; set; }
        public int group_id { get; set; }
        public string group { get; set; }
        public List<PField> list { get; set; }
        public PFields(int pmoc_id, int group_id, string group, List<PField> list)
        {
            this.pmoc_id = pmoc_id;
            this.group_id = group_id;
            this.group = group;
            this.list = list;
        }

        public PFields() { }
    }

    public class PField
    {
        public int pmoc_id { get; set; }
        public string field { get; set; }
        public string value { get; set; }
        public string data { get; set; }
        public string period { get; set; }
        public string fieldname { get; set; }
        public int group_id { get; set; }
        public string groupname { get; set; }
        public string obs { get; set; }
        /// <summary>
        /// period has no parameter, so instances built here keep period null until it is set
        /// directly.
        /// </summary>
        public PField(int pmoc_id, string field, string value, string data, string fieldname,
                    int group_id, string groupname, string obs)
        {
            this.pmoc_id = pmoc_id;
            this.field = field;
            this.data = data;
            this.value = value;
            this.fieldname = fieldname;
            this.group_id = group_id;
            this.groupname = groupname;
            this.obs = obs;
        }

        public PField() { }
    }

    /// <summary>
    /// The constructor copies all four values; the empty one leaves pmoc_id and tipo at 0.
    /// </summary>
    public class PmocItem
    {
        public int pmoc_id { get; set; }
        public string data { get; set; }
        public string cliente { get; set; }
        public int tipo { get; set; }
        public PmocItem(int pmoc_id, string data, string cliente, int tipo)
        {
            this.pmoc_id = pmoc_id;
            this.data = data;
            this.cliente = cliente;
            this.tipo = tipo;
        }
        public PmocItem() { }
    }

}
