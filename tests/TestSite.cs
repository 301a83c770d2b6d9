using System.Collections;
using System.Linq;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TradeLicense.Tests
{
    /// <summary>
    /// The seed data read afresh, the clerk signed in, and applets run through the host as the site runs them.
    /// </summary>
    public abstract class TestSite
    {
        protected readonly AppletHost Host;
        protected readonly Hashtable Controls = new Hashtable();

        /// <summary>
        /// The seed file is reloaded for each test, so every test starts from the same data.
        /// Settings and DataStore are shared, which is why parallel runs are turned off for the
        /// assembly.
        /// </summary>
        protected TestSite()
        {
            Settings.Values["DataFile"] = "App_Data/TradeLicense.xml";
            Settings.Values["StringsFile"] = "App_Data/Strings.txt";
            DataStore.Load(Settings.GetPath("DataFile"));
            Host = new AppletHost(AccessUser.SignIn("clerk"));
        }

        protected ChildVisualApplet Applet { get { return Host.Applet; } }

        /// <summary>Starts an applet on a licence, with an empty grid state for each grid named.</summary>
        protected void Start(string applet, object key, params string[] grids)
        {
            foreach (string grid in grids)
                Controls[grid] = new GridState();
            // Applets are named without their namespace, which is added here.
            Assert.True(Host.Start("Welririx.CDR.TradeLicense." + applet, key, Controls).IsSuccess);
        }

        protected GridState Grid(string id) { return (GridState)Controls[id]; }

        /// <summary>
        /// Keys come back in grid row order, which the asserts compare against.
        /// </summary>
        protected static object[] Keys(GridState grid) { return grid.Rows.Select(r => r.Key).ToArray(); }

        protected static void Select(GridState grid, params object[] keys)
        {
            foreach (object key in keys)
                grid.SelectRowByKey(key, true);
        }

        protected static decimal Owed(int feeKey) { return Fee.Balance(DataStore.Find("ApplicationFee", feeKey)); }
    }
}
