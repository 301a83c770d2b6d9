// Stand-in for the maker's Resources module (Welririx.Resources): contacts, escrow accounts and the
// read-only contact applet, read from the data store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Resources
{
  public enum EscrowAccountStatus { Active, Inactive, Closed }

  [Serializable]
  public class ContactIdentity
  {
    public string FirstName { get; set; } = "";
    public string MiddleName { get; set; } = "";
    public string LastName { get; set; } = "";
  }

  public interface IContact : IComponent
  {
    int ContactKey { get; set; }
    ContactIdentity Identity { get; }
    string AddressLine1 { get; }
    string AddressLine2 { get; }
    string City { get; }
    string State { get; }
    string PostalCode { get; }
    Result LoadByKey();
  }

  [Serializable]
  public class Contact : IContact
  {
    public object PrimaryKey { get { return ContactKey; } set { ContactKey = Convert.ToInt32(value); } }
    public int ContactKey { get; set; } = 1;
    public ContactIdentity Identity { get; private set; } = new ContactIdentity();
    public string AddressLine1 { get; private set; } = "";
    public string AddressLine2 { get; private set; } = "";
    public string City { get; private set; } = "";
    public string State { get; private set; } = "";
    public string PostalCode { get; private set; } = "";

    public Result LoadByKey()
    {
      DataRow row = DataStore.Find("Contact", ContactKey);
      if (row == null) return Result.NoDataFound;
      Identity = new ContactIdentity { FirstName = (string)row["FirstName"], MiddleName = (string)row["MiddleName"], LastName = (string)row["LastName"] };
      AddressLine1 = (string)row["AddressLine1"];
      AddressLine2 = (string)row["AddressLine2"];
      City = (string)row["City"];
      State = (string)row["State"];
      PostalCode = (string)row["PostalCode"];
      return Result.Success;
    }
  }

  public interface IEscrowAccount : IComponent
  {
    string AccountNumber { get; set; }
    decimal AccountBalance { get; }
    decimal AvailableBalance { get; }
    decimal MinimumAccountBalanceValue { get; }
    EscrowAccountStatus AccountStatus { get; }
    Result LoadByID();
  }

  /// <summary>
  /// An escrow account, loaded by its number; what is above the minimum balance is available.
  /// </summary>
  [Serializable]
  public class EscrowAccount : IEscrowAccount
  {
    public object PrimaryKey { get; set; }
    public string AccountNumber { get; set; } = "";
    public decimal AccountBalance { get; private set; }
    public decimal MinimumAccountBalanceValue { get; private set; }
    public decimal AvailableBalance { get { return AccountBalance - MinimumAccountBalanceValue; } }
    public EscrowAccountStatus AccountStatus { get; private set; }

    private DataRow Row()
    {
      return DataStore.Table("EscrowAccount").Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["AccountNumber"] == AccountNumber);
    }

    public Result LoadByID()
    {
      DataRow row = Row();
      if (row == null) return Result.NoDataFound;
      Load(row);
      return Result.Success;
    }

    internal void Load(DataRow row)
    {
      PrimaryKey = row["EscrowAccountKey"];
      AccountNumber = (string)row["AccountNumber"];
      AccountBalance = (decimal)row["AccountBalance"];
      MinimumAccountBalanceValue = (decimal)row["MinimumAccountBalance"];
      AccountStatus = (EscrowAccountStatus)Enum.Parse(typeof(EscrowAccountStatus), (string)row["AccountStatus"]);
    }
  }

  public interface IEscrowAccountCollection : IComponent, IEnumerable
  {
    int Count { get; }
    void Clear();
    Result Add(IEscrowAccount account);
    Result Load(DBOperativeCollection main, DBOperativeCollection sub);
  }

  [Serializable]
  public class EscrowAccountCollection : IEscrowAccountCollection
  {
    private readonly List<IEscrowAccount> m_Accounts = new List<IEscrowAccount>();

    public object PrimaryKey { get; set; }
    public int Count { get { return m_Accounts.Count; } }
    public void Clear() { m_Accounts.Clear(); }

    public Result Add(IEscrowAccount account)
    {
      m_Accounts.Add(account);
      return Result.Success;
    }

    /// <summary>Loads the accounts whose columns equal the values of the sub criteria.</summary>
    public Result Load(DBOperativeCollection main, DBOperativeCollection sub)
    {
      Clear();
      foreach (DataRow row in DataStore.Table("EscrowAccount").Rows)
      {
        bool match = sub.OfType<IDOperativeByCommonID>().All(op =>
          Convert.ToString(row[op.CommonID.Substring(op.CommonID.IndexOf('.') + 1)]) == Convert.ToString(op.Value));
        if (!match) continue;
        var account = new EscrowAccount();
        account.Load(row);
        m_Accounts.Add(account);
      }
      return m_Accounts.Count == 0 ? Result.NoDataFound : Result.Success;
    }

    public IEnumerator GetEnumerator() { return m_Accounts.GetEnumerator(); }

    /// <summary>The accounts as a table for the grids, the columns named by their properties.</summary>
    public DataTable Accounts
    {
      get
      {
        var table = new DataTable("EscrowAccount");
        table.Columns.Add("AccountNumber", typeof(string));
        table.Columns.Add("AccountBalance", typeof(decimal));
        table.Columns.Add("MinimumAccountBalanceValue", typeof(decimal));
        table.Columns.Add("AvailableBalance", typeof(decimal));
        foreach (IEscrowAccount a in m_Accounts) table.Rows.Add(a.AccountNumber, a.AccountBalance, a.MinimumAccountBalanceValue, a.AvailableBalance);
        return table;
      }
    }
  }

  /// <summary>
  /// Shows the name and address of the contact whose key it is bound to.
  /// </summary>
  public class ContactReadOnlyApplet : ChildVisualApplet
  {
    public string ContactName { get; private set; } = "";
    public string ContactAddress { get; private set; } = "";
    public override string ViewText { get { return ContactName + ", " + ContactAddress; } }

    public override Result InitView(object contactKey)
    {
      var contact = new Contact { ContactKey = Convert.ToInt32(contactKey ?? 1) };
      Result res = contact.LoadByKey();
      ContactName = string.Join(" ", new[] { contact.Identity.FirstName, contact.Identity.MiddleName, contact.Identity.LastName }.Where(s => s.Length > 0));
      ContactAddress = string.Join(", ", new[] { contact.AddressLine1, contact.AddressLine2, contact.City, contact.State, contact.PostalCode }.Where(s => s.Length > 0));
      return res;
    }
  }
}
