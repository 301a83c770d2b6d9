// Stand-in for the maker's Welririx framework (Welririx.Core.AccessControl): users, their employee
// record and the rights granted to them, read from the data store.
using System;
using System.Data;
using System.Linq;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core.AccessControl
{
  [Serializable]
  public class Employee
  {
    public int EmployeeKey { get; set; }
    public string Name { get; set; }
    public bool IsSupervisor { get; set; }
  }

  public interface IAccessUser : IComponent
  {
    string UserName { get; set; }
    Employee Employee { get; }
    Result Load();
    bool HaveAccRight(string path);
    Result ComparePassword(string password, ref bool matched);
  }

  /// <summary>
  /// A user of the AccessUser table, loaded by user name.
  /// </summary>
  public class AccessUser : IAccessUser
  {
    private DataRow m_Row;

    public object PrimaryKey { get; set; }
    public string UserName { get; set; } = "";
    public Employee Employee { get; private set; } = new Employee();

    public Result Load()
    {
      m_Row = DataStore.Table("AccessUser").Rows.Cast<DataRow>()
        .FirstOrDefault(r => string.Equals((string)r["UserName"], UserName, StringComparison.OrdinalIgnoreCase));
      if (m_Row == null) return Result.NoDataFound;
      PrimaryKey = m_Row["AccessUserKey"];
      UserName = (string)m_Row["UserName"];
      Employee = new Employee { EmployeeKey = (int)m_Row["AccessUserKey"], Name = (string)m_Row["EmployeeName"], IsSupervisor = (bool)m_Row["IsSupervisor"] };
      return Result.Success;
    }

    public bool HaveAccRight(string path)
    {
      return m_Row != null && DataStore.Table("AccessRight").Rows.Cast<DataRow>()
        .Any(r => (int)r["AccessUserKey"] == (int)PrimaryKey && string.Equals((string)r["Path"], path, StringComparison.OrdinalIgnoreCase));
    }

    public Result ComparePassword(string password, ref bool matched)
    {
      if (m_Row == null && Load().IsNoDataFound) return Result.NoDataFound;
      matched = (string)m_Row["Password"] == (password ?? "");
      return Result.Success;
    }

    /// <summary>The signed-in user of this name, with the rights the data file grants.</summary>
    public static User SignIn(string userName)
    {
      var user = new AccessUser { UserName = userName };
      if (!user.Load().IsSuccess || user.m_Row == null) return null;
      var signedIn = new User { UserName = user.UserName, Employee = user.Employee };
      foreach (DataRow r in DataStore.Table("AccessRight").Rows)
        if ((int)r["AccessUserKey"] == (int)user.PrimaryKey) signedIn.Rights.Add((string)r["Path"]);
      return signedIn;
    }
  }
}
