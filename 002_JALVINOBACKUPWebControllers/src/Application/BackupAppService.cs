/*
 * Writes client records into PostgreSQL databases kept per client. The parameterless constructor
 * uses the service's own BackupDB database, which holds t_sys_system; the client constructor first
 * reads that table through it and then switches to the client's connection string. Each public
 * sync method pairs a request type with its table, conflict key and keep-or-update rule, and Save
 * turns each object's properties into one upsert, all in one transaction. The setting methods add
 * or remove t_sys_system rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Npgsql;

namespace JALVINO.BACKUP.Application
{
    /// <summary>
    /// 容灾服务：把客户端的数据保存到其容灾数据库
    /// </summary>
    public class BackupAppService
    {
        /// <summary>
        /// Also used by QuerySettings and Execute, so on an instance built for a client those
        /// methods read and write the client's database, not the service's.
        /// </summary>
        private readonly string _connStr;
        /// <summary>
        /// Used only in Save's reply message; null on an instance built without a client.
        /// </summary>
        private readonly string _action;

        /// <summary>
        /// 使用服务自身的数据库(Web.config 中的 BackupDB)
        /// </summary>
        public BackupAppService()
        {
            // The indexer gives null for an absent name, so a missing BackupDB entry fails here
            // with NullReferenceException.
            _connStr = ConfigurationManager.ConnectionStrings["BackupDB"].ConnectionString;
        }

        /// <summary>
        /// 使用客户端在 t_sys_system 中配置的容灾数据库
        /// </summary>
        public BackupAppService(string client, string action)
            : this()
        {
            // this() has already set _connStr to BackupDB, so the lookup reads the service's own
            // table; it must run before the assignment below. Matching is exact and
            // case-sensitive, and with rows ordered by id the lowest id wins.
            t_sys_system setting = QuerySettings().FirstOrDefault(s => s.client == client);
            if (setting == null)
                throw new Exception(string.Format("客户端[{0}]未配置容灾数据库", client));
            _connStr = setting.connstr;
            _action = action;
        }

        public Task<CommonResponse> VipSavCard(VipSavCardRequest request)
        {
            return Save("t_vip_savcard", "cardno", false, request);
        }

        public Task<CommonResponse> VipSavCardSpec(VipSavCardSpecRequest request)
        {
            return Save("t_vip_savcard_spec", "cardno, counterno", false, request);
        }

        public Task<CommonResponse> TendLuggage(TendLuggageRequest request)
        {
            // Flow records use keepExisting = true, so a resent flowno leaves the stored row
            // untouched.
            return Save("t_tend_luggage", "flowno", true, request);
        }

        public Task<CommonResponse> VipGiftcertUpdate(VipGiftcertRequest request)
        {
            return Save("t_vip_giftcert", "certno", false, request);
        }

        public Task<CommonResponse> VipGiftcert(List<VipGiftcertRequest> request)
        {
            // ToArray makes each list item its own record; passing the List itself would make it
            // one params element whose Count and Capacity became columns.
            return Save("t_vip_giftcert", "certno", false, request.ToArray());
        }

        public Task<CommonResponse> VipCertbags(VipCertbagsRequest request)
        {
            return Save("t_vip_certbags", "bagno", false, request);
        }

        public Task<CommonResponse> VipCertbagsFlow(List<VipCertbagsFlowRequest> request)
        {
            return Save("t_vip_certbags_flow", "flowno", true, request.ToArray());
        }

        public Task<CommonResponse> VipStored(VipStoredRequest request)
        {
            return Save("t_vip_stored", "storedno", false, request);
        }

        public Task<CommonResponse> VipStoredUpdate(VipStoredRequest request)
        {
            // Same table, key and update rule as VipStored.
            return Save("t_vip_stored", "storedno", false, request);
        }

        public Task<CommonResponse> VipStoredSaleflow(VipStoredRequest request)
        {
            return Save("t_vip_stored", "storedno", false, request);
        }

        public Task<CommonResponse> VipInfoUpdate(VipInfoRequest request)
        {
            return Save("t_vip_info", "vipno", false, request);
        }

        /// <summary>
        /// 在一个事务中保存记录：主键已存在时更新(流水记录则保留原记录)
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="keys">主键列</param>
        /// <param name="keepExisting">流水记录，已存在的不更新</param>
        /// <param name="records">记录，属性即列</param>
        private async Task<CommonResponse> Save(string table, string keys, bool keepExisting, params object[] records)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(_connStr))
            {
                await conn.OpenAsync();
                using (NpgsqlTransaction tran = conn.BeginTransaction())
                {
                    // An empty array runs no SQL, commits an empty transaction, and the reply
                    // reports 0 records.
                    foreach (object record in records)
                    {
                        // The same property array gives both the column list and the parameters,
                        // so names and values stay paired in any order.
                        PropertyInfo[] properties = record.GetType().GetProperties();
                        string[] columns = properties.Select(p => p.Name).ToArray();
                        // For VipSavCardSpecRequest this gives INSERT INTO t_vip_savcard_spec
                        // (cardno, counterno, balance, updatetime) VALUES (@cardno, @counterno,
                        // @balance, now()) ON CONFLICT (cardno, counterno) DO UPDATE SET
                        // updatetime = EXCLUDED.updatetime, cardno = EXCLUDED.cardno, ... Because
                        // + binds tighter than ?:, the column list is appended only to the UPDATE
                        // branch. PostgreSQL requires a unique index on the key columns.
                        string sql = string.Format("INSERT INTO {0} ({1}, updatetime) VALUES ({2}, now()) ON CONFLICT ({3}) DO {4}",
                            table, string.Join(", ", columns), string.Join(", ", columns.Select(c => "@" + c)), keys,
                            keepExisting ? "NOTHING" : "UPDATE SET updatetime = EXCLUDED.updatetime"
                                + string.Concat(columns.Select(c => string.Format(", {0} = EXCLUDED.{0}", c))));
                        using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn, tran))
                        {
                            foreach (PropertyInfo p in properties)
                                cmd.Parameters.AddWithValue(p.Name, p.GetValue(record) ?? DBNull.Value);
                            await cmd.ExecuteNonQueryAsync();
                        }
                    }
                    // Reached only if every record succeeded; an exception skips Commit, and
                    // disposing the uncommitted transaction rolls back all records of the call.
                    tran.Commit();
                }
            }
            // success stays true by default; failures reach the caller as exceptions, never as
            // success = false.
            return new CommonResponse { message = string.Format("{0}: 已同步{1}条记录", _action, records.Length) };
        }

        /// <summary>
        /// 查询系统配置
        /// </summary>
        public List<t_sys_system> QuerySettings()
        {
            List<t_sys_system> settings = new List<t_sys_system>();
            using (NpgsqlConnection conn = new NpgsqlConnection(_connStr))
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT id, client, name, connstr FROM t_sys_system ORDER BY id", conn))
            {
                conn.Open();
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        settings.Add(new t_sys_system { id = reader.GetInt32(0), client = reader.GetString(1), name = reader.IsDBNull(2) ? null : reader.GetString(2), connstr = reader.GetString(3) });
                }
            }
            return settings;
        }

        /// <summary>
        /// 在客户端的容灾数据库中执行建表脚本，并保存其配置
        /// </summary>
        /// <param name="setting">配置</param>
        /// <param name="scriptPath">建表脚本</param>
        public bool AddSetting(t_sys_system setting, string scriptPath)
        {
            // The script runs against the client's database as one command; if it throws, no
            // setting is saved.
            using (NpgsqlConnection conn = new NpgsqlConnection(setting.connstr))
            using (NpgsqlCommand cmd = new NpgsqlCommand(File.ReadAllText(scriptPath), conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            // The upsert on client needs a unique index on that column; the method returns true
            // whenever nothing threw.
            Execute("INSERT INTO t_sys_system (client, name, connstr) VALUES (@client, @name, @connstr) "
                + "ON CONFLICT (client) DO UPDATE SET name = EXCLUDED.name, connstr = EXCLUDED.connstr", setting);
            return true;
        }

        /// <summary>
        /// 删除客户端的配置
        /// </summary>
        public bool DeleteSetting(t_sys_system setting)
        {
            // True only when a row was deleted; an unknown client gives false.
            return Execute("DELETE FROM t_sys_system WHERE client = @client", setting) > 0;
        }

        private int Execute(string sql, t_sys_system setting)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(_connStr))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("client", setting.client);
                // name and connstr become NULL when null; client is passed as it is.
                cmd.Parameters.AddWithValue("name", (object)setting.name ?? DBNull.Value);
                cmd.Parameters.AddWithValue("connstr", (object)setting.connstr ?? DBNull.Value);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
