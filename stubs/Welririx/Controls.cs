// Stand-in for the maker's Welririx framework (Welririx.UI.Web.Controls): the page base, the controls
// on System.Web's controls, the grid's state and the page commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welririx.UI.Web.Controls
{
  public enum DataType { Text, Link_JavaScript }

  public class Page : System.Web.UI.Page
  {
    public string HeaderTitle { get; set; }
  }

  public class EditBox : System.Web.UI.WebControls.TextBox
  {
    public enum TextFormats { Default, Language, Nonlocalized, Currency }
    public string Bind { get; set; }
  }

  public class Label : System.Web.UI.WebControls.Label
  {
    public EditBox.TextFormats FormatType { get; set; }
    public short DecimalPlaces { get; set; }
    public bool AllowInternalLineBreak { get; set; }
    public string Bind { get; set; }
  }

  public class HTMLComments : System.Web.UI.WebControls.TextBox
  {
    public string Bind { get; set; }
    public HTMLComments() { TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine; }
  }

  public class CheckBox : System.Web.UI.WebControls.CheckBox
  {
    public string Bind { get; set; }
  }

  public class GroupBox : System.Web.UI.WebControls.Panel
  {
    public string Text { get; set; }
  }

  public class UserControlContainer : System.Web.UI.WebControls.PlaceHolder { }

  public class TextButton : System.Web.UI.WebControls.LinkButton
  {
    public string Method { get; set; }
  }

  public class DropDownItem : System.Web.UI.Control
  {
    public string Value { get; set; }
    public string Text { get; set; }
  }

  public class DropDownBox : System.Web.UI.WebControls.DropDownList
  {
    public string DefaultValue { get; set; }
    public string Bind { get; set; }
    public new IEnumerable<DropDownItem> Items { get { return Controls.OfType<DropDownItem>(); } }
  }

  public class Button : System.Web.UI.WebControls.Button
  {
    public enum PredefinedButtons { None, Next, Previous, Save, Close, Cancel, Ok }
    public PredefinedButtons Predefined { get; set; }
    public string Method { get; set; }
  }

  public class NavigationBar : System.Web.UI.WebControls.WebControl
  {
    public NavigationBarItems Items { get { return new NavigationBarItems(this); } }
  }

  public class NavigationBarItems : IEnumerable
  {
    private readonly NavigationBar m_Bar;
    public NavigationBarItems(NavigationBar bar) { m_Bar = bar; }

    private List<Button> Buttons { get { return m_Bar.Controls.OfType<Button>().ToList(); } }

    public int FindButton(Button.PredefinedButtons which)
    {
      return Buttons.FindIndex(b => b.Predefined == which);
    }

    public void RemoveAt(int index) { m_Bar.Controls.Remove(Buttons[index]); }
    public void Remove(Button button) { m_Bar.Controls.Remove(button); }
    public IEnumerator GetEnumerator() { return Buttons.GetEnumerator(); }
  }

  public class GridColumn : System.Web.UI.Control
  {
    public GridColumn() { }
    public GridColumn(string id, string header, string bind) { ID = id; Header = header; Bind = bind; }

    public string Header { get; set; }
    public string Bind { get; set; }
    public DataType DataType { get; set; }
    public EditBox.TextFormats Format { get; set; }
    public bool HideAlways { get; set; }
    public bool Editable { get; set; }
    public string Zoom { get; set; }
    public string ZoomColumn { get; set; }
    public string InternalColumnID { get { return ID; } }
  }

  public class Grid : System.Web.UI.WebControls.WebControl
  {
    public string KeyBind { get; set; }
    public GridState State { get; set; } = new GridState();
    public List<GridColumn> Columns { get { return State.Columns; } }

    public void AddData(object data) { State.AddData(data); }
    public void AddData(DataTable table, bool paging) { State.AddData(table); }
  }

  /// <summary>
  /// A grid's rows, their cells by column, and which rows are selected, edited or deleted.
  /// </summary>
  [Serializable]
  public class GridState
  {
    [Serializable]
    public class GridCell
    {
      public GridColumn Column { get; set; }
      public object Value { get; set; }
    }

    [Serializable]
    public class GridRow
    {
      public object Key { get; set; }
      public bool Selected { get; set; }
      public bool Updated { get; set; }
      public CellList Cells { get; } = new CellList();
    }

    [Serializable]
    public class CellList : List<GridCell>
    {
      /// <summary>The cell of the column with this ID or Bind.</summary>
      public GridCell this[string column]
      {
        get { return this.FirstOrDefault(c => c.Column.ID == column) ?? this.FirstOrDefault(c => c.Column.Bind == column); }
      }
    }

    public List<GridColumn> Columns { get; } = new List<GridColumn>();
    public List<GridRow> Rows { get; } = new List<GridRow>();
    public ArrayList DeletedKeys { get; } = new ArrayList();
    /// <summary>The column (Bind) whose value is a row's key; the first column if none.</summary>
    public string KeyBind { get; set; }

    public List<GridRow> SelectedRows { get { return Rows.Where(r => r.Selected).ToList(); } }
    public List<GridRow> UpdatedRows { get { return Rows.Where(r => r.Updated).ToList(); } }
    public object SelectedKey { get { return SelectedRows.Select(r => r.Key).FirstOrDefault(); } }

    /// <summary>Fills the rows from a table whose column names are the Bind names.</summary>
    public void AddData(object data)
    {
      DataTable table = data as DataTable;
      Rows.Clear();
      if (table == null) return;
      if (Columns.Count == 0)
        foreach (DataColumn dc in table.Columns)
          Columns.Add(new GridColumn(dc.ColumnName, dc.ColumnName, dc.ColumnName));
      foreach (DataRow dr in table.Rows)
      {
        var row = new GridRow();
        foreach (GridColumn col in Columns)
        {
          string name = table.Columns.Contains(col.Bind ?? "") ? col.Bind : col.ID;
          row.Cells.Add(new GridCell { Column = col, Value = table.Columns.Contains(name ?? "") ? dr[name] : null });
        }
        string key = KeyBind ?? table.Columns[0].ColumnName;
        row.Key = table.Columns.Contains(key) ? dr[key] : null;
        Rows.Add(row);
      }
    }

    public void AddData(DataTable table, bool paging) { AddData(table); }

    public void SelectRowByKey(object key, bool select)
    {
      foreach (GridRow row in Rows)
        if (Equals(Convert.ToString(row.Key), Convert.ToString(key))) row.Selected = select;
    }
  }

  #region Page commands
  public abstract class PageCommand
  {
    public abstract void Apply(ChildVisualApplet applet);
  }

  public class CmdShowMessageBox
  {
    public enum MessageBoxType { Default, Information, YesNo, YesNoCancel }
    public enum MessageBoxButton { Ok, Yes, No, Cancel }
  }

  public class CmdSetPageLevelMsg : PageCommand
  {
    private readonly string m_Message;
    public CmdSetPageLevelMsg(string id, string message, bool information) { m_Message = message; }
    public override void Apply(ChildVisualApplet applet) { applet.Messages.Add(m_Message); }
  }

  public class CmdSetValidationMsg : PageCommand
  {
    private readonly string m_Id, m_Message;
    public CmdSetValidationMsg(string id, string message) { m_Id = id; m_Message = message; }
    public override void Apply(ChildVisualApplet applet) { applet.SetValidationMessage(m_Id, m_Message); }
  }

  /// <summary>Places the cursor: nothing to keep on the server side.</summary>
  public class CmdSetFocus : PageCommand
  {
    public CmdSetFocus(string id) { }
    public override void Apply(ChildVisualApplet applet) { }
  }

  public class CmdSetDropDownBoxSelectedValue : PageCommand
  {
    private readonly string m_Id; private readonly object m_Value;
    public CmdSetDropDownBoxSelectedValue(string id, object value) { m_Id = id; m_Value = value; }
    public override void Apply(ChildVisualApplet applet) { applet.SetControlValue(m_Id, m_Value); }
  }

  public class CmdSetInternalButtonDisabled : PageCommand
  {
    private readonly string m_Id; private readonly bool m_Disabled;
    public CmdSetInternalButtonDisabled(string id, bool disabled) { m_Id = id; m_Disabled = disabled; }
    public override void Apply(ChildVisualApplet applet) { applet.EnableControl(m_Id, !m_Disabled); }
  }

  public class CmdRemoveDropDownSelection : PageCommand
  {
    private readonly string m_Id, m_Item;
    public CmdRemoveDropDownSelection(string id, string item) { m_Id = id; m_Item = item; }
    public override void Apply(ChildVisualApplet applet)
    {
      if (!applet.RemovedItems.ContainsKey(m_Id)) applet.RemovedItems[m_Id] = new List<string>();
      applet.RemovedItems[m_Id].Add(m_Item);
    }
  }

  public class CmdSetControlAttribute : PageCommand
  {
    private readonly string m_Id, m_Attribute; private readonly object m_Value;
    public CmdSetControlAttribute(string id, string attribute, object value) { m_Id = id; m_Attribute = attribute; m_Value = value; }
    public override void Apply(ChildVisualApplet applet)
    {
      if (m_Attribute == "TextValueNoFire") applet.SetControlValue(m_Id, m_Value);
    }
  }
  #endregion
}
