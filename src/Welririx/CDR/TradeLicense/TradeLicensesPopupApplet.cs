/*
 * Opens a popup listing every trade licence with its number, key and licensee name, and closes
 * with the grid state so the caller can read the chosen row.
 */
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// Lists the trade licences and closes with the grid, its chosen row selected; the row's key is the licence number.
    /// </summary>
    public class TradeLicensesPopupApplet : ChildVisualApplet
    {
        const string m_Grid = "gTradeLicenses";

        public override Result InitView(object objKey)
        {
            return OpenWindow(PagePath + "/TradeLicensesPopup.aspx", 600, 400);
        }

        protected override Result InitialLoad()
        {
            Result result = base.InitialLoad();
            DataTable table = new DataTable("TradeLicense");
            table.Columns.Add("TradeLicense.LicenseNumber", typeof(string));
            table.Columns.Add("TradeLicense.TradeLicenseKey", typeof(int));
            table.Columns.Add("TradeLicense.Licensee", typeof(string));
            // Each licence is loaded by key and every load result is added to the returned result;
            // the row is added whether or not the load succeeded.
            foreach (DataRow row in DataStore.Table("TradeLicense").Rows)
            {
                TradeLicense license = new TradeLicense { TradeLicenseKey = (int)row["TradeLicenseKey"] };
                result += license.LoadByKey();
                // The licensee column joins first and last name with one space, so "A" and "B"
                // give "A B".
                table.Rows.Add(license.LicenseNumber, license.TradeLicenseKey, license.Licensee.Identity.FirstName + " " + license.Licensee.Identity.LastName);
            }
            // An existing grid state is reused and the new rows are appended to it; otherwise a
            // fresh one is made, and it is stored back after the data is added.
            GridState state = GetControlValue(m_Grid) as GridState ?? new GridState();
            state.AddData(table);
            return result + SetControlValue(m_Grid, state);
        }

        public Result OnTradeLicenseSelect()
        {
            return CloseView(true, GetControlValue(m_Grid));
        }

        public Result OnTradeLicensesCancel()
        {
            return CloseView(true);
        }
    }
}
