// Stand-in for the maker's Welririx framework (Welririx.UI.Web.Search): the generic search popup. It
// lists the rows of the component's table (the last part of its class name), its columns named
// "<table>.<column>", and closes with the grid, a row's key being the value of the column asked for.
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Search
{
  public class GenericSearchApplet : ChildVisualApplet
  {
    public const string GridId = "gSearch";

    /// <summary>Opens on the arguments of OpenGenericSearchWindow: the component's class and the key column.</summary>
    public override Result InitView(object args)
    {
      object[] a = (object[])args;
      string component = (string)a[0];
      DataTable source = DataStore.Table(component.Substring(component.LastIndexOf('.') + 1));
      if (source == null) return Result.Failure("No table for " + component);
      DataTable rows = source.Copy();
      foreach (DataColumn c in rows.Columns) c.ColumnName = source.TableName + "." + c.ColumnName;
      var state = new GridState { KeyBind = (string)a[1] };
      state.AddData(rows);
      SetControlValue(GridId, state);
      return OpenModalWindow(PagePath + "/GenericSearch.aspx", 600, 400, "Search");
    }

    public Result OnSearchSelect()
    {
      var state = GetControlValue(GridId) as GridState;
      if (state == null || state.SelectedRows.Count == 0) return OpenMessageBox("There is no row selected");
      return CloseView(true, state);
    }

    public Result OnSearchCancel() { return CloseView(false); }
  }
}
