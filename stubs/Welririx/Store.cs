// Stand-in for the database server behind the Welririx framework (Welririx.Core.Data): one in-memory
// DataSet, read at first use from the XML data file that ships with the site (schema inline; its path
// from the setting "DataFile"). Keys are ints from 2 up; a new row's key is the table's max + 1.
using System;
using System.Data;
using System.Linq;

namespace Welririx.Core.Data
{
  public static class DataStore
  {
    private static DataSet s_Data;
    private static readonly object s_Lock = new object();

    public static DataSet Data
    {
      get
      {
        lock (s_Lock)
        {
          if (s_Data == null) Load(Settings.GetPath("DataFile"));
          return s_Data;
        }
      }
    }

    /// <summary>Reads the data file, dropping whatever was held before.</summary>
    public static void Load(string path)
    {
      var data = new DataSet();
      data.ReadXml(path, XmlReadMode.ReadSchema);
      data.AcceptChanges();
      s_Data = data;
    }

    public static DataTable Table(string name) { return Data.Tables[name]; }

    public static DataRow Find(string table, int key)
    {
      return key > 1 ? Table(table).Rows.Find(key) : null;
    }

    /// <summary>Adds a row with a new key (max + 1, at least 2) and returns it.</summary>
    public static DataRow NewRow(string table)
    {
      DataTable t = Table(table);
      DataColumn key = t.PrimaryKey[0];
      int max = t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => (int)r[key]).DefaultIfEmpty(1).Max();
      DataRow row = t.NewRow();
      foreach (DataColumn c in t.Columns)
        if (!c.AllowDBNull && c.DefaultValue == DBNull.Value && c != key)
          row[c] = c.DataType == typeof(string) ? (object)"" : Activator.CreateInstance(c.DataType);
      row[key] = Math.Max(max, 1) + 1;
      t.Rows.Add(row);
      return row;
    }

    public static Result BeginTransaction() { Data.AcceptChanges(); return Result.Success; }
    public static Result CommitTransaction() { Data.AcceptChanges(); return Result.Success; }
    public static Result RollBackTransaction() { Data.RejectChanges(); return Result.Success; }
  }
}
