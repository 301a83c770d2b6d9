/*
 * Applet behind the Clear Deposit window. SetDefaultValues registers a trade license component and
 * a fee transaction component in CompList, and InitView loads the license for the given key and
 * opens TradeFeeClearDeposits.aspx. OnClearDeposits validates input and collects ApplicationFeeKey
 * values from the selected grid rows. It passes them, with the fee transaction, to the license
 * application's ClearDeposits and closes the view on success.
 */
using System;
using System.Collections;
using Welririx.Core.Security;
using Welririx.Core.Server;
using Welririx.Core;
using static Welririx.Core.ServerApplication;
using Welririx.UI.Web.Controls;
using Welririx.CDR;
using Welririx.Core.Util;
using Welririx.UI.Web;
using Welririx.Acct;
using System.Xml.Serialization;

namespace Welririx.CDR.TradeLicense
{
  public class TradeFeeClearDepositsApplet : ChildVisualApplet
  {
    #region Component Reference Strings
    /// <summary>
    /// SetDefaultValues registers the components under these IDs, and InitView and OnClearDeposits
    /// fetch them from CompList by the same IDs.
    /// </summary>
    const string m_Lic = "TradeLicense";
    const string m_Trans = "FeeTransaction";
    #endregion

    /// <summary>
    /// constructor
    /// </summary>
    public TradeFeeClearDepositsApplet()
    {
    }

    protected override void CleanUpStateSettings()
    {
      base.CleanUpStateSettings();
    }

    #region Applet Init

    protected override Result SetDefaultValues()
    {
      Result res = Result.Success;
      try
      {
        res = base.SetDefaultValues();
        // Clearing first leaves CompList holding only the license and fee transaction components
        // added below.
        if (CompList != null)
          CompList.Clear();
        CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Lic);
        CompList.Add(NewComponent("Welririx.CDR.FeeTransaction", Context.CurrentUser), m_Trans);        
      }
      catch (Exception ex)
      {
        OpenErrorBox(ex);
      }

      return res;
    }

    protected override Result InitialLoad()
    {
      Result res = Result.Success;
      res += base.InitialLoad();
      return res;
    }
    #endregion

    /// <summary>
    /// InitView
    /// </summary>
    public override Result InitView(object objKey)
    {
      Result res = Result.Success;
      
      try
      {
        // objKey must be a boxed int license key; a null or any other type throws, and the
        // exception is shown in the error box.
        int nKey = (int)objKey;
        ITradeLicense tradeLic = (ITradeLicense)CompList.GetByID(m_Lic);   
        tradeLic.TradeLicenseKey = nKey;
        
        res = tradeLic.LoadByKey();

        if (res.IsSuccess)
        {
          // The page opens only when LoadByKey succeeds; otherwise the failing result is returned.
          res = OpenWindow(PagePath + "/TradeFeeClearDeposits.aspx", 800, 636);
        }
      }
      catch (Exception ex)
      {
        OpenErrorBox(ex);
      }
      return res;
    }//InitView

    public Result OnClearDeposits()
    {
      Result res = Result.Success;

      res = ValidateChildApplets();
      // A successful result with Warning severity still stops here, so clearing needs a result
      // with no warning.
      if (res.IsSuccess && res.Severity != ResultSeverity.Warning)
      {
        ITradeLicense TLComp = (ITradeLicense)CompList.GetByID(m_Lic);
        IFeeTransaction FTComp = (IFeeTransaction)CompList.GetByID(m_Trans);

        if (ValidatePageControls() && TLComp != null)
        {
          ArrayList SelectedFees = new ArrayList();
          if (SelectedFees != null)
          {
            res = GetSelectedFees(SelectedFees);
            // This stops when GetSelectedFees reported no selection with the NoDataFound code, and
            // that result is returned to the caller.
            if (res.IsSuccess && res.Code != Result.NoDataFound.Code)
            {
              res = TLComp.Application.ClearDeposits(SelectedFees, FTComp);
              if (res.IsSuccess)
              {
                res = CloseView(true);
              }
            }
          }
        }
      }
      return res;
    }//OnClearDeposits

    /// <summary>
    ///  Gets the application fee keys of the deposits selected in the deposit grid
    /// </summary>
    /// <param name="SelectedFeesList">Arraylist to store the ApplFeeKeys</param>
    private Result GetSelectedFees(ArrayList SelectedFeesList)
    {
      Result res = Result.Success;
      
      // This must match the grid ID on TradeFeeClearDeposits.aspx.
      string controlID = "gDepositAccts";
      if (controlID != null)
      {
        GridState gs = GetControlValue(controlID) as GridState;
        if (gs != null)
        {          
          // With no selection, the list is left untouched and a message box tells the user.
          if (gs.SelectedRows.Count > 0)
          {
            SelectedFeesList.Clear();

            foreach (GridState.GridRow row in gs.SelectedRows)
            {
              foreach (GridState.GridCell cell in row.Cells)
              {
                // Each selected row adds the value of its cell bound to ApplicationFeeKey, so
                // selecting rows with keys 12 and 30 yields [12, 30]. int.Parse throws if a value
                // is not an integer string.
                if (cell.Column.ID != null && cell.Column.Bind.CompareTo("ApplicationFeeKey") == 0)
                {
                  int aAppFeeKey = int.Parse(cell.Value.ToString());
                  SelectedFeesList.Add(aAppFeeKey);
                }
              }//foreach
            }
          }//if
          else
          {
            OpenMessageBox("There are no selected deposits");
            res = Result.NoDataFound;
          }
        }//if
      }
      return res;
    }
  }
  
}
