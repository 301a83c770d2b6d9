// Stand-in for the maker's Welririx framework (Welririx.UI.Web.Controls.Page and the start page): the page
// base runs the applet kept in the Session. It shows the applet's view with its control values and the
// values of the components the controls are bound to; a postback reads them back, runs the handler the
// clicked button, grid or drop-down names, and sends the browser to the applet's current view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.UI.Web
{
  /// <summary>A page that shows an applet's view and the views swapped into its containers.</summary>
  public interface IAppletView
  {
    void ShowContainers();
  }

  /// <summary>
  /// Start.aspx: starts an applet on a licence (applet=class&amp;key=n), or lists the licences with a link
  /// to start each applet of the setting "Applets" on each.
  /// </summary>
  public class StartPage : System.Web.UI.Page
  {
    public const string HostKey = "AppletHost";

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      string applet = Request.QueryString["applet"];
      var host = Session[HostKey] as AppletHost;
      var html = new StringBuilder("<h1>Trade licences</h1>");
      if (applet != null)
      {
        host = new AppletHost(AccessUser.SignIn(Settings.Get("CurrentUser"))) { DeferInitialLoad = true };
        Session[HostKey] = host;
        int key;
        int.TryParse(Request.QueryString["key"], out key);
        Result res = host.Start(applet, key);
        if (!host.IsClosed && res.IsSuccess)
        {
          Response.Redirect(host.Applet.CurrentView);
          return;
        }
        html.Append("<p class=\"message\">").Append(HttpUtility.HtmlEncode(res.Message ?? "The applet closed.")).Append("</p>");
      }
      if (host != null)
      {
        foreach (string message in host.TakeMessages())
          html.Append("<p class=\"message\">").Append(HttpUtility.HtmlEncode(message)).Append("</p>");
      }
      string[] applets = (Settings.Get("Applets") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      html.Append("<table border=\"1\"><tr><th>Licence</th><th>Jobs</th></tr>");
      foreach (DataRow row in DataStore.Table("TradeLicense").Rows)
      {
        html.Append("<tr><td>").Append(HttpUtility.HtmlEncode((string)row["LicenseNumber"])).Append("</td><td>");
        foreach (string name in applets.Select(a => a.Trim()))
          html.AppendFormat("<a href=\"Start.aspx?applet={0}&amp;key={1}\">{2}</a> ", HttpUtility.UrlEncode(name), row["TradeLicenseKey"],
            HttpUtility.HtmlEncode(name.Substring(name.LastIndexOf('.') + 1)));
        html.Append("</td></tr>");
      }
      html.Append("</table>");
      Controls.Add(new LiteralControl("<html><body>" + html + "</body></html>"));
    }
  }
}

namespace Welririx.UI.Web.Controls
{
  public class Page : System.Web.UI.Page, IAppletView
  {
    public string HeaderTitle { get; set; }

    private AppletHost Host { get { return Session[StartPage.HostKey] as AppletHost; } }
    private ChildVisualApplet Applet { get { return Host == null ? null : Host.Applet; } }

    private IEnumerable<System.Web.UI.Control> All(System.Web.UI.Control parent)
    {
      foreach (System.Web.UI.Control c in parent.Controls)
      {
        yield return c;
        foreach (System.Web.UI.Control d in All(c)) yield return d;
      }
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      if (Applet == null)
      {
        Response.Redirect("~/Start.aspx");
        return;
      }
      Applet.ViewControl = this;
      ShowContainers();
    }

    /// <summary>
    /// Loads the user controls and child applets the applet put into the page's containers; the values of
    /// the controls a container showed before go when it shows something else.
    /// </summary>
    public void ShowContainers()
    {
      foreach (UserControlContainer container in All(this).OfType<UserControlContainer>().ToList())
      {
        string url;
        VisualDelegate child = Applet.ContainerChildren.FirstOrDefault(c => c.Container == container.ID);
        Applet.SwappedViews.TryGetValue(container.ID, out url);
        string shown = child != null ? "child:" + child.Applet.GetType().FullName : url;
        if (container.Shown == shown) continue;
        container.Controls.Clear();
        container.Shown = shown;
        if (child != null)
          container.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(child.Applet.ViewText ?? "")));
        else if (url != null)
        {
          System.Web.UI.Control view = LoadControl(url);
          view.ID = container.ID + "View"; // one name for its fields on every request, whatever the container showed before
          container.Controls.Add(view);
        }
        NoteValues();
        var before = Applet.VContext.Session["Shown:" + container.ID] as Tuple<string, string[]>;
        if (before != null && before.Item1 != shown)
          foreach (string id in before.Item2) Applet.VContext.ControlValues.Remove(id);
        Applet.VContext.Session["Shown:" + container.ID] = Tuple.Create(shown, All(container).Select(c => c.ID).Where(id => id != null).ToArray());
      }
    }

    private readonly Dictionary<IValueControl, object> m_Noted = new Dictionary<IValueControl, object>();

    /// <summary>Notes the values of the controls not noted yet: a value the applet sets directly then wins over the kept one.</summary>
    private void NoteValues()
    {
      foreach (IValueControl control in All(this).OfType<IValueControl>())
        if (!m_Noted.ContainsKey(control)) m_Noted[control] = control.Value;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      ChildVisualApplet applet = Applet;
      if (applet == null) return;
      if (!string.Equals(VirtualPathUtility.ToAbsolute(applet.CurrentView), Request.Path, StringComparison.OrdinalIgnoreCase))
      {
        Response.Redirect(applet.CurrentView);
        return;
      }
      UseGridStates(applet);
      if (IsPostBack)
      {
        PostBack(applet);
        return;
      }
      bool loading = applet.ViewChanged;
      NoteValues();
      Host.Show();
      ShowContainers();
      UseGridStates(applet);
      KeepHidden(applet, loading);
      WriteValues(applet);
    }

    /// <summary>Notes the controls InitialLoad hid on this request; on a later request, hides them again.</summary>
    private void KeepHidden(ChildVisualApplet applet, bool loading)
    {
      if (loading) applet.HiddenControls.Clear();
      foreach (System.Web.UI.Control control in All(this).Where(c => c.ID != null))
        if (loading && !control.Visible) applet.HiddenControls.Add(control.ID);
        else if (applet.HiddenControls.Contains(control.ID)) control.Visible = false;
    }

    /// <summary>Gives each grid the state the host keeps for it; a bound grid without rows gets the bound table's.</summary>
    private void UseGridStates(ChildVisualApplet applet)
    {
      foreach (Grid grid in All(this).OfType<Grid>())
      {
        var state = applet.VContext.ControlValues[grid.ID] as GridState;
        if (state == null) applet.VContext.ControlValues[grid.ID] = state = new GridState();
        grid.UseState(state);
        if (!string.IsNullOrEmpty(grid.Bind) && state.Rows.Count == 0)
          grid.AddData(applet.ResolveBind(grid.Bind));
      }
    }

    /// <summary>Reads the posted values back, pushes bound ones into the components and runs the handler.</summary>
    private void PostBack(ChildVisualApplet applet)
    {
      applet.RequiredControls.Clear();
      applet.RequiredControls.UnionWith(All(this).OfType<EditBox>().Where(c => c.Required).Select(c => c.ID));
      foreach (IValueControl control in All(this).OfType<IValueControl>())
      {
        var web = (System.Web.UI.Control)control;
        if (control.IsReadOnlyValue || applet.DisabledControls.Contains(control.ID)) continue;
        control.Post(Request.Form[web.UniqueID]);
        applet.VContext.ControlValues[control.ID] = control.Value;
        if (!string.IsNullOrEmpty(control.Bind) && !PushBound(applet, control.Bind, control.Value))
          applet.SetValidationMessage(control.ID, "Invalid value");
      }
      foreach (Grid grid in All(this).OfType<Grid>())
        grid.Post(Request.Form);

      string target = Request.Form["__EVENTTARGET"];
      string answer = Request.Form["__msgbox"];
      Result res = Result.Success;
      if (answer != null)
        res = Host.Answer((CmdShowMessageBox.MessageBoxButton)Enum.Parse(typeof(CmdShowMessageBox.MessageBoxButton), answer));
      else
      {
        string method = null;
        object[] args = new object[0];
        foreach (System.Web.UI.Control c in All(this))
        {
          if (c is Button && Request.Form[c.UniqueID] != null) method = ((Button)c).Method;
          else if (c.UniqueID == target) method = (c as TextButton)?.Method ?? (c as Grid)?.Method ?? (c as DropDownBox)?.Method
            ?? (c as EditBox)?.Method ?? (c as CheckBox)?.Method;
          else if (c is Grid) method = ((Grid)c).PostedRowMethod(Request.Form, out args);
          if (method != null) break;
        }
        applet.VContext.SourceID = (target == null ? null : FindControl(target) as TextButton)?.SourceControl ?? target;
        if (method != null) res = Host.Run(method, args);
      }
      if (res.HasFailed && !Host.IsClosed && !Host.Applet.Messages.Contains(res.Message)) Host.Applet.Messages.Add(res.Message);
      Response.Redirect(Host.IsClosed ? "~/Start.aspx" : Host.Applet.CurrentView);
    }

    /// <summary>Sets a component's property at the end of a bound path; false if the value does not fit.</summary>
    private static bool PushBound(ChildVisualApplet applet, string bind, object value)
    {
      int dot = bind.LastIndexOf('.');
      object owner = dot < 0 ? null : applet.ResolveBind(bind.Substring(0, dot));
      if (owner == null) return true;
      var property = ChildVisualApplet.FindProperty(owner.GetType(), bind.Substring(dot + 1));
      if (property == null || !property.CanWrite) return true;
      try
      {
        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        object converted = type.IsEnum ? Enum.Parse(type, Convert.ToString(value))
          : Convert.ChangeType(value is string && (string)value == "" && type != typeof(string) ? Activator.CreateInstance(type) : value,
              type, System.Globalization.CultureInfo.CurrentCulture);
        property.SetValue(owner, converted, null);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>Writes control values and bound component values into the controls, and the messages above the form.</summary>
    private void WriteValues(ChildVisualApplet applet)
    {
      foreach (IValueControl control in All(this).OfType<IValueControl>().ToList())
      {
        object noted;
        bool set = applet.SetControls.Contains(control.ID);
        if (!string.IsNullOrEmpty(control.Bind) && !set) control.Value = applet.ResolveBind(control.Bind);
        else if (applet.VContext.ControlValues.ContainsKey(control.ID) && (set || m_Noted.TryGetValue(control, out noted) && Equals(noted, control.Value))) control.Value = applet.VContext.ControlValues[control.ID];
        applet.VContext.ControlValues[control.ID] = control.Value;
        string message;
        if (applet.ValidationMessages.TryGetValue(control.ID, out message))
          ((System.Web.UI.Control)control).Parent.Controls.AddAt(((System.Web.UI.Control)control).Parent.Controls.IndexOf((System.Web.UI.Control)control) + 1,
            new LiteralControl("<span class=\"validation\">" + HttpUtility.HtmlEncode(message) + "</span>"));
      }
      foreach (Grid grid in All(this).OfType<Grid>().ToList())
        foreach (var cell in applet.ValidationMessages.Where(v => v.Key.StartsWith(grid.ID + "!")))
          grid.Parent.Controls.AddAt(grid.Parent.Controls.IndexOf(grid) + 1,
            new LiteralControl("<span class=\"validation\">" + HttpUtility.HtmlEncode(cell.Value) + "</span>"));
      foreach (System.Web.UI.WebControls.WebControl control in All(this).OfType<System.Web.UI.WebControls.WebControl>())
        if (control.ID != null && applet.DisabledControls.Contains(control.ID)) control.Enabled = false;
      applet.ValidationMessages.Clear();
      applet.SetControls.Clear();

      var html = new StringBuilder();
      if (!string.IsNullOrEmpty(HeaderTitle)) html.Append("<h1>").Append(HttpUtility.HtmlEncode(HeaderTitle)).Append("</h1>");
      foreach (string message in Host.TakeMessages())
        html.Append("<p class=\"message\">").Append(HttpUtility.HtmlEncode(message)).Append("</p>");
      MessageBox box = applet.PendingMessageBox;
      if (box != null)
        foreach (var button in box.Buttons)
          html.AppendFormat("<input type=\"submit\" name=\"__msgbox\" value=\"{0}\" /> ", button);
      if (Form != null) Form.Controls.AddAt(0, new LiteralControl(html.ToString()));
    }
  }
}
