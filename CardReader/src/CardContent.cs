using System;

namespace CardReader
{
    /// <summary>
    /// Plain holder for one card's number, holder name and cash and subsidy balances, as passed to
    /// WriteCard.
    /// </summary>
    public class CardContent
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public UInt32 CardNo { get; set; }

        /// <summary>
        /// 卡名
        /// </summary>
        public string CardName { get; set; }

        /// <summary>
        /// 现金额
        /// </summary>
        public double Cash { get; set; }

        /// <summary>
        /// 补助额
        /// </summary>
        public double Subsidy { get; set; }
    }
}
