using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.CDR
{
    /// <summary>
    /// A CDR application: its fees, the payments taken for them, and its deposit and overpayment balances.
    /// </summary>
    [Serializable]
    public class Application : IApplication
    {
        public object PrimaryKey { get { return ApplicationKey; } set { ApplicationKey = Convert.ToInt32(value); } }
        public int ApplicationKey { get; set; } = 1;
        public int Account { get; set; } = 1;
        public int BillTypeKey { get { return 1; } }
        public CDRProductFamily CDRProductFamily { get; private set; }
        public string RefundKeysBilling { get { return ""; } }

        /// <summary>
        /// What the deposit fees hold
        /// </summary>
        public decimal TotalDeposits
        {
            get { return FeeRows().Where(f => FeeClassOf(f) == "Deposit").Sum(f => Fee.DepositBalance(f)); }
        }

        /// <summary>
        /// The deposit fees that hold something, the columns named by the Bind of the deposit grids; the amount
        /// to refund is at first all the deposit holds
        /// </summary>
        public DataTable DepositFees
        {
            get
            {
                DataTable table = new DataTable("Deposit");
                table.Columns.Add("ApplicationFeeKey", typeof(int));
                table.Columns.Add("FeeDescription", typeof(string));
                table.Columns.Add("TotalDepositAmount", typeof(decimal));
                table.Columns.Add("RefundDepositAmount", typeof(decimal));
                foreach (DataRow fee in FeeRows().Where(f => FeeClassOf(f) == "Deposit"))
                {
                    decimal balance = Fee.DepositBalance(fee);
                    if (balance > 0m)
                    {
                        table.Rows.Add(fee["ApplicationFeeKey"], DataStore.Find("FeeType", (int)fee["FeeTypeKey"])["FeeDescription"], balance, balance);
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Overpayment credit: money received by the payments in force beyond what they applied to fees,
        /// and what credit transactions added or took
        /// </summary>
        public decimal TotalOverpayments
        {
            get
            {
                DataTable paid = DataStore.Table("FeePaid");
                decimal surplus = PaymentRows(FeePayment.Awaiting, FeePayment.Confirmed).Sum(p => (decimal)p["PaymentAmount"]
                    - paid.Rows.Cast<DataRow>().Where(r => (int)r["PaymentKey"] == (int)p["PaymentKey"]).Sum(r => (decimal)r["AmountApplied"]));
                return surplus + DataStore.Table("FeeTransaction").Rows.Cast<DataRow>()
                    .Where(r => (int)r["ApplicationKey"] == ApplicationKey && FeeTransaction.CreditTypes.Contains((string)r["TransactionType"]))
                    .Sum(r => (decimal)r["Amount"]);
            }
        }

        public Result LoadByKey()
        {
            DataRow row = DataStore.Find("Application", ApplicationKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            CDRProductFamily = (CDRProductFamily)Enum.Parse(typeof(CDRProductFamily), (string)row["CDRProductFamily"]);
            return Result.Success;
        }

        #region Rows
        /// <summary>
        /// The application's fees
        /// </summary>
        public IEnumerable<DataRow> FeeRows()
        {
            return DataStore.Table("ApplicationFee").Rows.Cast<DataRow>().Where(r => (int)r["ApplicationKey"] == ApplicationKey);
        }

        /// <summary>
        /// The application's fee of this key; null if there is none or it is another application's
        /// </summary>
        public DataRow FeeRow(int feeKey)
        {
            DataRow fee = DataStore.Find("ApplicationFee", feeKey);
            return fee != null && (int)fee["ApplicationKey"] == ApplicationKey ? fee : null;
        }

        /// <summary>
        /// The application's payments whose status is one of those given
        /// </summary>
        public IEnumerable<DataRow> PaymentRows(params string[] statuses)
        {
            return DataStore.Table("FeePayment").Rows.Cast<DataRow>()
                .Where(r => (int)r["ApplicationKey"] == ApplicationKey && statuses.Contains((string)r["Status"]));
        }

        internal static string FeeClassOf(DataRow fee)
        {
            DataRow type = DataStore.Find("FeeType", (int)fee["FeeTypeKey"]);
            return type == null ? "" : (string)type["FeeClass"];
        }

        /// <summary>
        /// A table of fees, the columns named by the Bind of the grids
        /// </summary>
        internal static DataTable FeeTable(IEnumerable<DataRow> fees)
        {
            DataTable table = new DataTable("Fee");
            table.Columns.Add("Fee.ApplicationFeeKey", typeof(int));
            table.Columns.Add("Fee.FeeCode", typeof(string));
            table.Columns.Add("Fee.FeeDescription", typeof(string));
            table.Columns.Add("Fee.Quantity", typeof(decimal));
            table.Columns.Add("Fee.Value", typeof(decimal));
            table.Columns.Add("Fee.TotalAmount", typeof(decimal));
            table.Columns.Add("Fee.AmountPaid", typeof(decimal));
            table.Columns.Add("Fee.UnpaidAmount", typeof(decimal));
            table.Columns.Add("Fee.FeeStatus", typeof(string));
            table.Columns.Add("Fee.BudgetNumber", typeof(string));
            table.Columns.Add("Fee.FeeType", typeof(int));
            foreach (DataRow fee in fees)
            {
                DataRow type = DataStore.Find("FeeType", (int)fee["FeeTypeKey"]);
                int key = (int)fee["ApplicationFeeKey"];
                table.Rows.Add(key, type["FeeCode"], type["FeeDescription"], fee["Quantity"], fee["Value"], fee["TotalAmount"],
                    Fee.AmountPaid(key), Fee.Balance(fee), fee["FeeStatus"], fee["BudgetNumber"], fee["FeeTypeKey"]);
            }
            return table;
        }

        /// <summary>
        /// A table of payments, the columns named by the Bind of the grids
        /// </summary>
        private static DataTable PaymentTable(IEnumerable<DataRow> payments)
        {
            DataTable table = new DataTable("FeePayment");
            table.Columns.Add("FeePayment.PaymentKey", typeof(int));
            table.Columns.Add("FeePayment.PaymentMethod", typeof(string));
            table.Columns.Add("FeePayment.PaymentDateTime", typeof(DateTime));
            table.Columns.Add("FeePayment.PaymentAmount", typeof(decimal));
            table.Columns.Add("FeePayment.AmountConfirmed", typeof(decimal));
            foreach (DataRow payment in payments)
            {
                table.Rows.Add(payment["PaymentKey"], payment["PaymentMethod"], payment["PaymentDateTime"], payment["PaymentAmount"], payment["AmountConfirmed"]);
            }
            return table;
        }

        private static DataSet DataSetOf(DataTable table)
        {
            DataSet data = new DataSet();
            data.Tables.Add(table);
            return data;
        }
        #endregion

        #region Queries
        /// <summary>
        /// The overpayment credit, as a negative number
        /// </summary>
        public Result GetOverpaymentBalance(ref decimal balance, CDRProductFamily family)
        {
            balance = -TotalOverpayments;
            return Result.Success;
        }

        /// <summary>
        /// For each fee key given at an index, minus what discount fees applied to that fee at the same index; with
        /// IncludePartial, what the fees given still owe together, part payments included, at index 4
        /// </summary>
        public Result GetAllBalances(decimal[] balances, APFeeBalanceFlags flags, int[] feeKeys, CDRProductFamily family)
        {
            decimal owed = 0m;
            for (int i = 0; i < feeKeys.Length; i++)
            {
                DataRow fee = FeeRow(feeKeys[i]);
                if (fee != null)
                {
                    balances[i] = Fee.TransactionTotal((int)fee["ApplicationFeeKey"], FeeTransaction.DiscountApplied);
                    owed += Fee.Balance(fee);
                }
            }
            if ((flags & APFeeBalanceFlags.IncludePartial) != 0)
            {
                balances[4] = owed;
            }
            return Result.Success;
        }

        public Result GetUnpaidFees(out DataSet fees, CDRProductFamily family)
        {
            return GetUnpaidFees(out fees, family, true, false);
        }

        /// <summary>
        /// The fees that still owe something and the discount fees not used up; hidden and at-cost fees only when asked for
        /// </summary>
        public Result GetUnpaidFees(out DataSet fees, CDRProductFamily family, bool includeHidden, bool includeAtCost)
        {
            fees = DataSetOf(FeeTable(FeeRows().Where(f => Fee.Balance(f) != 0m
                && (includeHidden || !(bool)f["IsHidden"])
                && (includeAtCost || FeeClassOf(f) != "AtCost"))));
            return Result.Success;
        }

        /// <summary>
        /// The fees that still owe something, hidden and at-cost ones too, loaded
        /// </summary>
        public Result GetUnpaidFees(out IFeeCollection fees, CDRProductFamily family)
        {
            Result result = Result.Success;
            FeeCollection unpaid = new FeeCollection();
            foreach (DataRow row in FeeRows().Where(f => Fee.Balance(f) > 0m))
            {
                Fee fee = new Fee { ApplicationFeeKey = (int)row["ApplicationFeeKey"] };
                result += fee.LoadByKey();
                unpaid.Add(fee);
            }
            fees = unpaid;
            return result;
        }

        /// <summary>
        /// The at-cost fees that still owe something
        /// </summary>
        public Result GetUnpaidAtCostFees(ref DataSet fees, CDRProductFamily family)
        {
            fees = DataSetOf(FeeTable(FeeRows().Where(f => Fee.Balance(f) > 0m && FeeClassOf(f) == "AtCost")));
            return Result.Success;
        }

        /// <summary>
        /// The fees something was paid on, by payments in force or out of credit or deposits
        /// </summary>
        public Result GetPaidFees(out DataSet fees, CDRProductFamily family)
        {
            fees = DataSetOf(FeeTable(FeeRows().Where(f => Fee.AmountPaid((int)f["ApplicationFeeKey"]) > 0m)));
            return Result.Success;
        }

        /// <summary>
        /// The fees that still owe something and whose fee type may be waived
        /// </summary>
        public Result GetWaivableFees(out DataSetPager fees, CDRProductFamily family)
        {
            fees = new DataSetPager(DataSetOf(FeeTable(FeeRows().Where(f => Fee.Balance(f) > 0m
                && (bool)DataStore.Find("FeeType", (int)f["FeeTypeKey"])["IsWaivable"]))));
            return Result.Success;
        }

        /// <summary>
        /// The payments awaiting confirmation
        /// </summary>
        public Result GetAwaitingFeePayments(out DataSetPager payments, CDRProductFamily family)
        {
            payments = new DataSetPager(DataSetOf(PaymentTable(PaymentRows(FeePayment.Awaiting))));
            return Result.Success;
        }

        /// <summary>
        /// The confirmed payments
        /// </summary>
        public Result GetPaidFeePayments(out DataSetPager payments, CDRProductFamily family)
        {
            payments = new DataSetPager(DataSetOf(PaymentTable(PaymentRows(FeePayment.Confirmed))));
            return Result.Success;
        }

        /// <summary>
        /// Clears what each of the application's deposit fees given still holds, by a transaction with the
        /// reason, authorisation, comments and budget number given
        /// </summary>
        public Result ClearDeposits(ArrayList feeKeys, IFeeTransaction transaction)
        {
            foreach (int feeKey in feeKeys)
            {
                DataRow fee = FeeRow(feeKey);
                if (fee == null || FeeClassOf(fee) != "Deposit")
                {
                    continue;
                }
                decimal balance = Fee.DepositBalance(fee);
                if (balance > 0m)
                {
                    ((FeeTransaction)transaction).Record(FeeTransaction.DepositCleared, ApplicationKey, feeKey, 1, -balance);
                }
            }
            return Result.Success;
        }
        #endregion
    }
}
