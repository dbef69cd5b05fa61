/*
 * Stand-in for the factory's production server that AutoTester3 reaches through SendDataToServer:
 * the scripts under galsavel_vyroba/ and midam_vyroba/ (both served from the one data set),
 * sklad/komponenty_info.php, skripty/param_vyrobku.php and vyrobni_cisla/. Every answer is computed
 * from ';' text files in the data folder (the first line of each names its columns), changes are
 * written back at once, and uploaded protocols, logs, spectrograms and labels are stored as files.
 * Run: mono ProductionServer.exe <port> <data folder>
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ProductionServer
{
    // One data file: a header line with the column names, then one row per line.
    class Table
    {
        readonly string file;
        readonly string[] cols;
        public readonly List<Dictionary<string, string>> Rows;

        public Table(string name)
        {
            file = Path.Combine(Program.Dir, name + ".txt");
            string[] lines = File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Trim() != "").ToArray();
            cols = lines[0].Split(';');
            Rows = lines.Skip(1).Select(l => Row(l.Split(';'))).ToList();
        }

        Dictionary<string, string> Row(string[] f) => cols.Select((c, i) => new { c, v = i < f.Length ? f[i] : "" }).ToDictionary(x => x.c, x => x.v);
        public Dictionary<string, string> Find(string col, string value) => Rows.FirstOrDefault(r => r[col] == value);
        public IEnumerable<Dictionary<string, string>> Where(string col, string value) => Rows.Where(r => r[col] == value);
        public Dictionary<string, string> Add(params string[] values) { var r = Row(values); Rows.Add(r); return r; }
        public string Line(Dictionary<string, string> r, params string[] names) => string.Join(";", names.Select(n => r[n]));
        public void Save() => File.WriteAllLines(file, new[] { string.Join(";", cols) }.Concat(Rows.Select(r => Line(r, cols))), new UTF8Encoding(false));
    }

    static class Program
    {
        public static string Dir;
        const int ProgrammingLimitMinutes = 60;

        static void Main(string[] args)
        {
            Dir = args[1];
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            http.Start();
            Console.WriteLine("Production server on port " + args[0] + ", data in " + Dir);
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                string reply;
                try { reply = Answer(path, ctx.Request.QueryString, body); }
                catch (Exception e) { reply = "error;" + e.Message; }
                if (reply == null) { ctx.Response.StatusCode = 404; reply = "error;Neznámý požadavek " + path; }
                Console.WriteLine(ctx.Request.Url.PathAndQuery + " -> " + reply.Split('\n')[0]);
                byte[] bytes = new UTF8Encoding(false).GetBytes(reply);
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static string Answer(string path, NameValueCollection q, string body)
        {
            string type = q["type"] ?? "", db = path.Split('/')[0], script = path.Substring(path.IndexOf('/') + 1);
            if (db == "galsavel_vyroba" || db == "midam_vyroba")
                switch (script)
                {
                    case "dps_info.php": return Board(type, q);
                    case "parametrizace_info.php": return Parametrization(type, q);
                    case "fixtury_info.php": return Fixture(q["action"], q["kazeta"]);
                    case "protokol.php": return "OK;" + Store("protokoly", q["vyrobni_cislo_dps"], q["druh"] + (q["chyba"] == "1" ? "_chyba" : ""), body);
                    case "spektrogram.php": return Spectrogram(q, body);
                }
            switch (path)
            {
                case "sklad/komponenty_info.php": return Components(type, q["id_vyrobku"]);
                case "skripty/param_vyrobku.php": return Param(q["id"], q["id_param"]) ?? "error;Parametr " + q["id_param"] + " výrobku " + q["id"] + " není vyplněn";
                case "vyrobni_cisla/vyrobni_cisla_info.php": return type == "pridelit_vyrobni_cislo_fentevo" ? ProductSerial(q) : null;
                case "vyrobni_cisla/tisk_stitku_fixtura.php":
                    if (type == "novy_vyrobek") return NewProduct(q);
                    // A label of ten lines (title, two texts, operator, date, barcode, barcode text, status, copies, printer), filed by its barcode.
                    if (type != "stitek") return null;
                    string[] label = body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    return label.Length < 10 ? "error;Neúplný štítek" : "OK;" + Store("stitky", label[5], q["typ_tiskarny"], body);
            }
            return null;
        }

        static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        static string BoardName(string id) => new Table("komponenty").Find("id", id)?["nazev"] ?? "";
        static string Param(string product, string id) => new Table("parametry").Rows.FirstOrDefault(r => r["id_vyrobku"] == product && r["id_param"] == id)?["hodnota"];

        // dps_info.php: board records, programming permission, firmware registration, MAC/RF addresses, passwords.
        static string Board(string type, NameValueCollection q)
        {
            Table boards = new Table("dps");
            string sn = q["vyrobni_cislo_dps"] ?? q["dps_vc"] ?? "";
            var d = boards.Find("vc", sn);
            if (d == null)
                return "error;1;DPS " + sn + " není v databázi" + (type == "info_o_dps" ? "\nDPS " + sn + " není v databázi" : "");
            string ok = "OK;" + sn;
            List<string> addresses = d["adresy"].Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The board's address list holds its MACs first, then its paired RF addresses ("RF0x....").
            string AddMacs(IEnumerable<string> macs) => string.Join("~", addresses.Where(x => !x.StartsWith("RF")).Concat(macs).Concat(addresses.Where(x => x.StartsWith("RF"))));
            switch (type)
            {
                case "info_o_dps":
                    return "OK\n" + sn + ";" + d["id_desky"] + ";" + BoardName(d["id_desky"]) + ";" + boards.Line(d, "stav", "id_adresace", "adresa", "vc_finalniho", "adresy");
                case "je_dps_volna_k_programovani":
                    string desk = q["id_osazene_desky"] ?? "";
                    if (d["vc_finalniho"] != "") return "error;5;DPS " + sn + " je použita ve výrobku " + d["vc_finalniho"];
                    if (desk != "" && desk != d["id_desky"]) return "error;4;DPS " + sn + " (" + BoardName(d["id_desky"]) + ") není deska " + BoardName(desk) + " pro tento FW";
                    if (d["stav"] == "otestovana") return "error;2;DPS " + sn + " již byla naprogramována a otestována " + d["cas"];
                    if (d["stav"] == "programovani" && DateTime.Now - DateTime.Parse(d["cas"], CultureInfo.InvariantCulture) > TimeSpan.FromMinutes(ProgrammingLimitMinutes))
                        return "error;3;DPS " + sn + " - překročen časový limit programování (od " + d["cas"] + ")";
                    if (d["stav"] != "programovani") { d["stav"] = "programovani"; d["cas"] = Now; }
                    d["id_zamestnance"] = q["id_zamestnance"] ?? "";
                    break;
                case "uvolnit_k_programovani":
                    if (d["vc_finalniho"] != "") return "error;5;DPS " + sn + " je použita ve výrobku " + d["vc_finalniho"];
                    d["stav"] = "volna"; d["cas"] = Now; d["id_zamestnance"] = q["id_zamestnance"] ?? ""; d["id_firmwaru"] = "";
                    break;
                case "nahran_fw_do_dps":
                    Table fw = new Table("fw");
                    string[] ids = (q["id_firmwaru"] ?? "").Split(',').Where(s => s != "").Distinct().ToArray();
                    string unknown = ids.FirstOrDefault(id => fw.Find("id", id) == null);
                    if (unknown != null) return "error;FW " + unknown + " není v databázi";
                    string addressId = q["id_adresace"] ?? "";
                    if (addressId != "" && addressId != "0")
                    {
                        Table pool = new Table("adresy");
                        var a = pool.Find("id", addressId);
                        if (a == null) return "error;Adresa " + addressId + " není v databázi";
                        if (a["stav"] == "pridelena" && a["vc"] != sn) return "error;Adresa " + a["adresa"] + " je přidělena DPS " + a["vc"];
                        a["stav"] = "pridelena"; a["vc"] = sn; pool.Save();
                        d["id_adresace"] = addressId; d["adresa"] = a["adresa"];
                    }
                    d["stav"] = "otestovana"; d["cas"] = Now; d["id_firmwaru"] = string.Join(",", ids);
                    d["id_polozky"] = q["id_polozky_objednavky"] ?? ""; d["id_fixtury"] = q["id_fixtury"] ?? ""; d["id_zamestnance"] = q["id_zamestnance"] ?? "";
                    break;
                case "uvolni_adresu_z_dps":
                    if (d["id_adresace"] == "0") return "error;DPS " + sn + " nemá přidělenou adresu";
                    Table addrs = new Table("adresy");
                    var old = addrs.Find("id", d["id_adresace"]);
                    if (old != null) { old["stav"] = "volna"; old["vc"] = ""; addrs.Save(); }
                    d["id_adresace"] = "0"; d["adresa"] = "";
                    break;
                case "pridelit_mac_adresu":
                    // As many consecutive MACs as the product's parameter 77 asks for; the reply is the first.
                    int.TryParse(Param(q["id_vyrobku"], "77"), out int count);
                    count = Math.Max(count, 1);
                    var used = new HashSet<ulong>(boards.Rows.SelectMany(r => r["adresy"].Split('~')).Where(m => m.Length == 12).Select(m => ulong.Parse(m, NumberStyles.HexNumber)));
                    ulong first = 0;
                    foreach (var range in new Table("mac").Rows)
                        for (ulong m = ulong.Parse(range["od"], NumberStyles.HexNumber); first == 0 && m + (ulong)count - 1 <= ulong.Parse(range["do"], NumberStyles.HexNumber); m++)
                            if (Enumerable.Range(0, count).All(i => !used.Contains(m + (ulong)i))) first = m;
                    if (first == 0) return "error;Došly volné MAC adresy";
                    var macs = Enumerable.Range(0, count).Select(i => (first + (ulong)i).ToString("X12"));
                    d["adresy"] = AddMacs(macs);
                    boards.Save();
                    return first.ToString("X12");
                case "naparovat_dps_mac":
                    string mac = (q["mac_adresa"] ?? "").Replace(":", "").Replace("-", "").ToUpper();
                    if (mac.Length != 12 || !ulong.TryParse(mac, NumberStyles.HexNumber, null, out _)) return "error;Neplatná MAC adresa " + q["mac_adresa"];
                    var owner = boards.Rows.FirstOrDefault(r => r["vc"] != sn && r["adresy"].Split('~').Contains(mac));
                    if (owner != null) return "error;MAC " + mac + " je spárována s DPS " + owner["vc"];
                    if (!addresses.Contains(mac)) d["adresy"] = AddMacs(new[] { mac });
                    break;
                case "promazat_mac_adresy":
                    d["adresy"] = string.Join("~", addresses.Where(x => x.StartsWith("RF")));
                    break;
                case "pridelit_rf-addr":
                    if (d["rf"] == "")
                    {
                        var taken = new HashSet<int>(boards.Rows.Where(r => r["rf"] != "").Select(r => Convert.ToInt32(r["rf"], 16)));
                        var range = new Table("rf").Rows.SelectMany(r =>
                            Enumerable.Range(Convert.ToInt32(r["od"], 16), Convert.ToInt32(r["do"], 16) - Convert.ToInt32(r["od"], 16) + 1));
                        int free = range.Where(x => !taken.Contains(x)).DefaultIfEmpty(-1).First();
                        if (free < 0) return "error;Došly volné RF adresy";
                        d["rf"] = "0x" + free.ToString("X4");
                        boards.Save();
                    }
                    return "OK;" + d["rf"];
                case "naparovat_rf-addr":
                    string rf = q["rf-addr"] ?? "";
                    if (d["rf"] == "" || !int.TryParse(rf.Replace("0x", "").Replace("0X", ""), NumberStyles.HexNumber, null, out int value) || value != Convert.ToInt32(d["rf"], 16))
                        return "error;RF adresa " + rf + " nebyla přidělena DPS " + sn;
                    if (!addresses.Contains("RF" + d["rf"])) d["adresy"] = string.Join("~", addresses.Concat(new[] { "RF" + d["rf"] }));
                    break;
                case "prirad_heslo":
                    if (d["heslo"] == "")
                    {
                        Random random = new Random();
                        const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                        d["heslo"] = new string(Enumerable.Range(0, 9).Select(i => chars[random.Next(chars.Length)]).ToArray());
                        boards.Save();
                    }
                    return "ok;" + d["heslo"];
                case "ma_deska_polotovar":
                    return d["polotovar"] != "" ? "OK;" + d["polotovar"] : "error;DPS " + sn + " nemá přiřazený polotovar";
                case "prirad_dps_polotovar":
                    d["polotovar"] = q["pn_polotovar"] ?? "";
                    break;
                default:
                    return null;
            }
            boards.Save();
            return ok;
        }

        // parametrizace_info.php: addresses and register lists prepared per order item.
        static string Parametrization(string type, NameValueCollection q)
        {
            string item = q["id_polozky_objednavky"] ?? "", sn = q["vyrobni_cislo_dps"] ?? "";
            Table pool = new Table("adresy");
            switch (type)
            {
                case "adresa":
                    var mine = pool.Where("id_polozky", item).ToList();
                    if (mine.Count == 0) return "false";
                    var a = mine.FirstOrDefault(r => r["stav"] == "rezervovana" && sn != "" && r["vc"] == sn) ?? mine.FirstOrDefault(r => r["stav"] == "volna");
                    if (a == null) return "error;Pro položku " + item + " nejsou volné adresy";
                    a["stav"] = "rezervovana"; a["vc"] = sn; pool.Save();
                    return "OK\n" + pool.Line(a, "id", "adresa", "popis");
                case "adresa_chyba":
                    var back = pool.Find("id", q["id_fronty_adres"] ?? "");
                    if (back == null || back["stav"] == "pridelena") return "false";
                    back["stav"] = "volna"; back["vc"] = ""; pool.Save();
                    return "OK;" + back["id"];
                case "parametrizacni_soubor":
                    var regs = new Table("parametrizace").Where("id_polozky", item).Select(r => r["registr"] + ";" + r["hodnota"]).ToList();
                    return regs.Count == 0 ? "false" : string.Join("\n", regs);
            }
            return null;
        }

        // fixtury_info.php: insertion counters of the fixtures (total and since the last service).
        static string Fixture(string action, string name)
        {
            Table fixtures = new Table("fixtury");
            var f = fixtures.Find("kazeta", name ?? "");
            if (f == null) return "error;Kazeta " + name + " není v databázi";
            if (action == "pridat") { f["celkem"] = (int.Parse(f["celkem"]) + 1).ToString(); f["aktualne"] = (int.Parse(f["aktualne"]) + 1).ToString(); }
            else if (action == "vynulovat") f["aktualne"] = "0";
            else if (action != "aktualni_pocty") return null;
            fixtures.Save();
            return "OK;" + f["celkem"] + ";" + f["aktualne"];
        }

        // komponenty_info.php: a product's firmware list or its component list, each after a header line.
        static string Components(string type, string product)
        {
            if (new Table("vyrobky").Find("id", product ?? "") == null) return "error;Výrobek " + product + " není v databázi";
            if (type == "fw")
                return "id;nazev;cesta;procesor;osazeni;id_osazene_desky;deska" + string.Concat(new Table("fw").Where("id_vyrobku", product)
                    .Select(r => "\n" + string.Join(";", r["id"], r["nazev"], r["cesta"], r["procesor"], r["osazeni"], r["id_desky"], BoardName(r["id_desky"]))));
            if (type == "komponenty")
            {
                Table parts = new Table("komponenty");
                return "id;nazev;popis;mnozstvi;jednotka;pozice;evidence;druh" + string.Concat(parts.Where("id_vyrobku", product)
                    .Select(r => "\n" + parts.Line(r, "id", "nazev", "popis", "mnozstvi", "jednotka", "pozice", "evidence", "druh")));
            }
            return null;
        }

        // The product's next serial number; one board keeps the number it was given.
        static Dictionary<string, string> Serial(Table serials, string product, string mainBoard, string user, string parts)
        {
            Table products = new Table("vyrobky");
            var p = products.Find("id", product ?? "");
            if (p == null) return null;
            p["posledni_vc"] = (int.Parse(p["posledni_vc"]) + 1).ToString();
            products.Save();
            return serials.Add(product + int.Parse(p["posledni_vc"]).ToString("D5"), product, mainBoard, user, Now, parts, p["prefix_zakaznika"] + p["posledni_vc"].PadLeft(6, '0'));
        }

        static string ProductSerial(NameValueCollection q)
        {
            string sn = q["vc_hlavni_dps"] ?? "";
            if (new Table("dps").Find("vc", sn) == null) return "error;1;DPS " + sn + " není v databázi";
            Table serials = new Table("vyrobni_cisla");
            var s = serials.Rows.FirstOrDefault(r => r["vc_dps"] == sn && r["id_vyrobku"] == q["id_vyrobku"]) ?? Serial(serials, q["id_vyrobku"], sn, q["id_zamestnance"], "");
            if (s == null) return "error;Výrobek " + q["id_vyrobku"] + " není v databázi";
            serials.Save();
            return "OK\n" + s["vc"] + "\n-s " + s["vc"] + " -c " + s["cislo_zakaznika"] + "\n" + s["cislo_zakaznika"];
        }

        // tisk_stitku_fixtura.php?type=novy_vyrobek: registers a product built from the scanned boards and parts, prints its label.
        static string NewProduct(NameValueCollection q)
        {
            Table boards = new Table("dps"), serials = new Table("vyrobni_cisla");
            string parts = q["vyrobni_cisla_komponent"] ?? "";
            var used = new List<Dictionary<string, string>>();
            foreach (string part in parts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = part.Split('~');
                var d = boards.Find("vc", f.Length > 1 ? f[1] : "");
                if (d == null) { if (new Table("komponenty").Find("id", f[0].Replace("PN", ""))?["druh"] == "DPS") return "DPS " + part + " není v databázi"; continue; }
                if (d["vc_finalniho"] != "") return "DPS " + d["vc"] + " je již použita ve výrobku " + d["vc_finalniho"];
                used.Add(d);
            }
            var s = Serial(serials, q["id_vyrobku"], used.Select(d => d["vc"]).FirstOrDefault() ?? "", q["id_zamestnance"], parts.Replace(';', ',')); // one field of the ;-separated table
            if (s == null) return "Výrobek " + q["id_vyrobku"] + " není v databázi";
            foreach (var d in used) d["vc_finalniho"] = s["vc"];
            boards.Save();
            serials.Save();
            Store("stitky", s["vc"], q["typ_tiskarny"], "PN: " + q["id_vyrobku"] + "\nVC: " + s["vc"] + "\nKomponenty: " + parts);
            return "Výrobek " + s["vc"] + " zaevidován\nOK;" + s["vc"] + "\nVČ " + s["vc"];
        }

        // Judges a receiver spectrogram against the emission limits the stations test with: -57 dBm below 1 GHz, -47 dBm above.
        static string Spectrogram(NameValueCollection q, string body)
        {
            double Num(string s) => double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
            string[] samples = body.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            string file = Store("spektrogramy", q["vyrobni_cislo_dps"], q["druh"], "stred;" + q["stred"] + "\nrozsah;" + q["rozsah"] + "\nrbw;" + q["rbw"] + "\nrezim;" + q["rezim"] + "\n" + body);
            if (samples.Length < 2) return "error;Prázdný spektrogram";
            if (q["rezim"] != "rx") return "error;Neznámý režim " + q["rezim"];
            double center = Num(q["stred"]), span = Num(q["rozsah"]);
            for (int i = 0; i < samples.Length; i++)
            {
                double f = center - span / 2 + span * i / (samples.Length - 1), level = Num(samples[i]), limit = f < 1e9 ? -57 : -47;
                if (level >= limit)
                    return string.Format(CultureInfo.InvariantCulture, "ERROR;{0:F1} MHz: {1:F1} dBm, limit {2} dBm", f / 1e6, level, limit);
            }
            return "OK;Spektrogram v limitu (" + samples.Length + " bodů) " + file;
        }

        // Writes an upload into <kind folder>/<serial>/<time>_<name>.txt and returns its relative path.
        static string Store(string folder, string serial, string name, string text)
        {
            string Safe(string s) => s == null || s == "" ? "_" : string.Concat(s.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_'));
            string rel = Path.Combine(folder, Safe(serial), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Safe(name) + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, rel)));
            File.WriteAllText(Path.Combine(Dir, rel), text, new UTF8Encoding(false));
            return rel;
        }
    }
}
