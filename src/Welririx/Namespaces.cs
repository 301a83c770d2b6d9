// Namespaces of the maker's framework and modules that the files of this module only name in a
// using directive: declared here, empty, so that those directives compile.
namespace Welririx.Acct { }
namespace Welririx.CDR.Building { }
namespace Welririx.CDR.ServerConstants { }
namespace Welririx.CDR.TradeLicense.Search { }
namespace Welririx.Core.Business { }
namespace Welririx.Core.Business.DAO { }
namespace Welririx.Core.Criteria { }
namespace Welririx.Core.DebugLog.Base { }
namespace Welririx.Core.Localization { }
namespace Welririx.Core.Logging { }
namespace Welririx.Core.Reporting { }
namespace Welririx.Core.SearchFramework { }
namespace Welririx.Core.Server { }
namespace Welririx.Core.Server.Exceptions { }
namespace Welririx.Core.Server.Locking { }
namespace Welririx.Core.Util { }
namespace Welririx.Search { }
namespace Welririx.Search.WebUI { }
namespace Welririx.UI.Web.Events { }
namespace Welririx.UI.Web.Reporting { }
namespace Welririx.UI.Web.Util { }
namespace Welririx.UI.Web.View { }
namespace Welririx.Utility { }
namespace Welririx.Web.StateSettings { }
