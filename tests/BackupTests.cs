/*
 * Runs the backup web service end to end. When the static HttpClient is first initialised,
 * CreateClient drops and recreates the service and client PostgreSQL databases, loads the system
 * table script, registers client "test" through AddSetting, and wraps the Web API configuration in
 * an in-memory HttpServer. Each test then posts a JSON envelope (client, action, and a
 * JSON-encoded content string) to api/Backup/{action] and checks the reply's success flag and
 * message. It also reads the stored rows straight from the client database with Row or Execute.
 * Every test shares the one client database and the one HttpClient, so the tests stay apart
 * through different key values or tables.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using JALVINO.BACKUP.Application;
using JALVINO.BACKUP.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The backup service through its route and controller (Web API's in-memory server), against
    /// PostgreSQL: a new service database (App.config) where client "test" is set up with a new backup
    /// database by BackupAppService.AddSetting.
    /// </summary>
    public class BackupTests
    {
        /// <summary>
        /// Ends at "Database=" so a database name can be appended: Server + "postgres" opens the
        /// maintenance database and ClientDb opens jalvino_test_client.
        /// </summary>
        private const string Server = "Host=127.0.0.1;Port=5432;Username=jalvino;Password=jalvino;Database=";
        private const string ClientDb = Server + "jalvino_test_client";
        /// <summary>
        /// Script names are appended to this path directly, so the trailing slash is needed; the
        /// path climbs two levels from the test binaries' base directory into the web project's DB
        /// folder.
        /// </summary>
        private static readonly string Scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../002_JALVINOBACKUPWebControllers/DB/");
        /// <summary>
        /// Initialising this field runs CreateClient, so the database setup happens once, together
        /// with the type's static initialisation, and not before each test.
        /// </summary>
        private static readonly HttpClient Http = CreateClient();

        private static HttpClient CreateClient()
        {
            // Both statements run against the postgres database because PostgreSQL refuses to drop
            // the database a connection is using; WITH (FORCE) ends other sessions on it first, so
            // a run left open earlier cannot block the drop.
            foreach (string db in new[] { "jalvino_test", "jalvino_test_client" })
            {
                Execute(Server + "postgres", "DROP DATABASE IF EXISTS " + db + " WITH (FORCE)");
                Execute(Server + "postgres", "CREATE DATABASE " + db);
            }
            // Only the service database gets the system configuration tables; the client database
            // is filled by AddSetting on the next line.
            Execute(Server + "jalvino_test", File.ReadAllText(Scripts + "[系统数据库中执行]创建系统配置表.sql"));
            new BackupAppService().AddSetting(new t_sys_system { client = "test", name = "测试门店", connstr = ClientDb }, Scripts + "[容灾数据库中执行]创建容灾业务数据表.sql");
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // HttpServer as the client's handler sends requests through the registered routes in
            // memory, so no port is opened and the localhost host in Send's URLs is never
            // resolved.
            return new HttpClient(new HttpServer(config));
        }

        /// <summary>
        /// Opens a new connection for each call and returns ExecuteScalar's result: the first
        /// column of the first row, or null when the query returns no row, which is what the last
        /// test relies on.
        /// </summary>
        private static object Execute(string connStr, string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// The caller's text supplies the column list, the closing parenthesis and the FROM clause.
        /// For example, "vipno, balance, status) FROM t_vip_savcard WHERE cardno = 'C1'" becomes
        /// SELECT concat_ws('|', vipno, balance, status) FROM ..., giving "V1|7.00|2". concat_ws
        /// skips NULL values, which would shift the fields. With no row, Convert.ToString(null)
        /// gives an empty string.
        /// </summary>
        private static string Row(string sql)
        {
            return Convert.ToString(Execute(ClientDb, "SELECT concat_ws('|', " + sql));
        }

        /// <summary>
        /// Content is serialised twice, once into a JSON string and again inside the envelope. A
        /// string argument is passed as it stands, which lets a test send content that is not JSON.
        /// </summary>
        private static JObject Post(string action, object content, string client = "test")
        {
            string body = JsonConvert.SerializeObject(new RequestContext { Client = client, Action = action, Content = content as string ?? JsonConvert.SerializeObject(content) });
            return Send(HttpMethod.Post, action, body);
        }

        private static JObject Send(HttpMethod method, string action, string body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, "http://localhost/api/Backup/" + action);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // Blocks on .Result for the reply and its body; a body that is not a JSON object makes
            // JObject.Parse throw and the test fail.
            return JObject.Parse(Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The reply's message doubles as the assertion text, so a refused request shows why; a
        /// successful reply must also start its message with the action name and a colon.
        /// </summary>
        private static void Ok(JObject response, string action)
        {
            Assert.True((bool)response["success"], (string)response["message"]);
            Assert.StartsWith(action + ":", (string)response["message"]);
        }

        [Fact]
        public void AddSettingCreatesTheBackupTables()
        {
            // PostgreSQL's count(*) is bigint, so ExecuteScalar boxes a long; an int 8 would not
            // be equal to it.
            Assert.Equal(8L, Execute(ClientDb, "SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'"));
        }

        [Fact]
        public void VipSavCardIsStoredAndASecondSendUpdatesIt()
        {
            Ok(Post("VipSavCard", new VipSavCardRequest { cardno = "C1", vipno = "V1", balance = 10.5m, status = "1" }), "VipSavCard");
            Ok(Post("VipSavCard", new VipSavCardRequest { cardno = "C1", vipno = "V1", balance = 7m, status = "2" }), "VipSavCard");
            // One row with the second request's values shows the second send replaced the first
            // for card C1 instead of adding a row.
            Assert.Equal("V1|7.00|2", Row("vipno, balance, status) FROM t_vip_savcard WHERE cardno = 'C1'"));
        }

        [Fact]
        public void VipSavCardSpecIsStoredPerCounter()
        {
            Ok(Post("VipSavCardSpec", new VipSavCardSpecRequest { cardno = "C1", counterno = "K1", balance = 1m }), "VipSavCardSpec");
            Ok(Post("VipSavCardSpec", new VipSavCardSpecRequest { cardno = "C1", counterno = "K2", balance = 2m }), "VipSavCardSpec");
            // Two counters for one card give two rows: 1 + 2 sums to 3.00, so a key of card number
            // alone would fail this.
            Assert.Equal("3.00", Row("sum(balance)) FROM t_vip_savcard_spec WHERE cardno = 'C1'"));
        }

        [Fact]
        public void TendLuggageFlowIsStoredOnce()
        {
            DateTime time = new DateTime(2026, 1, 2, 3, 4, 5);
            Ok(Post("TendLuggage", new TendLuggageRequest { flowno = "F1", vipno = "V1", goodsname = "大衣", status = "0", flowtime = time }), "TendLuggage");
            Ok(Post("TendLuggage", new TendLuggageRequest { flowno = "F1", vipno = "V1", goodsname = "大衣", status = "1", flowtime = time }), "TendLuggage");
            // The status stays "0" from the first post although the second sent "1": a flow number
            // already stored is not overwritten.
            Assert.Equal("大衣|0|2026-01-02 03:04:05", Row("goodsname, status, flowtime) FROM t_tend_luggage WHERE flowno = 'F1'"));
        }

        [Fact]
        public void VipGiftcertsAreStoredOneAndAsAList()
        {
            Ok(Post("VipGiftcertUpdate", new VipGiftcertRequest { certno = "G1", vipno = "V1", amount = 50m, status = "0" }), "VipGiftcertUpdate");
            Ok(Post("VipGiftcert", new[] {
                new VipGiftcertRequest { certno = "G1", vipno = "V1", amount = 50m, status = "1" },
                new VipGiftcertRequest { certno = "G2", vipno = "V1", amount = 20m, status = "0" } }), "VipGiftcert");
            // G1 arrives twice, alone with status 0 and then in the list with status 1. Two rows
            // (not three), amounts 50 + 20 = 70.00, and statuses 1 + 0 = 1 show that the list
            // updated G1 in place and added G2.
            Assert.Equal("2|70.00|1", Row("count(*), sum(amount), sum(status::int)) FROM t_vip_giftcert WHERE certno IN ('G1', 'G2')"));
        }

        [Fact]
        public void VipCertbagsAndTheirFlowListAreStoredInOneTransaction()
        {
            Ok(Post("VipCertbags", new VipCertbagsRequest { bagno = "B1", vipno = "V1", status = "1" }), "VipCertbags");
            Assert.Equal("V1|1", Row("vipno, status) FROM t_vip_certbags WHERE bagno = 'B1'"));
            Ok(Post("VipCertbagsFlow", new[] {
                new VipCertbagsFlowRequest { flowno = "BF1", bagno = "B1", operation = "in", flowtime = DateTime.Today },
                new VipCertbagsFlowRequest { flowno = "BF2", bagno = "B1", operation = "out", flowtime = DateTime.Today } }), "VipCertbagsFlow");
            // The second element has no flow number, so the whole list must fail: the aggregate
            // below still lists only BF1 "in" and BF2 "out", which shows BF3 was rolled back with
            // it.
            JObject failed = Post("VipCertbagsFlow", new[] {
                new VipCertbagsFlowRequest { flowno = "BF3", bagno = "B1", operation = "in" },
                new VipCertbagsFlowRequest { flowno = null, bagno = "B1", operation = "out" } });
            Assert.False((bool)failed["success"]);
            Assert.Equal("in,out", Row("string_agg(operation, ',' ORDER BY flowno)) FROM t_vip_certbags_flow WHERE bagno = 'B1'"));
        }

        [Fact]
        public void VipStoredIsStoredUpdatedAndSold()
        {
            Ok(Post("VipStored", new VipStoredRequest { storedno = "S1", vipno = "V1", goodsname = "红酒", qty = 6, status = "0" }), "VipStored");
            Ok(Post("VipStoredUpdate", new VipStoredRequest { storedno = "S1", vipno = "V1", goodsname = "红酒", qty = 4, status = "0" }), "VipStoredUpdate");
            Assert.Equal("红酒|4|0", Row("goodsname, qty, status) FROM t_vip_stored WHERE storedno = 'S1'"));
            Ok(Post("VipStoredSaleflow", new VipStoredRequest { storedno = "S1", vipno = "V1", goodsname = "红酒", qty = 0, status = "9" }), "VipStoredSaleflow");
            // The sale flow writes quantity 0 and status 9 over the row that the update left at 4
            // and 0.
            Assert.Equal("0|9", Row("qty, status) FROM t_vip_stored WHERE storedno = 'S1'"));
        }

        [Fact]
        public void VipInfoIsUpdated()
        {
            Ok(Post("VipInfoUpdate", new VipInfoRequest { vipno = "V9", vipname = "张三", mobile = "13800000000" }), "VipInfoUpdate");
            // V9 was never stored before, so this asserts that the update action adds a member
            // that is not there yet.
            Assert.Equal("张三|13800000000", Row("vipname, mobile) FROM t_vip_info WHERE vipno = 'V9'"));
        }

        [Fact]
        public void SettingsAreListedAndDeleted()
        {
            Assert.Contains(Send(HttpMethod.Get, "QuerySettings")["data"], s => (string)s["client"] == "test" && (string)s["connstr"] == ClientDb);
            // The second setting points at the same client database, so deleting it leaves no
            // extra database behind.
            new BackupAppService().AddSetting(new t_sys_system { client = "gone", connstr = ClientDb }, Scripts + "[容灾数据库中执行]创建容灾业务数据表.sql");
            // DeleteSetting takes a bare JSON body rather than the envelope. Data is true when a
            // setting was removed and false on the repeat, when nothing is left to remove.
            Assert.True((bool)Send(HttpMethod.Post, "DeleteSetting", "{\"client\":\"gone\"}")["data"]);
            Assert.False((bool)Send(HttpMethod.Post, "DeleteSetting", "{\"client\":\"gone\"}")["data"]);
            Assert.DoesNotContain(Send(HttpMethod.Get, "QuerySettings")["data"], s => (string)s["client"] == "gone");
        }

        [Fact]
        public void AClientWithNoSettingOrContentThatIsNotJsonIsRefused()
        {
            JObject response = Post("VipInfoUpdate", new VipInfoRequest { vipno = "V8" }, "nobody");
            Assert.False((bool)response["success"]);
            Assert.Contains("nobody", (string)response["message"]);
            // A plain string is passed on as the content unchanged, so the service receives text
            // that is not JSON and must refuse it.
            Assert.False((bool)Post("VipInfoUpdate", "not json")["success"]);
            // No row for V8 shows the refused request for the unknown client wrote nothing.
            Assert.Null(Execute(ClientDb, "SELECT vipno FROM t_vip_info WHERE vipno = 'V8'"));
        }
    }
}
