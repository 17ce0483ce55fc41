/*
 * Request types whose public property names become the column names in BackupAppService.Save.
 * Renaming a property renames the column written, so each property must exist in the table named
 * in its summary, and the conflict key Save uses must be among them. Every property is sent on
 * each upsert, including those left at their defaults.
 */
using System;

namespace JALVINO.BACKUP.Application
{
    /// <summary>储值卡 t_vip_savcard</summary>
    public class VipSavCardRequest
    {
        public string cardno { get; set; }
        public string vipno { get; set; }
        /// <summary>
        /// A C# decimal is sent as PostgreSQL numeric.
        /// </summary>
        public decimal balance { get; set; }
        public string status { get; set; }
    }

    /// <summary>储值卡(特定专柜) t_vip_savcard_spec</summary>
    public class VipSavCardSpecRequest
    {
        /// <summary>
        /// cardno and counterno together form the conflict key, so one card can hold a row per
        /// counter.
        /// </summary>
        public string cardno { get; set; }
        public string counterno { get; set; }
        public decimal balance { get; set; }
    }

    /// <summary>保养物品流水 t_tend_luggage</summary>
    public class TendLuggageRequest
    {
        /// <summary>
        /// The conflict key; a flow row is written once and never updated.
        /// </summary>
        public string flowno { get; set; }
        public string vipno { get; set; }
        public string goodsname { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Not nullable, so a missing value is written as DateTime.MinValue rather than NULL.
        /// </summary>
        public DateTime flowtime { get; set; }
    }

    /// <summary>赠送卡 t_vip_giftcert</summary>
    public class VipGiftcertRequest
    {
        public string certno { get; set; }
        public string vipno { get; set; }
        public decimal amount { get; set; }
        public string status { get; set; }
    }

    /// <summary>证物袋 t_vip_certbags</summary>
    public class VipCertbagsRequest
    {
        public string bagno { get; set; }
        public string vipno { get; set; }
        public string status { get; set; }
    }

    /// <summary>证物袋流水 t_vip_certbags_flow</summary>
    public class VipCertbagsFlowRequest
    {
        public string flowno { get; set; }
        public string bagno { get; set; }
        public string operation { get; set; }
        public DateTime flowtime { get; set; }
    }

    /// <summary>存储物品 t_vip_stored</summary>
    public class VipStoredRequest
    {
        public string storedno { get; set; }
        public string vipno { get; set; }
        public string goodsname { get; set; }
        /// <summary>
        /// Defaults to 0 when not set, and that 0 overwrites the stored qty on update.
        /// </summary>
        public int qty { get; set; }
        public string status { get; set; }
    }

    /// <summary>会员资料 t_vip_info</summary>
    public class VipInfoRequest
    {
        public string vipno { get; set; }
        public string vipname { get; set; }
        public string mobile { get; set; }
    }
}
