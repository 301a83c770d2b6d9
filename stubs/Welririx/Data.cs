// Stand-in for the maker's Welririx framework (Welririx.Core.Data): the query criteria and the pagers
// that the business components hand to the grids.
using System;
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data
{
  public enum ComparisonOperator { Equal, Like, LessThanOrEqualTo, IsNullOrEmpty }
  public enum Concatinator { AND, OR }
  public enum OrderByDirection { Ascending, Descending }

  /// <summary>
  /// A condition (or an ordering) on a column, named by its component and property: "Domain", "Comp.Property".
  /// </summary>
  public class IDOperativeByCommonID
  {
    public string Domain { get; }
    public string CommonID { get; }
    public ComparisonOperator Operator { get; }
    public object Value { get; }
    public OrderByDirection? Order { get; }

    public IDOperativeByCommonID(string domain, string commonId) { Domain = domain; CommonID = commonId; }
    public IDOperativeByCommonID(string domain, string commonId, ComparisonOperator op, object value) : this(domain, commonId)
    {
      Operator = op; Value = value;
    }
    public IDOperativeByCommonID(string domain, string commonId, OrderByDirection order) : this(domain, commonId) { Order = order; }
  }

  public class IDOpNestCollection
  {
    public DBOperativeCollection Collection { get; }
    public Concatinator Inner { get; }
    public Concatinator Outer { get; }
    public IDOpNestCollection(DBOperativeCollection collection, Concatinator inner, Concatinator outer)
    {
      Collection = collection; Inner = inner; Outer = outer;
    }
  }

  public class DBOperativeCollection : List<object> { }

  /// <summary>
  /// Reads the values of a component's data rows.
  /// </summary>
  public class DataProvider
  {
    public int GetInt(object value) { return value == null || value is DBNull ? 0 : Convert.ToInt32(value); }
  }
}

namespace Welririx.Core.Data.Paging
{
  public class DataTablePager : DataTable
  {
    public bool AutoPage { get; set; } = true;
    public DataTablePager() { }
    public DataTablePager(DataTable table) : base(table.TableName) { Merge(table); }
  }

  public class DataSetPager
  {
    public List<DataTablePager> Tables { get; } = new List<DataTablePager>();
    public DataSetPager() { }
    public DataSetPager(DataSet data)
    {
      foreach (DataTable t in data.Tables) Tables.Add(new DataTablePager(t));
    }
  }
}
