using System;

namespace Welririx.CDR
{
    /// <summary>
    /// The CDR product an application belongs to.
    /// </summary>
    public enum CDRProductFamily
    {
        TradeLicense
    }

    /// <summary>
    /// Status of an application fee; the data store keeps its first letter.
    /// </summary>
    public enum FeeStatus
    {
        Unpaid,
        Invoiced,
        Waived,
        IssueWaived
    }

    public enum ApplicationPaymentMethod
    {
        None,
        Cash,
        Check,
        CreditCard,
        DebitCard,
        Escrow,
        Miscellaneous
    }

    /// <summary>
    /// Class of a fee type.
    /// </summary>
    public enum ApplicationFeeType
    {
        Regular,
        Deposit,
        AtCost,
        Refund,
        CreditMemo
    }

    /// <summary>
    /// Which fees and which parts of them GetAllBalances counts.
    /// </summary>
    [Flags]
    public enum APFeeBalanceFlags
    {
        None = 0,
        IncludePartial = 1,
        APFeesOnly = 2,
        DepositFeesOnly = 4,
        BalanceFees = 8
    }
}
