/*
 * Two flat shapes: an item master record with codes, name, planning and supply quantities, several
 * flags and free text definitions, and returninv, a result pair of a success flag and a message.
 */
namespace BrilaTro.Entity
{
    public class LANTAVIAInventory
    {
        public string WorkPoint { get; set; }
        public string cInvCode { get; set; }
        public string cInvName { get; set; }
        public string cInvCCode { get; set; }
        public string cInvStd { get; set; }
        public string cGroupCode { get; set; }
        public string cInvDepCode { get; set; }
        public string cComUnitCode { get; set; }
        public string cDefWareHouse { get; set; }
        /// <summary>
        /// An int, while the other numeric settings in this record are decimal.
        /// </summary>
        public int iPlanDefault { get; set; }
        public decimal iInvAdvance { get; set; }
        public bool bSale { get; set; }
        public bool bPurchase { get; set; }
        public bool bSelf { get; set; }
        public bool bComsume { get; set; }
        public decimal fSupplyMulti { get; set; }
        public decimal fMinSupply { get; set; }
        public decimal iSafeNum { get; set; }
        public bool bProxyForeign { get; set; }
        public decimal iTopSum { get; set; }
        public decimal iLowSum { get; set; }
        public bool bInvBatch { get; set; }
        public decimal fMaxSupply { get; set; }
        public string cInvDefine1 { get; set; }
        /// <summary>
        /// A string, though the other b-prefixed members in this record are bool.
        /// </summary>
        public string bFree1 { get; set; }
        public string cidefine15 { get; set; }
        public string cidefine16 { get; set; }
        public string cidefine17 { get; set; }
        public string cidefine18 { get; set; }
        public string cidefine19 { get; set; }
    }

    public class returninv
    {
        public bool IsSuccess;
        public string Mess;
    }
}
