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

  /// <summary>
  /// A control whose value the host keeps by its ID, or pushes into the component path of its Bind.
  /// </summary>
  public interface IValueControl
  {
    string ID { get; }
    string Bind { get; }
    bool IsReadOnlyValue { get; }
    object Value { get; set; }
    /// <summary>Takes the value posted for the control.</summary>
    void Post(string posted);
  }

  public class EditBox : System.Web.UI.WebControls.TextBox, IValueControl
  {
    public enum TextFormats { Default, Language, Nonlocalized, Currency }
    public string Bind { get; set; }
    /// <summary>The page requires a value (ValidatePageControls).</summary>
    public bool Required { get; set; }
    /// <summary>Currency: the value is a decimal when the text reads as one.</summary>
    public TextFormats FormatType { get; set; }
    /// <summary>With AutoPostBack, a change of the text runs it.</summary>
    public string Method { get; set; }
    public bool IsReadOnlyValue { get { return ReadOnly; } }
    public object Value
    {
      get
      {
        decimal amount;
        return FormatType == TextFormats.Currency && decimal.TryParse(Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount) ? (object)amount : Text;
      }
      set { Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
    }
    public void Post(string posted) { Text = posted ?? ""; }
  }

  public class HTMLComments : EditBox
  {
    public HTMLComments() { TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine; }
  }

  public class Label : System.Web.UI.WebControls.Label, IValueControl
  {
    public EditBox.TextFormats FormatType { get; set; }
    public short DecimalPlaces { get; set; }
    public bool AllowInternalLineBreak { get; set; }
    public string Bind { get; set; }
    public bool IsReadOnlyValue { get { return true; } }
    public object Value { get { return Text; } set { Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); } }
    public void Post(string posted) { }

    /// <summary>Currency: the text reads as an amount, shown with DecimalPlaces decimals.</summary>
    protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
    {
      decimal amount;
      if (FormatType == EditBox.TextFormats.Currency && decimal.TryParse(Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount))
        writer.WriteEncodedText(amount.ToString("N" + DecimalPlaces, System.Globalization.CultureInfo.InvariantCulture));
      else
        base.RenderContents(writer);
    }
  }

  public class CheckBox : System.Web.UI.WebControls.CheckBox, IValueControl
  {
    public string Bind { get; set; }
    /// <summary>With AutoPostBack, a click runs it.</summary>
    public string Method { get; set; }
    public bool IsReadOnlyValue { get { return !Enabled; } }
    public object Value { get { return Checked; } set { Checked = value is bool ? (bool)value : Convert.ToString(value) == "True"; } }
    public void Post(string posted) { Checked = posted != null; }
  }

  [System.Web.UI.ParseChildren(false)]
  public class GroupBox : System.Web.UI.WebControls.Panel
  {
    public string Text { get { return GroupingText; } set { GroupingText = value; } }
  }

  public class UserControlContainer : System.Web.UI.WebControls.PlaceHolder
  {
    /// <summary>What the container shows: a user control's path or a child applet.</summary>
    public string Shown { get; set; }
  }

  public class TextButton : System.Web.UI.WebControls.LinkButton
  {
    public string Method { get; set; }
    /// <summary>The box the button looks up a value for: the handler sees the box as the source (VContext.SourceID).</summary>
    public string SourceControl { get; set; }
  }

  public class DropDownItem : System.Web.UI.Control
  {
    public string Value { get; set; }
    public string Text { get; set; }
  }

  /// <summary>
  /// A drop-down list of its DropDownItems; with a Method, choosing an item runs it.
  /// </summary>
  [System.Web.UI.ParseChildren(false)]
  public class DropDownBox : System.Web.UI.WebControls.WebControl, IValueControl
  {
    public DropDownBox() : base(System.Web.UI.HtmlTextWriterTag.Select) { }
    public string DefaultValue { get; set; }
    public string SelectedValue { get; set; }
    public string Bind { get; set; }
    public string Method { get; set; }
    public bool IsReadOnlyValue { get { return !Enabled; } }
    public object Value { get { return SelectedValue ?? DefaultValue; } set { SelectedValue = Convert.ToString(value); } }
    public void Post(string posted) { SelectedValue = posted; }
    public IEnumerable<DropDownItem> Items { get { return Controls.OfType<DropDownItem>(); } }

    protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
    {
      writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Name, UniqueID);
      if (Method != null) writer.AddAttribute("onchange", Page.ClientScript.GetPostBackEventReference(this, ""));
      base.AddAttributesToRender(writer);
    }

    protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
    {
      foreach (DropDownItem item in Items)
      {
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Value, item.Value);
        if (item.Value == (string)Value) writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Selected, "selected");
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Option);
        writer.WriteEncodedText(item.Text ?? item.Value);
        writer.RenderEndTag();
      }
    }
  }

  public class Button : System.Web.UI.WebControls.Button
  {
    public enum PredefinedButtons { None, Next, Previous, Save, Close, Cancel, Ok }
    public PredefinedButtons Predefined { get; set; }
    public string Method { get; set; }
  }

  [System.Web.UI.ParseChildren(false)]
  [System.Web.UI.PersistChildren(true)]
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
    public string Bind { get; set; } = "";
    public DataType DataType { get; set; }
    public EditBox.TextFormats Format { get; set; }
    public bool HideAlways { get; set; }
    public bool Editable { get; set; }
    public string Zoom { get; set; }
    public string ZoomColumn { get; set; }
    public string InternalColumnID { get { return ID; } }
  }

  /// <summary>
  /// A table of rows, each with a selection box; its GridColumn children name the columns. With a Method,
  /// selecting a row runs it. Editable columns take input.
  /// </summary>
  [System.Web.UI.ParseChildren(false)]
  [System.Web.UI.PersistChildren(true)]
  public class Grid : System.Web.UI.WebControls.WebControl
  {
    public Grid() : base(System.Web.UI.HtmlTextWriterTag.Table) { }
    public string KeyBind { get; set; }
    /// <summary>A component path whose table gives the rows.</summary>
    public string Bind { get; set; }
    public string Method { get; set; }
    /// <summary>Row commands: the methods of the grid's Add, Edit (given the selected row's key) and Delete buttons.</summary>
    public string AddRowMethod { get; set; }
    public string ChangeRowMethod { get; set; }
    public string DeleteRowMethod { get; set; }
    public bool MultiSelect { get; set; } = true;
    public GridState State { get; set; } = new GridState();
    public List<GridColumn> Columns { get { return State.Columns; } }

    public void AddData(object data) { State.AddData(data); }
    public void AddData(DataTable table, bool paging) { State.AddData(table); }

    /// <summary>Takes the state kept for the grid, giving it this grid's columns the first time.</summary>
    public void UseState(GridState state)
    {
      State = state;
      if (State.KeyBind == null) State.KeyBind = KeyBind;
      if (State.Columns.Count == 0) State.Columns.AddRange(Controls.OfType<GridColumn>());
    }

    /// <summary>The row command posted, with its arguments; Delete puts the selected row's key in DeletedKeys.</summary>
    public string PostedRowMethod(System.Collections.Specialized.NameValueCollection form, out object[] args)
    {
      object key = State.SelectedKey;
      args = new object[0];
      if (form[UniqueID + "$add"] != null) return AddRowMethod;
      if (key == null) return null;
      if (form[UniqueID + "$change"] != null) { args = new[] { key }; return ChangeRowMethod; }
      if (form[UniqueID + "$delete"] == null) return null;
      State.DeletedKeys.Clear();
      State.DeletedKeys.Add(key);
      return DeleteRowMethod;
    }

    /// <summary>Takes the selection and the edited cells posted for the grid.</summary>
    public void Post(System.Collections.Specialized.NameValueCollection form)
    {
      var selected = (form[UniqueID + "$sel"] ?? "").Split(',');
      for (int i = 0; i < State.Rows.Count; i++)
      {
        GridState.GridRow row = State.Rows[i];
        row.Selected = selected.Contains(i.ToString());
        for (int c = 0; c < row.Cells.Count; c++)
        {
          string posted = form[UniqueID + "$r" + i + "c" + c];
          if (posted != null && posted != Convert.ToString(row.Cells[c].Value, System.Globalization.CultureInfo.InvariantCulture))
          {
            row.Cells[c].Value = posted;
            row.Updated = true;
          }
        }
      }
    }

    protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
    {
      var shown = State.Columns.Where(c => !c.HideAlways).ToList();
      writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
      writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Th);
      writer.RenderEndTag();
      foreach (GridColumn col in shown)
      {
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Th);
        writer.WriteEncodedText(col.Header ?? col.ID);
        writer.RenderEndTag();
      }
      writer.RenderEndTag();
      string onclick = Method == null ? null : Page.ClientScript.GetPostBackEventReference(this, "");
      for (int i = 0; i < State.Rows.Count; i++)
      {
        GridState.GridRow row = State.Rows[i];
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Type, MultiSelect ? "checkbox" : "radio");
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Name, UniqueID + "$sel");
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Value, i.ToString());
        if (row.Selected) writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Checked, "checked");
        if (onclick != null) writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Onclick, onclick);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Input);
        writer.RenderEndTag();
        writer.RenderEndTag();
        for (int c = 0; c < row.Cells.Count; c++)
        {
          GridState.GridCell cell = row.Cells[c];
          if (cell.Column.HideAlways) continue;
          writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
          string text = Convert.ToString(cell.Value, System.Globalization.CultureInfo.InvariantCulture);
          if (cell.Column.Editable)
          {
            writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Name, UniqueID + "$r" + i + "c" + c);
            writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Value, text);
            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Input);
            writer.RenderEndTag();
          }
          else
            writer.WriteEncodedText(text);
          writer.RenderEndTag();
        }
        writer.RenderEndTag();
      }
      var commands = new[] { new[] { "add", "Add", AddRowMethod }, new[] { "change", "Edit", ChangeRowMethod }, new[] { "delete", "Delete", DeleteRowMethod } }
        .Where(c => c[2] != null).Select(c => string.Format("<input type=\"submit\" name=\"{0}${1}\" value=\"{2}\" />", UniqueID, c[0], c[1]));
      if (commands.Any()) writer.Write("<tr><td colspan=\"{0}\">{1}</td></tr>", shown.Count + 1, string.Join(" ", commands));
    }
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
