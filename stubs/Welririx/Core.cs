// Stand-in for the maker's Welririx framework (Welririx.Core): results, components, the component
// list, the server application and the current user. Only the members the Trade License code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;

namespace Welririx.Core
{
  public enum ResultSeverity { None, Information, Warning, Error }

  /// <summary>
  /// Outcome of an operation; NoDataFound counts as success and survives +=, a failure is kept.
  /// </summary>
  [Serializable]
  public class Result
  {
    public long Code { get; private set; }
    public ResultSeverity Severity { get; private set; }
    public string Message { get; private set; }

    public Result() { }
    public Result(long code, ResultSeverity severity, string message)
    {
      Code = code; Severity = severity; Message = message;
    }
    public Result(object source, long code, ResultSeverity severity, string message) : this(code, severity, message) { }

    public static Result Success { get { return new Result(); } }
    public static Result NoDataFound { get { return new Result(1, ResultSeverity.Information, "No data found"); } }
    public static Result Failure(string message) { return new Result(2, ResultSeverity.Error, message); }

    public bool IsSuccess { get { return Severity != ResultSeverity.Error; } }
    public bool HasFailed { get { return !IsSuccess; } }
    public bool IsNoDataFound { get { return Code == 1; } }

    public static Result operator +(Result left, Result right)
    {
      if (left == null) return right;
      if (right == null || left.HasFailed) return left;
      if (right.HasFailed || right.Code != 0 || right.Severity != ResultSeverity.None) return right;
      return left;
    }

    public Result Assert(string message)
    {
      return IsSuccess ? this : new Result(Code, Severity, message + ": " + Message);
    }

    public override string ToString() { return Message ?? "Success"; }
  }

  public interface IComponent
  {
    object PrimaryKey { get; set; }
  }

  /// <summary>
  /// Components kept by ID, in the order they were added.
  /// </summary>
  [Serializable]
  public class ComponentList : IEnumerable
  {
    private readonly List<DictionaryEntry> m_Items = new List<DictionaryEntry>();

    public ComponentList() { }
    public ComponentList(object user) { }

    public int Count { get { return m_Items.Count; } }

    public int Add(object component, string id)
    {
      Remove(null, id);
      m_Items.Add(new DictionaryEntry(id, component));
      return m_Items.Count;
    }

    public void Remove(object component, string id)
    {
      m_Items.RemoveAll(e => (string)e.Key == id || (component != null && e.Value == component));
    }

    public IComponent GetByID(string id)
    {
      foreach (DictionaryEntry e in m_Items)
        if ((string)e.Key == id) return e.Value as IComponent;
      return null;
    }

    public T GetById<T>(string id) { return (T)(object)GetByID(id); }

    public void Clear() { m_Items.Clear(); }

    public List<object> ToList() { return m_Items.Select(e => e.Value).ToList(); }

    public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
  }

  public class Context
  {
    public string InstanceId { get; set; } = Guid.NewGuid().ToString("N");
    public Welririx.Core.Security.User CurrentUser { get; set; }
  }

  public static class ServerApplication
  {
    public static Strings Strings { get; } = new Strings();
    public static ConfigContext ConfigContext { get; } = new ConfigContext();

    /// <summary>
    /// Creates a component or applet by its full class name from the loaded assemblies.
    /// </summary>
    public static IComponent NewComponent(string className, IComponent parent, object user)
    {
      return CreateInstance(className) as IComponent;
    }

    public static T NewComponent<T>(object user)
    {
      Type iface = typeof(T);
      foreach (Type t in Assemblies().SelectMany(Types))
        if (iface.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
          return (T)Activator.CreateInstance(t);
      return default(T);
    }

    public static object CreateInstance(string className)
    {
      foreach (var asm in Assemblies())
      {
        Type t = asm.GetType(className);
        if (t != null) return Activator.CreateInstance(t);
      }
      return null;
    }

    private static bool s_Loaded;

    /// <summary>The loaded assemblies, after loading those of the application's folders.</summary>
    private static IEnumerable<System.Reflection.Assembly> Assemblies()
    {
      if (!s_Loaded)
      {
        s_Loaded = true;
        foreach (string dir in new[] { AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath })
          if (dir != null && System.IO.Directory.Exists(dir))
            foreach (string dll in System.IO.Directory.GetFiles(dir, "Welririx*.dll"))
              try { System.Reflection.Assembly.Load(System.Reflection.AssemblyName.GetAssemblyName(dll)); }
              catch (Exception) { }
      }
      return AppDomain.CurrentDomain.GetAssemblies();
    }

    private static IEnumerable<Type> Types(System.Reflection.Assembly asm)
    {
      try { return asm.GetTypes(); }
      catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
    }

    public static DateTime GetDateNow() { return DateTime.Now; }

    public static void LogEntry(string source, Result result)
    {
      Console.Error.WriteLine(source + ": " + result);
    }
  }

  public static class Converter
  {
    public static string CastToString(object value) { return value == null || value is DBNull ? "" : Convert.ToString(value); }
    public static int CastToInt(object value)
    {
      int n;
      return int.TryParse(CastToString(value), out n) ? n : 0;
    }
  }

  public static class NullDefault
  {
    public const string StringDefault = "";
    public const decimal DecimalDefault = 0m;
  }
}

namespace Welririx.Core.Security
{
  /// <summary>
  /// The signed-in user: the server licences bought (none: this stands in for a licence server,
  /// which refuses) and the access rights granted.
  /// </summary>
  [Serializable]
  public class User
  {
    public string UserName { get; set; }
    public Employee Employee { get; set; } = new Employee();
    public HashSet<string> Rights { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public User UserInfo { get { return this; } }

    public bool HasPurchasedServerLicense(string license) { return false; }

    public bool HasAccess(params string[] path) { return HaveAccRight(string.Join("/", path)); }

    public bool HaveAccRight(string path) { return Rights.Contains(path); }
  }
}

namespace Welririx.Core
{
  /// <summary>
  /// The site's settings (appSettings), which a test may set for itself.
  /// </summary>
  public static class Settings
  {
    public static System.Collections.Specialized.NameValueCollection Values { get; } =
      new System.Collections.Specialized.NameValueCollection(System.Configuration.ConfigurationManager.AppSettings);

    public static string Get(string key) { return Values[key]; }

    /// <summary>A path from a setting, relative to the application's folder.</summary>
    public static string GetPath(string key)
    {
      string path = Get(key);
      return path == null ? null : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
    }
  }

  /// <summary>
  /// Strings shipped with the site: a file of lines "id=text", {0} for arguments.
  /// </summary>
  public class Strings
  {
    private Dictionary<string, string> m_Strings;

    public string Lookup(string id, params object[] args)
    {
      if (m_Strings == null)
      {
        var strings = new Dictionary<string, string>();
        string path = Settings.GetPath("StringsFile");
        if (path != null && System.IO.File.Exists(path))
          foreach (string line in System.IO.File.ReadAllLines(path))
          {
            int eq = line.IndexOf('=');
            if (eq > 0) strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
          }
        m_Strings = strings;
      }
      string text;
      if (!m_Strings.TryGetValue(id, out text)) return id;
      return args == null || args.Length == 0 ? text : string.Format(text, args);
    }

    public string LoadLocalString(string id, object owner) { return Lookup(id); }

    public Result LoadLocalString(ref string text, object owner, string id, params object[] args)
    {
      text = Lookup(id, args);
      return Result.Success;
    }

    public Result LoadStringFromResourceFile(ref string text, string id, string set, string[] args)
    {
      text = Lookup(id, args);
      return Result.Success;
    }
  }

  public class ConfigContext
  {
    public object GetConfig(string name)
    {
      return name == "CDR" ? new Welririx.Core.ConfigurationNew.Derived.CDR.CDRConfig() : null;
    }
  }
}

namespace Welririx.Core.ConfigurationNew.Derived.CDR
{
  /// <summary>
  /// The CDR approval switches, read from the settings.
  /// </summary>
  public class CDRConfig
  {
    private static bool Setting(string name)
    {
      return string.Equals(Settings.Get(name), "true", StringComparison.OrdinalIgnoreCase);
    }

    public bool PayWithEscrowRequiresApproval(object productFamily) { return Setting("PayWithEscrowRequiresApproval"); }
    public bool RefundOverpaymentsRequiresApproval(object productFamily) { return Setting("RefundOverpaymentsRequiresApproval"); }
    public bool RefundFeeRequiresApproval(object productFamily) { return Setting("RefundFeeRequiresApproval"); }
  }
}
