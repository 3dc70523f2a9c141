/*
 * Handles printing and delivery marking of lab results on this page, along with row formatting for
 * the RptDetails repeater and a page method that calls a patient. Two ViewState entries drive
 * every selection loop: the header DataTable in "HeaderTable" and the count in "TotalCount". For
 * each header row i and column j, the handlers look up a checkbox named like "chkTest_j_i" and its
 * matching hidden fields inside the tblItem table under plhtests. Selected rows are copied into a
 * DataTable kept in Session["PrintData"], and print status is updated through LabResultBLL before
 * the preview script or Resultprinting runs. Exceptions are logged through _genFn.AddToLogFile,
 * and user feedback is sent as script strings through _genFn.RunScript.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using Cylaza.Mediware.CAS.Core;
using Cylaza.Mediware.CAS.Domain;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;


public partial class LR_ResultPrintHome : System.Web.UI.Page
{
    /// <summary>
    /// Prepares the print dialog by checking that a header table exists and filling the patient
    /// labels from it. Only the first header row supplies the patient name, patient number and bill
    /// number.
    /// </summary>
    protected void btnTempPrint_ServerClick(object sender, EventArgs e)
    {
        try
        {

            // The header table comes from ViewState, so it is only present on a postback after
            // another handler has stored it.
            DataTable dtHeadData = (DataTable)this.ViewState["HeaderTable"];
            // A missing table and an empty table get the same warning, and both re-show the
            // select-all checkbox of RptDetails through client script.
            if (Information.IsNothing(dtHeadData))
            {

                _genFn.RunScript(this, "ShowError('Warning','No data selected for print ');", true);
                _genFn.RunScript(this, "$('#ContentPlaceHolder1_RptDetails_chkAll').show();", true);
                return;

            }
            else if (dtHeadData.Rows.Count <= 0)
            {

                _genFn.RunScript(this, "ShowError('Warning','No data selected for print ');", true);
                _genFn.RunScript(this, "$('#ContentPlaceHolder1_RptDetails_chkAll').show();", true);
                return;

            }

            Table tblItem = new Table();
            tblItem = (Table)plhtests.FindControl("tblMasterItems");
           

            lblPtName.InnerText = Conversions.ToString(dtHeadData.Rows[0]["PTC_NAME"]);
           // PT_NO may be DBNull, in which case the label shows an empty string instead of a
           // conversion of DBNull.
           lblPtNo.InnerText = Conversions.ToString(Interaction.IIf(Information.IsDBNull(dtHeadData.Rows[0]["PT_NO"]), "", dtHeadData.Rows[0]["PT_NO"]));
            lblBillNo.InnerText = Conversions.ToString(dtHeadData.Rows[0]["BM_NO"]);
            // The delivered-by label shows the session user name, while the delivery save records
            // Session["UserCode"] instead.
            lblDeliverdBy.InnerText = Conversions.ToString(Session["UserName"]);

            // SetDialog runs only after every label is filled, so the dialog never opens with
            // values from an earlier request.
            _genFn.RunScript(this, "SetDialog();", true);

        }
        catch (Exception ex)
        {


            // Any failure, such as a missing column in the header row, is logged with the method
            // name and raw URL, and the user sees a generic print error.
            _genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            _genFn.RunScript(this, "ShowError('Error','Error on printing ');", true);


        }


    }

    /// <summary>
    /// Calls Resultprinting with 'D'. It skips the selection loop and does no delivery or
    /// print-status update beforehand.
    /// </summary>
    protected void BtnTempPrinting_ServerClick(object sender, EventArgs e)
    {

        Resultprinting('D');


    }

    /// <summary>
    /// Records delivery of every checked, non-"N" result and marks those results as printed. It
    /// then closes the delivery dialog and calls Resultprinting('Y'). Printing happens only when
    /// both updates succeed.
    /// </summary>
    protected void btnSaveResultDelivery_ServerClick(object sender, EventArgs e)
    {
        try
        {
            Table tblItem = new Table();
            // SetDialog runs before validation, so the dialog stays open when the delivered-to
            // check below fails.
            _genFn.RunScript(this, "SetDialog()", true);

            // Delivered-to is required after trimming, so input made only of spaces is rejected.
            if (txtDeliveredTo.Value.Trim().Length <= 0)
            {
                _genFn.RunScript(this, "ShowError('Warning','Please enter delivered to.');", true);
                txtDeliveredTo.Focus();
                return;
            }
            // dtPrint holds the same selection as resultDelivery, but with the extra BmNo, REPTYPE
            // and SMC_SLNO columns that printing reads from Session.
            DataTable dtPrint = new DataTable();
            dtPrint.Columns.Add("BmcSlno");
            dtPrint.Columns.Add("BmcCnt");
            dtPrint.Columns.Add("BmNo");
            dtPrint.Columns.Add("PdCode");
            dtPrint.Columns.Add("PdSubCode");
            dtPrint.Columns.Add("REPTYPE");
            dtPrint.Columns.Add("PGCODE");
            dtPrint.Columns.Add("SMC_SLNO");

            LabResultBLL objResult = new LabResultBLL();

            List<ResultDelivery> resultDelivery = new List<ResultDelivery>();
            ReadyToDeliverResults objResultDelivery = new ReadyToDeliverResults();

            bool blnSave = false;
            tblItem = (Table)plhtests.FindControl("tblItem");
            DataTable dtHeadData = (DataTable)this.ViewState["HeaderTable"];
            if (Information.IsNothing(dtHeadData))
            {

                _genFn.RunScript(this, "ShowError('Warning','No data selected for print ');", true);
                _genFn.RunScript(this, "$('#ContentPlaceHolder1_RptDetails_chkAll').show();", true);
                return;

            }
            // TotalCount is read with Val and rounded in the loop below. Round uses banker's
            // rounding, so a stored 2.5 gives columns 1 and 2.
            double dblTotalCount = Conversion.Val(this.ViewState["TotalCount"]);
            // i is the zero-based header row and j is the one-based column. With 2 header rows and
            // TotalCount 3, ids run from "chkTest_1_0" to "chkTest_3_1".
            for (int i = 0; i <= dtHeadData.Rows.Count - 1; i++)
            {
                for (int j = 1; j <= System.Math.Round(dblTotalCount); j++)
                {
                    HtmlInputCheckBox chkresult = new HtmlInputCheckBox();
                    chkresult = (HtmlInputCheckBox)tblItem.FindControl("chkTest_" + j + "_" + i);
                    HtmlInputHidden hidResultStatus = new HtmlInputHidden();
                    hidResultStatus = (HtmlInputHidden)tblItem.FindControl("hidresstat_" + j + "_" + i);
                    // Cells without a checkbox or a status field are skipped, so gaps in the grid
                    // are allowed.
                    if ((Information.IsNothing(chkresult) == false) & (Information.IsNothing(hidResultStatus) == false))
                    {
                        // The comparison is case-sensitive, so only an exact "N" status excludes a
                        // checked result. A lower-case "n" would still be delivered.
                        if (chkresult.Checked == true && String.Compare(hidResultStatus.Value, "N", false) != 0)
                        {
                            ResultDelivery objResultDeliveryItems = new ResultDelivery();

                            // Every hidden field for a checked cell must exist. A missing one
                            // throws here, and the whole save ends in the catch block before
                            // anything is stored.
                            objResultDeliveryItems.BMCSlno = ((HtmlInputHidden)tblItem.FindControl("hidbmcslno_" + j + "_" + i)).Value;
                            objResultDeliveryItems.BMCcnt = ((HtmlInputHidden)tblItem.FindControl("hidbmccnt_" + j + "_" + i)).Value;
                            objResultDeliveryItems.PGcode = ((HtmlInputHidden)tblItem.FindControl("hidpgcode_" + j + "_" + i)).Value;
                            objResultDeliveryItems.PDcodeSub = ((HtmlInputHidden)tblItem.FindControl("hidpdsubcode_" + j + "_" + i)).Value;
                            objResultDeliveryItems.PDcode = ((HtmlInputHidden)tblItem.FindControl("hidpdcode_" + j + "_" + i)).Value;
                            objResultDeliveryItems.DeliveredBy = Conversions.ToString(Session["UserCode"]);
                            objResultDeliveryItems.DeliveredTo = txtDeliveredTo.Value.Trim();
                            // Each item takes its own DateTime.Now, so items saved in one click
                            // can carry slightly different times.
                            DateTime Dts = DateTime.Now;
                            objResultDeliveryItems.DeliveredTime = Dts;
                            objResultDeliveryItems.TSCtransmode = "I";
                            objResultDeliveryItems.TSCtype = "LAB";

                            resultDelivery.Add(objResultDeliveryItems);
                            // The print row repeats the lookups for the shared fields so that
                            // dtPrint and resultDelivery stay row-for-row aligned.
                            DataRow dr = dtPrint.NewRow();
                            dr["BmcSlno"] = ((HtmlInputHidden)tblItem.FindControl("hidbmcslno_" + j + "_" + i)).Value;
                            dr["BmcCnt"] = ((HtmlInputHidden)tblItem.FindControl("hidbmccnt_" + j + "_" + i)).Value;
                            dr["BmNo"] = ((HtmlInputHidden)tblItem.FindControl("hidbmno_" + j + "_" + i)).Value;
                            dr["PdCode"] = ((HtmlInputHidden)tblItem.FindControl("hidpdcode_" + j + "_" + i)).Value;
                            dr["PdSubCode"] = ((HtmlInputHidden)tblItem.FindControl("hidpdsubcode_" + j + "_" + i)).Value;
                            dr["REPTYPE"] = ((HtmlInputHidden)tblItem.FindControl("hidreptype_" + j + "_" + i)).Value;
                            dr["PGCODE"] = ((HtmlInputHidden)tblItem.FindControl("hidpgcode_" + j + "_" + i)).Value;
                            dr["SMC_SLNO"] = ((HtmlInputHidden)tblItem.FindControl("hidSmcslno_" + j + "_" + i)).Value;
                            dtPrint.Rows.Add(dr);


                        }
                    }
                }
            }

            objResultDelivery.ListItems = resultDelivery;

            // This runs even when nothing was selected, in which case the list is empty. Session
            // and print status change only when it returns true.
            blnSave = objResult.UpdateResultDeliveryStatus(objResultDelivery, 'Y', 'N');

            if (blnSave)
            {
                // Session["PrintData"] is replaced even when dtPrint is empty, but print status is
                // updated and printing starts only when rows exist.
                Session["PrintData"] = dtPrint;
                if (dtPrint.Rows.Count > 0)
                {
                    DataView dtV = new DataView(dtPrint);
                    // ToTable with distinct set to true collapses rows that share BmcSlno, BmcCnt,
                    // PdCode and PdSubCode. For example, two rows differing only in REPTYPE are
                    // sent as one.
                    DataTable dtSentdata = dtV.ToTable(true, new string[] { "BmcSlno", "BmcCnt", "PdCode", "PdSubCode" });
                    object objResult1 = null;

                    objResult1 = new LabResultBLL().UpdatePrintStatus(dtSentdata, "Y");
                    // The result is object-typed, so only a bool true continues to printing. The
                    // failure message appears only when a non-bool value comes back.
                    if (objResult1 is bool)
                    {
                        if (Conversions.ToBoolean(objResult1))
                        {
                            _genFn.RunScript(this, " $('#DivReportDelivery').dialog('close');", true);
                            txtDeliveredTo.Value = "";
                            Resultprinting('Y');
                        }
                    }
                    else
                    {
                        _genFn.RunScript(this, "ShowError('Error','Failed to update print status on printing ');", true);
                    }
                }
            }
            else
            {
                _genFn.RunScript(this, "ShowError('Error','Error on result delivery marking on printing ');", true);
            }


        }
        catch (Exception ex)
        {

            _genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
            _genFn.RunScript(this, "ShowError('Error','Something wrong happens ');", true);

        }

    }





    /// <summary>
    /// Builds the combined print selection, marks it as printed, and opens ResultPrintPreview.aspx
    /// through the PrintPreview script. Unlike the delivery save, it records no delivery and also
    /// carries PTNO per row.
    /// </summary>
    protected void btnCombiendPrint_ServerClick(object sender, EventArgs e)
    {
        DataRow dr;
        string mode = "";

        try
        {

            Table tblItem = new Table();
            tblItem = (Table)plhtests.FindControl("tblItem");
            DataTable dtData = new DataTable();
            dtData.Columns.Add("BmcSlno");
            dtData.Columns.Add("BmcCnt");
            dtData.Columns.Add("BmNo");
            dtData.Columns.Add("PdCode");
            dtData.Columns.Add("PdSubCode");
            dtData.Columns.Add("REPTYPE");
            dtData.Columns.Add("PGCODE");
            dtData.Columns.Add("PTNO");
            dtData.Columns.Add("SMC_SLNO");
            DataTable dtHeadData = (DataTable)this.ViewState["HeaderTable"];
            if (Information.IsNothing(dtHeadData))
            {
                _genFn.RunScript(this, "ShowError('Warning','No selection found');", false);
                return;
            }
            // The selection loop matches the delivery handler: the same control ids, the same
            // one-based j and zero-based i, and the same case-sensitive "N" exclusion.
            double dblTotalCount = Conversion.Val(this.ViewState["TotalCount"]);
            for (int i = 0; i <= dtHeadData.Rows.Count - 1; i++)
            {

                for (int j = 1; j <= System.Math.Round(dblTotalCount); j++)
                {
                    HtmlInputCheckBox chkresult = new HtmlInputCheckBox();
                    chkresult = (HtmlInputCheckBox)tblItem.FindControl("chkTest_" + j + "_" + i);
                    HtmlInputHidden hidResultStatus = new HtmlInputHidden();
                    hidResultStatus = (HtmlInputHidden)tblItem.FindControl("hidresstat_" + j + "_" + i);
                    if ((Information.IsNothing(chkresult) == false) & (Information.IsNothing(hidResultStatus) == false))
                    {
                        // The non-short-circuit & is harmless here, because hidResultStatus was
                        // already checked for null above.
                        if ((chkresult.Checked == true) & !(String.Compare(hidResultStatus.Value, "N", false) == 0))
                        {
                            dr = dtData.NewRow();
                            dr["BmcSlno"] = ((HtmlInputHidden)tblItem.FindControl("hidbmcslno_" + j + "_" + i)).Value;
                            dr["BmcCnt"] = ((HtmlInputHidden)tblItem.FindControl("hidbmccnt_" + j + "_" + i)).Value;
                            dr["BmNo"] = ((HtmlInputHidden)tblItem.FindControl("hidbmno_" + j + "_" + i)).Value;
                            dr["PdCode"] = ((HtmlInputHidden)tblItem.FindControl("hidpdcode_" + j + "_" + i)).Value;
                            dr["PdSubCode"] = ((HtmlInputHidden)tblItem.FindControl("hidpdsubcode_" + j + "_" + i)).Value;
                            dr["REPTYPE"] = ((HtmlInputHidden)tblItem.FindControl("hidreptype_" + j + "_" + i)).Value;
                            dr["PGCODE"] = ((HtmlInputHidden)tblItem.FindControl("hidpgcode_" + j + "_" + i)).Value;
                            dr["PTNO"] = ((HtmlInputHidden)tblItem.FindControl("hidptno_" + j + "_" + i)).Value;
                            dr["SMC_SLNO"] = ((HtmlInputHidden)tblItem.FindControl("hidSmcslno_" + j + "_" + i)).Value;
                            dtData.Rows.Add(dr);
                        }
                    }
                }

            }

            string strURl = "";



            // The landscape checkbox maps to Mode=L and everything else to Mode=P.
            if (this.chkLandscape.Checked == true)
                mode = "L";
            else
                mode = "P";
            // Example: with landscape checked and NABL unchecked, the URL is
            // "ResultPrintPreview.aspx?Page=CombinedPrint&PrintStat=Y&FromPrint=Y&Mode=L&NABL=0".
            strURl = "ResultPrintPreview.aspx?Page=CombinedPrint&PrintStat=Y&FromPrint=Y&Mode=" + mode;

            if (this.chkNABL.Checked)
            {
                strURl += "&NABL=1";
            }
            else
            {
                strURl += "&NABL=0";
            }


            // The preview page is given only query flags, so the selected rows reach it through
            // Session["PrintData"], which must be set before PrintPreview runs.
            Session["PrintData"] = dtData;
            if (dtData.Rows.Count > 0)
            {
                DataView dtV = new DataView(dtData);
                // Distinct rows over the four key columns go to UpdatePrintStatus, so duplicates
                // that differ only in PTNO or REPTYPE are updated once.
                DataTable dtSentdata = dtV.ToTable(true, new string[] { "BmcSlno", "BmcCnt", "PdCode", "PdSubCode" });
                object objResult = null;
                LabResultBLL objResulta = new LabResultBLL();
                objResult = objResulta.UpdatePrintStatus(dtSentdata, "Y");

                if (objResult is bool)
                {
                    if (Conversions.ToBoolean(objResult))
                    {
                        // The date text boxes are parsed as dd/MM/yyyy into the FromDate and
                        // ToDate fields by reference, just before the preview opens.
                        _genFn.ConvertToDate(txtFdate.Value, ref FromDate, "dd/MM/yyyy");
                        _genFn.ConvertToDate(txtTdate.Value, ref ToDate, "dd/MM/yyyy");
                        _genFn.RunScript(this, "PrintPreview('" + strURl + "');", true);
                    }
                }
            }
        }
        catch (Exception ex)
        {

            // This catch only logs the error, so the user sees no error message from this handler.
            _genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");

        }
    }

    /// <summary>
    /// Hides selection and call-patient cells in RptDetails according to _SinglePagePrint and
    /// hidCallPatientReq. Header and data items are handled separately because they hold different
    /// cell ids.
    /// </summary>
    protected void RptDetails_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {

            if (e.Item.ItemType == ListItemType.Header)
            {
                // When _SinglePagePrint is 1, the selection header cell is hidden to match the
                // hidden data cell below.
                if (_SinglePagePrint == 1)
                {
                    HtmlTableCell it = new HtmlTableCell();
                    it = (HtmlTableCell)e.Item.FindControl("tdselhead");
                    it.Style.Add("display", "none");
                }


                // The exact value "N" in hidCallPatientReq hides the call-patient column. Any
                // other value leaves it visible.
                if (String.Compare(hidCallPatientReq.Value, "N", false) == 0)
                {

                    HtmlTableCell it = new HtmlTableCell();
                    it = (HtmlTableCell)e.Item.FindControl("TdCallPatientHeader");
                    it.Style.Add("display", "none");

                }

            }

            // Footer and separator items are skipped, because only item and alternating item
            // templates contain tddata, trdata and tdItemBtn.
            if (e.Item.ItemType == ListItemType.Item | e.Item.ItemType == ListItemType.AlternatingItem)
            {


                if (_SinglePagePrint == 1)
                {
                    HtmlTableCell HeaderData = new HtmlTableCell();
                    HeaderData = (HtmlTableCell)e.Item.FindControl("tddata");
                    HeaderData.Style.Add("display", "none");


                    // In single-page mode the whole row gets a client ClickTr handler in place of
                    // the hidden selection cell.
                    HtmlTableRow HeaderDataTR = new HtmlTableRow();
                    HeaderDataTR = (HtmlTableRow)e.Item.FindControl("trdata");
                    HeaderDataTR.Attributes.Add("onclick", "ClickTr(this);");


                }
                // If an expected cell id is missing from a template, Style access throws, and the
                // catch logs it without stopping the data binding.
                if (String.Compare(hidCallPatientReq.Value, "N", false) == 0)
                {
                    HtmlTableCell it = new HtmlTableCell();
                    it = (HtmlTableCell)e.Item.FindControl("tdItemBtn");
                    it.Style.Add("display", "none");
                }


            }

        }
        catch (Exception ex)
        {

            _genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");

        }


    }


    /// <summary>
    /// Page method callable from client script. It returns "E" when there is no session user, "NO"
    /// when no room is configured for the session HoCode, and "S" or "F" for the save outcome.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string CallPatient(string Ptid, string Billslno)
    {
        string Status = "";
        try
        {

            // The session check comes first, so an expired session returns "E" without touching
            // the database.
            if (Information.IsNothing(HttpContext.Current.Session["UserCode"])) { Status = "E"; return Status; }
            string UserCode = Conversions.ToString(HttpContext.Current.Session["UserCode"]);
            string Hocode = Conversions.ToString(HttpContext.Current.Session["HoCode"]);

            DataTable dtRooms = new LabResultBLL().GetRoomsforlabResult(Hocode);
            // An empty room table returns "NO" before TRN_SLNO is read, which keeps Rows[0] below
            // in range.
            if (dtRooms.Rows.Count <= 0) { Status = "NO"; return Status; }


            // Only the first returned room is used. Its TRN_SLNO is passed on as a string.
            object TrnSlNo = dtRooms.Rows[0]["TRN_SLNO"];


            bool flag = new LabResultBLL().TV_SavePatient(Ptid, Billslno, Conversions.ToString(TrnSlNo));
            if (flag)
            {
                Status = "S"; return Status;
            }
            else
            {
                Status = "F"; return Status;
            }
        }
        catch (Exception)
        {
            // Any exception, including a missing HoCode conversion or a save error, is reported to
            // the caller as "F" without logging.
            Status = "F";
        }
        return Status;
    }



}
