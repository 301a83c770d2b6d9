// Stand-in for the maker's Welririx framework (Welririx.UI.Web): the visual applet base and the host
// that runs it. The host keeps each applet's state and control values, opens and closes its views,
// message boxes and child applets, and calls the applet in the framework's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
  public delegate Result EventDelegate(params object[] info);

  /// <summary>
  /// A child applet shown inside a container of its parent's view.
  /// </summary>
  public class VisualDelegate
  {
    public string Bind { get; set; }
    public string Container { get; set; }
    public ChildVisualApplet Applet { get; set; }
  }

  public enum PageValidationMode { ServerOnly, ClientAndServer }

  /// <summary>
  /// The applet's request context: the current user, the session and the control values.
  /// </summary>
  public class VisualContext : Context
  {
    public Hashtable Session { get; set; } = new Hashtable();
    public string SourceID { get; set; }
    public Hashtable ControlValues { get; set; } = new Hashtable();
  }

  /// <summary>
  /// An open message box waiting for one of its buttons.
  /// </summary>
  public class MessageBox
  {
    public string Text { get; set; }
    public CmdShowMessageBox.MessageBoxButton[] Buttons { get; set; }
    public EventDelegate Callback { get; set; }
  }

  /// <summary>
  /// The page side of an applet: commands sent to the page take effect on the applet's view.
  /// </summary>
  public class AppletPage
  {
    private readonly ChildVisualApplet m_Applet;
    public AppletPage(ChildVisualApplet applet) { m_Applet = applet; }

    public Result AddCommand(PageCommand command)
    {
      command.Apply(m_Applet);
      return Result.Success;
    }
  }

  public abstract class ChildVisualApplet : IComponent
  {
    private readonly Hashtable m_State = new Hashtable();
    private readonly Stack<string> m_ModalViews = new Stack<string>();

    protected ChildVisualApplet()
    {
      CompList = new ComponentList();
      Page = new AppletPage(this);
    }

    #region Host side
    public object PrimaryKey { get; set; }
    public AppletHost Host { get; internal set; }
    public VisualContext VContext { get; internal set; } = new VisualContext();
    public string CurrentView { get; private set; }
    public bool ViewChanged { get; internal set; }
    public bool IsClosed { get; private set; }
    public object[] CloseResult { get; private set; }
    public List<string> Messages { get; } = new List<string>();
    public List<Exception> Errors { get; } = new List<Exception>();
    public MessageBox PendingMessageBox { get; internal set; }
    public Dictionary<string, string> ValidationMessages { get; } = new Dictionary<string, string>();
    public Dictionary<string, string> SwappedViews { get; } = new Dictionary<string, string>();
    public List<VisualDelegate> ContainerChildren { get; } = new List<VisualDelegate>();
    public HashSet<string> DisabledControls { get; } = new HashSet<string>();
    /// <summary>The controls the applet hid while loading its view, kept hidden on the later requests.</summary>
    public HashSet<string> HiddenControls { get; } = new HashSet<string>();
    public Dictionary<string, List<string>> RemovedItems { get; } = new Dictionary<string, List<string>>();
    internal EventDelegate CloseCallback { get; set; }

    /// <summary>The controls of the page being shown, where there is one.</summary>
    public System.Web.UI.Control ViewControl { get; set; }

    internal Result DoSetDefaultValues() { return SetDefaultValues(); }
    internal Result DoInitialLoad() { return InitialLoad(); }
    internal Result DoRetrieveStateSettings() { return RetrieveStateSettings(); }
    /// <summary>Hands each grid with edited rows to the applet, which saves the edits it accepts.</summary>
    internal Result DoUpdateGridRows()
    {
      Result res = Result.Success;
      foreach (GridState gs in VContext.ControlValues.Values.OfType<GridState>().Where(g => g.UpdatedRows.Count > 0).ToList())
        res += UpdateGridRows(gs);
      return res;
    }
    internal void DoSaveStateSettings(bool final)
    {
      SaveStateSettings(final);
      if (final) CleanUpStateSettings();
    }
    #endregion

    #region Framework surface
    protected ComponentList CompList { get; set; }
    public Context Context { get { return VContext; } }
    public User CurrentUser { get { return VContext.CurrentUser; } }
    public AppletPage Page { get; }
    public string PagePath { get { return "~/TradeLicense"; } }
    protected virtual string PageUrl { get { return null; } }
    public bool PerformToWindow { get; set; }
    public bool IsClean { get; set; }
    public PageValidationMode PageValidationMode { get; set; }
    public IEnumerable ChildDelegates { get { return ContainerChildren; } }

    protected virtual Result RetrieveStateSettings() { return Result.Success; }
    protected virtual void SaveStateSettings(bool final) { }
    protected virtual void CleanUpStateSettings() { m_State.Clear(); }
    protected virtual Result SetDefaultValues() { return Result.Success; }
    protected virtual Result InitialLoad()
    {
      Result res = Result.Success;
      foreach (VisualDelegate child in ContainerChildren)
        res += child.Applet.InitialLoad();
      return res;
    }
    public virtual Result InitView(object objKey) { return Result.Success; }
    protected virtual Result UpdateGridRows(GridState gs) { return Result.Success; }

    public void SaveStateValue(string key, object value) { m_State[key] = value; }
    public object GetStateValue(string key) { return m_State[key]; }
    public T GetStateValue<T>(string key) { return m_State[key] is T ? (T)m_State[key] : default(T); }
    public void ClearStateValue(string key) { m_State.Remove(key); }

    public IComponent NewComponent(string className, object user) { return ServerApplication.NewComponent(className, null, user); }
    public T NewComponent<T>() { return ServerApplication.NewComponent<T>(CurrentUser); }

    public string LoadLocalString(string id, params object[] args) { return ServerApplication.Strings.Lookup(id, args); }
    #endregion

    #region Views
    private void ShowView(string url)
    {
      CurrentView = url;
      ViewChanged = true;
      SwappedViews.Clear();
      ContainerChildren.Clear();
    }

    public Result OpenWindow(string url, int width, int height)
    {
      ShowView(url);
      return Result.Success;
    }

    public Result SetViewPage(string url)
    {
      ShowView(url);
      return Result.Success;
    }

    public Result OpenModalWindow(string url, int width, int height, string title)
    {
      if (CurrentView != null) m_ModalViews.Push(CurrentView);
      CurrentView = url;
      ViewChanged = true;
      return Result.Success;
    }

    public Result OpenModalPopupWindow(string url, int width, int height, string title)
    {
      return OpenModalWindow(url, width, height, title);
    }

    /// <summary>Closes the modal view, goes back to the view below and calls the method named.</summary>
    public Result CloseModalView(string method, params object[] args)
    {
      if (m_ModalViews.Count == 0) return CloseView(true, method);
      CurrentView = m_ModalViews.Pop();
      ViewChanged = true;
      return AppletHost.Invoke(this, method, args);
    }

    public Result CloseModalView(bool save, string action)
    {
      if (m_ModalViews.Count == 0) return CloseView(save, action);
      CurrentView = m_ModalViews.Pop();
      ViewChanged = true;
      return Result.Success;
    }

    public Result CloseView(bool save, params object[] result)
    {
      IsClosed = true;
      CloseResult = result;
      return Result.Success;
    }

    public Result SwapView(string container, string url)
    {
      SwappedViews[container] = url;
      ContainerChildren.RemoveAll(c => c.Container == container);
      (ViewControl as IAppletView)?.ShowContainers();
      return Result.Success;
    }

    /// <summary>Puts a child applet, bound to a path of this applet's components, into a container.</summary>
    public Result ChangeContainerChild(string container, object view, string appletClass, string bind, bool readOnly, params object[] args)
    {
      var child = ServerApplication.CreateInstance(appletClass) as ChildVisualApplet;
      if (child == null) return Result.Failure("No applet " + appletClass);
      child.VContext = VContext;
      child.Host = Host;
      child.BoundValue = () => ResolveBind(bind);
      SwappedViews.Remove(container);
      ContainerChildren.RemoveAll(c => c.Container == container);
      ContainerChildren.Add(new VisualDelegate { Bind = bind, Container = container, Applet = child });
      Result res = child.SetDefaultValues();
      res += child.InitView(ResolveBind(bind));
      (ViewControl as IAppletView)?.ShowContainers();
      return res;
    }

    /// <summary>The value bound to a child: a path through this applet's components.</summary>
    public Func<object> BoundValue { get; private set; }

    /// <summary>What a child applet without a view of its own shows in its container.</summary>
    public virtual string ViewText { get { return null; } }

    public object ResolveBind(string bind)
    {
      if (string.IsNullOrEmpty(bind)) return null;
      string[] parts = bind.Split('.');
      object value = CompList.GetByID(parts[0]);
      for (int i = 1; i < parts.Length && value != null; i++)
      {
        PropertyInfo p = FindProperty(value.GetType(), parts[i]);
        value = p == null ? null : p.GetValue(value, null);
      }
      return value;
    }

    public static PropertyInfo FindProperty(Type type, string name)
    {
      PropertyInfo p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
      if (p != null) return p;
      foreach (Type i in type.GetInterfaces())
        if ((p = i.GetProperty(name)) != null) return p;
      return null;
    }

    public Result CallChildApplet(string appletClass, EventDelegate onClose, params object[] args)
    {
      return Host == null ? Result.Failure("No host") : Host.StartChild(this, appletClass, onClose, args);
    }

    public Result CallChildApplet(VisualDelegate child, string method, params object[] args)
    {
      return AppletHost.Invoke(child.Applet, method, args);
    }

    public object GetDelegateProperty(VisualDelegate child, string name)
    {
      PropertyInfo p = child.Applet.GetType().GetProperty(name);
      return p == null ? null : p.GetValue(child.Applet, null);
    }

    public Result ValidateChildApplets() { return Result.Success; }

    public Result ToChildApplets()
    {
      Result res = Result.Success;
      foreach (VisualDelegate child in ContainerChildren)
        res += child.Applet.InitView(ResolveBind(child.Bind));
      return res;
    }

    public Result OpenGenericSearchWindow(EventDelegate onClose, bool single, bool modal, string component, string column)
    {
      return CallChildApplet("Welririx.UI.Web.Search.GenericSearchApplet", onClose, component, column);
    }
    #endregion

    #region Messages
    public Result OpenMessageBox(string text)
    {
      Messages.Add(text);
      return Result.Success;
    }

    public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type)
    {
      return OpenMessageBox(text);
    }

    public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons)
    {
      Messages.Add(text);
      // A Yes/No box offers both answers; the button given is its default
      if (type == CmdShowMessageBox.MessageBoxType.YesNo)
        buttons = new[] { CmdShowMessageBox.MessageBoxButton.Yes, CmdShowMessageBox.MessageBoxButton.No };
      PendingMessageBox = new MessageBox { Text = text, Callback = callback, Buttons = buttons };
      return Result.Success;
    }

    public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, string caption, string icon, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons)
    {
      return OpenMessageBox(text, type, callback, buttons);
    }

    public void OpenErrorBox(Exception ex)
    {
      Errors.Add(ex);
      Messages.Add(ex.Message);
    }

    public Result SetValidationMessage(string id, string message)
    {
      ValidationMessages[id] = message;
      return Result.Success;
    }
    #endregion

    #region Controls
    /// <summary>The controls the page requires a value for (its metadata; without a page, the caller's).</summary>
    public HashSet<string> RequiredControls { get; } = new HashSet<string>();

    /// <summary>Validates the page: each required control has a value.</summary>
    public bool ValidatePageControls()
    {
      bool valid = true;
      foreach (string id in RequiredControls)
        if (string.IsNullOrWhiteSpace(Convert.ToString(GetControlValue(id))))
        {
          SetValidationMessage(id, "A value is required");
          valid = false;
        }
      return valid;
    }

    public object GetControlValue(string id) { return VContext.ControlValues[id]; }

    public T GetControlValue<T>(string id) { return ConvertValue<T>(GetControlValue(id)); }

    public string GetDecoratedName(string id)
    {
      foreach (DictionaryEntry e in VContext.ControlValues)
        if (((string)e.Key).EndsWith(id)) return (string)e.Key;
      return id;
    }

    public object GetControlValueContaining(string id)
    {
      if (VContext.ControlValues.ContainsKey(id)) return VContext.ControlValues[id];
      foreach (DictionaryEntry e in VContext.ControlValues)
        if (((string)e.Key).Contains(id)) return e.Value;
      return null;
    }

    public T GetControlValueContaining<T>(string id) { return ConvertValue<T>(GetControlValueContaining(id)); }

    /// <summary>The controls the applet wrote a value on since the page last showed them: it wins over a bound value.</summary>
    public HashSet<string> SetControls { get; } = new HashSet<string>();

    public Result SetControlValue(string id, object value)
    {
      VContext.ControlValues[id] = value;
      SetControls.Add(id);
      return Result.Success;
    }

    public Result SetControlValueContaining(string id, object value)
    {
      return SetControlValue(GetDecoratedName(id), value);
    }

    public Result EnableControl(string id, bool enable)
    {
      if (enable) DisabledControls.Remove(id); else DisabledControls.Add(id);
      return Result.Success;
    }

    /// <summary>A control of the page shown; without a page, null.</summary>
    public System.Web.UI.Control FindControl(string id)
    {
      return ViewControl == null ? null : FindIn(ViewControl, id);
    }

    public T FindControl<T>(string id) where T : System.Web.UI.Control
    {
      return FindControl(id) as T;
    }

    private static System.Web.UI.Control FindIn(System.Web.UI.Control parent, string id)
    {
      if (parent.ID == id) return parent;
      foreach (System.Web.UI.Control c in parent.Controls)
      {
        var found = FindIn(c, id);
        if (found != null) return found;
      }
      return null;
    }

    /// <summary>Keeps the edits of the grids' edited rows: they are no longer pending.</summary>
    public Result SaveGridData()
    {
      foreach (GridState gs in VContext.ControlValues.Values.OfType<GridState>())
        foreach (GridState.GridRow row in gs.UpdatedRows) row.Updated = false;
      return Result.Success;
    }

    public static T ConvertValue<T>(object value)
    {
      if (value is T) return (T)value;
      if (value == null || (value is string && (string)value == "")) return default(T);
      Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
      if (t == typeof(bool) && value is string)
        return (T)(object)(((string)value).Equals("true", StringComparison.OrdinalIgnoreCase) || (string)value == "on");
      return (T)Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
    }
    #endregion
  }

  /// <summary>
  /// Runs applets in the framework's order: SetDefaultValues, InitView, InitialLoad when a view is
  /// shown, SaveStateSettings at the end of every request; a later request starts with
  /// RetrieveStateSettings, runs the handler, then InitialLoad if the view changed.
  /// </summary>
  public class AppletHost
  {
    private readonly Stack<ChildVisualApplet> m_Applets = new Stack<ChildVisualApplet>();

    public AppletHost(User user) { User = user; }

    public User User { get; }
    /// <summary>With a page, InitialLoad waits until the page shows the view (Show).</summary>
    public bool DeferInitialLoad { get; set; }
    public ChildVisualApplet Applet { get { return m_Applets.Count == 0 ? null : m_Applets.Peek(); } }
    public bool IsClosed { get { return m_Applets.Count == 0; } }
    public object[] LastCloseResult { get; private set; }

    /// <summary>Starts an applet on a key; without a page, the caller gives the control values.</summary>
    public Result Start(string appletClass, object key, Hashtable controls = null)
    {
      var applet = ServerApplication.CreateInstance(appletClass) as ChildVisualApplet;
      if (applet == null) return Result.Failure("No applet " + appletClass);
      applet.VContext.CurrentUser = User;
      if (controls != null) applet.VContext.ControlValues = controls;
      return Begin(applet, null, key);
    }

    private Result Begin(ChildVisualApplet applet, EventDelegate onClose, object key)
    {
      applet.Host = this;
      applet.CloseCallback = onClose;
      m_Applets.Push(applet);
      Result res = applet.DoSetDefaultValues();
      res += applet.InitView(key);
      return Finish(res);
    }

    internal Result StartChild(ChildVisualApplet parent, string appletClass, EventDelegate onClose, object[] args)
    {
      var child = ServerApplication.CreateInstance(appletClass) as ChildVisualApplet;
      if (child == null) return Result.Failure("No applet " + appletClass);
      child.VContext.CurrentUser = User;
      child.VContext.Session = parent.VContext.Session;
      parent.DoSaveStateSettings(false);
      child.Host = this;
      child.CloseCallback = onClose;
      m_Applets.Push(child);
      Result res = child.DoSetDefaultValues();
      res += child.InitView(args != null && args.Length == 1 ? args[0] : args);
      return res;
    }

    /// <summary>Runs the handler the user chose on the applet shown.</summary>
    public Result Run(string method, params object[] args)
    {
      ChildVisualApplet applet = Applet;
      Result res = applet.DoRetrieveStateSettings();
      res += applet.DoUpdateGridRows();
      res += Invoke(applet, method, args);
      return Finish(res);
    }

    /// <summary>Presses a button of the open message box.</summary>
    public Result Answer(CmdShowMessageBox.MessageBoxButton button)
    {
      ChildVisualApplet applet = Applet;
      MessageBox box = applet.PendingMessageBox;
      applet.PendingMessageBox = null;
      Result res = applet.DoRetrieveStateSettings();
      if (box != null && box.Callback != null) res += box.Callback(button);
      return Finish(res);
    }

    private Result Finish(Result res)
    {
      while (Applet != null && Applet.IsClosed)
      {
        ChildVisualApplet closed = m_Applets.Pop();
        closed.DoSaveStateSettings(true);
        m_ClosedMessages.AddRange(closed.Messages);
        LastCloseResult = closed.CloseResult;
        if (Applet != null && closed.CloseCallback != null)
        {
          Applet.DoRetrieveStateSettings();
          res += closed.CloseCallback(closed.CloseResult ?? new object[0]);
        }
      }
      ChildVisualApplet applet = Applet;
      if (applet == null) return res;
      if (applet.ViewChanged && !DeferInitialLoad)
      {
        applet.ViewChanged = false;
        res += applet.DoInitialLoad();
      }
      applet.DoSaveStateSettings(false);
      return res;
    }

    /// <summary>The page shows the applet's view: InitialLoad runs if the view is new.</summary>
    public Result Show()
    {
      ChildVisualApplet applet = Applet;
      if (applet == null || !applet.ViewChanged) return Result.Success;
      applet.ViewChanged = false;
      Result res = applet.DoRetrieveStateSettings();
      res += applet.DoInitialLoad();
      applet.DoSaveStateSettings(false);
      return res;
    }

    /// <summary>The messages of the applets run, once.</summary>
    public List<string> TakeMessages()
    {
      var messages = m_Applets.Reverse().SelectMany(a => a.Messages).ToList();
      foreach (ChildVisualApplet a in m_Applets) a.Messages.Clear();
      messages.AddRange(m_ClosedMessages);
      m_ClosedMessages.Clear();
      return messages;
    }

    private readonly List<string> m_ClosedMessages = new List<string>();

    /// <summary>Calls an applet method by name, with the arguments given.</summary>
    public static Result Invoke(object target, string method, params object[] args)
    {
      args = args ?? new object[0];
      MethodInfo m = null;
      for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
        m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
          .Where(x => x.Name == method)
          .OrderBy(x => x.GetParameters().Length == args.Length ? 0 : 1)
          .FirstOrDefault();
      if (m == null) return Result.Failure("No method " + method);
      ParameterInfo[] ps = m.GetParameters();
      object[] call;
      if (ps.Length == 1 && ps[0].ParameterType == typeof(object[]) && !(args.Length == 1 && args[0] is object[]))
        call = new object[] { args };
      else if (ps.Length == 0)
        call = new object[0];
      else
        call = ps.Select((p, i) => i < args.Length ? args[i] : (p.HasDefaultValue ? p.DefaultValue : null)).ToArray();
      try
      {
        return m.Invoke(target, call) as Result ?? Result.Success;
      }
      catch (TargetInvocationException ex)
      {
        var applet = target as ChildVisualApplet;
        if (applet != null) applet.OpenErrorBox(ex.InnerException);
        return Result.Failure(ex.InnerException.Message);
      }
    }
  }
}
