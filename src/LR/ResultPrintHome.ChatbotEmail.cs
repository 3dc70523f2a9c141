/*
 * Two button handlers send lab results for the patient rows ticked in the RptDetails repeater: one
 * sends them to a chatbot service, the other prepares an email send in the browser. Both start the
 * same way. They take the patient numbers from hidnPtNo, check them with
 * PatientBLL.GetPatientById, and then go through the repeater rows. The chatbot handler sends one
 * GET request per selected bill. The email handler collects lab rows into a table, stores it in
 * Session["PrintData"], checks the email addresses and emits a client-side SentEmail call for each
 * patient. All feedback reaches the user through scripts registered with _genFn.RunScript.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Reflection;
using Cylaza.Mediware.CAS.Domain;
using System.Data.Common;
using System.Net.Security;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

public partial class LR_ResultPrintHome : System.Web.UI.Page
{
  
    /// <summary>
    /// Builds one chatbot request per selected bill. A repeater row counts as selected when its
    /// checkbox is ticked, or when its bill serial number equals hidBmcSlnoCommon. Any exception is
    /// logged and shown as a generic chatbot error.
    /// </summary>
    protected void btnChatbotSend_ServerClick(object sender, EventArgs e)
    {
        BillingBLL objBLL;
        string sHospCode;
        string url = "";
        string sPatientNo;
        string sMobileNo;
        string sReceiverName;

        DataTable dtSetup;


        string sbaseURL = "";
        string sSendLabResultURL = "";
        string sResu = "";
       

        try
        {
            // Single quotes are removed before commas are rewritten. For example, an input of
            // 12,34 becomes 12','34 after the comma rewrite, and no stray quote can remain inside
            // the list.
            this.hidnPtNo.Value = this.hidnPtNo.Value.Replace("'", "");
            sPatientNo = hidnPtNo.Value.Trim().Replace(",", "','");
            string sBmcSlno = "";
           
            objBLL = new BillingBLL();
            sMobileNo = "";
            sReceiverName = "";
            sHospCode = "";
            string sPgCode = "";

            string sPdCode = "";
            string sSlNo = "";
            string sNablFlg = "";


            // An empty patient field skips all lookups and shows the not-found warning at the end.
            if (sPatientNo.ToString().Trim().Length > 0)
            {
                StringBuilder sb = new StringBuilder();

             
                PatientBLL objPatient = new PatientBLL();
                DataTable dt = new DataTable();

                dt = objPatient.GetPatientById(sPatientNo, "", "", "", "");

                if (dt.Rows.Count > 0)
                {
                    // Holds one row per selected bill, using the bill serial, mobile number, bill
                    // number and patient number read from the repeater's hidden fields.
                    DataTable dtResCount = new DataTable();
                    
                    dtResCount.Columns.Add("BmcSlno");
                    dtResCount.Columns.Add("MobileNo");
                    dtResCount.Columns.Add("BmNo");
                    dtResCount.Columns.Add("ptno");
                    foreach (RepeaterItem rItem in RptDetails.Items)
                    {
                      
                        if (((HtmlInputCheckBox)(rItem.FindControl("chkItems"))).Checked)
                        {
                            DataRow dRow = dtResCount.NewRow();
                            dRow["BmcSlno"] = ((HtmlInputHidden)(rItem.FindControl("hidBillSlno"))).Value;
                            dRow["MobileNo"] = ((HtmlInputHidden)(rItem.FindControl("hidMobileNo"))).Value;
                            dRow["BmNo"] = ((HtmlInputHidden)(rItem.FindControl("hidBillNo"))).Value;
                            dRow["ptno"] = ((HtmlInputHidden)(rItem.FindControl("hidPatientNo"))).Value;
                            dtResCount.Rows.Add(dRow);
                            dtResCount.AcceptChanges();
                        }
                        else
                        {
                            // An unticked row is still included when its serial matches
                            // hidBmcSlnoCommon. Only the repeater value is trimmed before the
                            // compare.
                            if (hidBmcSlnoCommon.Value == ((HtmlInputHidden)(rItem.FindControl("hidBillSlno"))).Value.Trim())
                            {
                                DataRow dRow = dtResCount.NewRow();
                                dRow["BmcSlno"] = ((HtmlInputHidden)(rItem.FindControl("hidBillSlno"))).Value;
                                dRow["MobileNo"] = ((HtmlInputHidden)(rItem.FindControl("hidMobileNo"))).Value;
                                dRow["BmNo"] = ((HtmlInputHidden)(rItem.FindControl("hidBillNo"))).Value;
                                dRow["ptno"] = ((HtmlInputHidden)(rItem.FindControl("hidPatientNo"))).Value;
                                dtResCount.Rows.Add(dRow);
                                dtResCount.AcceptChanges();
                            }

                       
                        }
                    }

                    if (dtResCount.Rows.Count > 0)
                    {          

                        // Row 0 of the PatientApp settings supplies the base host address and the
                        // chatbot endpoint URL. Both are used for every request in the loop below.
                        dtSetup = new PortalUserBLL().GetMobAppSettings("PatientApp");
                        sbaseURL = dtSetup.Rows[0]["MSC_HOSTIPADDRESS"].ToString();
                        sSendLabResultURL = dtSetup.Rows[0]["msc_chatbotSendURL"].ToString();


                        DataTable dtPatientDetails = new DataTable();

                        if (dtResCount.Rows.Count > 0)
                        {
                            // Each selected bill is handled on its own, so two ticked bills for
                            // one patient produce two requests and possibly two success messages.
                            for (int iCnt = 0; iCnt <= dtResCount.Rows.Count - 1; iCnt++)
                            {
                                dtPatientDetails = objBLL.GetPatientDetailsFromBillno(Conversions.ToString(dtResCount.Rows[iCnt]["ptno"]), dtResCount.Rows[iCnt]["BmNo"].ToString(), dtResCount.Rows[iCnt]["MobileNo"].ToString());

                                // Mobile number and receiver name are reset for each bill.
                                // sHospCode is not reset, so a bill whose MH_CODE is null reuses
                                // the hospital code from the previous bill.
                                sMobileNo = "";
                                sReceiverName = "";

                                if ((dtPatientDetails != null) && dtPatientDetails.Rows.Count > 0)
                                {

                                    if (dtPatientDetails.Rows[0]["MH_CODE"] != DBNull.Value)
                                    {
                                        sHospCode = Conversions.ToString(dtPatientDetails.Rows[0]["MH_CODE"]);
                                    }
                                    if (dtPatientDetails.Rows[0]["BMC_MOBILENO"] != DBNull.Value)
                                    {
                                        sMobileNo = Conversions.ToString(dtPatientDetails.Rows[0]["BMC_MOBILENO"]);
                                    }
                                    if (dtPatientDetails.Rows[0]["ptc_name"] != DBNull.Value)
                                    {
                                        sReceiverName = Conversions.ToString(dtPatientDetails.Rows[0]["ptc_name"]);
                                    }
                                }

                                // Bills whose details give no mobile number are skipped without
                                // any message.
                                if (sMobileNo != "")
                                {
                                    DataTable dtLabData = new DataTable();

                                    sPatientNo = Conversions.ToString(dtResCount.Rows[iCnt]["ptno"]);


                                    // Fetches the lab lines for this bill, patient and hospital.
                                    // These lines feed the product-code list and the serial-number
                                    // list sent to the chatbot.
                                    dtLabData = new PortalUserBLL().GetLabBillDetailsChatbot(dtResCount.Rows[iCnt]["BmNo"].ToString(), Conversions.ToString(dtResCount.Rows[iCnt]["ptno"]), "", sHospCode, "", "", "", "");
                                    sPgCode = "";
                                    sSlNo = "";
                                    sBmcSlno = "";
                                    if (!(dtLabData == null))
                                    {
                                        if (dtLabData.Rows.Count > 0)
                                        {
                                            foreach (DataRow row in dtLabData.Rows)
                                            {
                                                // Every lab line adds its PD_CODE, duplicates
                                                // included. For example, lines with codes P1, P2 and
                                                // P1 give P1,P2,P1.
                                                if (sPgCode != "")
                                                {
                                                    sPgCode = Conversions.ToString(Operators.ConcatenateObject(sPgCode + ",", row["PD_CODE"]));

                                                }
                                                else
                                                {
                                                    sPgCode = Conversions.ToString(row["PD_CODE"]);


                                                }

                                                // A serial is added only when it differs from the
                                                // serial of the line just before it (ordinal
                                                // comparison), so runs of equal serials collapse.
                                                // For example, serials 5,5,7,5 give 5,7,5, not 5,7.
                                                if (Operators.ConditionalCompareObjectNotEqual(sBmcSlno, row["BMC_SLNO"], false))
                                                {
                                                    if (sSlNo != "")
                                                    {
                                                        sSlNo = Conversions.ToString(Operators.ConcatenateObject(sSlNo + ",", row["BMC_SLNO"]));


                                                    }
                                                    else
                                                    {
                                                        sSlNo = Conversions.ToString(row["BMC_SLNO"]);

                                                    }
                                                }
                                                // Records this line's serial so the next line can be
                                                // compared against it.
                                                sBmcSlno = Conversions.ToString(row["BMC_SLNO"]);

                                            }


                                        }

                                        // The NABL flag is sent as 1 when chkNABL is ticked and as
                                        // 0 otherwise.
                                        sNablFlg = "0";
                                        if (chkNABL.Checked == true)
                                        {
                                            sNablFlg = "1";
                                        }
                                        string sAuthId = "YOUR_CHATBOT_AUTH_ID";
                                        // Plain fields are URL-encoded. The product-code list and
                                        // the serial list are passed through _genFn.GetEncriptData
                                        // with mode "A" instead.
                                        url = sSendLabResultURL + "?AuthId=" + sAuthId + "&Mobileno=" + HttpUtility.UrlEncode(sMobileNo) 
                                            + "&receivername=" + HttpUtility.UrlEncode(sReceiverName) + "&HoCode=" + HttpUtility.UrlEncode(sHospCode) + "&ptno=" + HttpUtility.UrlEncode(sPatientNo) 
                                            + "&sUrlpath=" + HttpUtility.UrlEncode(sbaseURL) + "&Nabl=" + sNablFlg + "&Pdcode=" + _genFn.GetEncriptData(sPgCode, "A")
                                            + "&BmcSlno=" + _genFn.GetEncriptData(sSlNo, "A");

                                        // The auth id is replaced with asterisks before the URL is
                                        // written to the log file.
                                        _genFn.AddToLogFile(url.Replace(sAuthId, "****"), null);

                                        // The response text lands in sResu. A successful request
                                        // shows the info message only when the reply is exactly
                                        // "Message Sent Successfully"; any other reply shows
                                        // nothing.
                                        if (_genFn.SendRequest(url, "", "GET", ref sResu, null))
                                        {
                                            if (sResu == "Message Sent Successfully")
                                            {
                                                _genFn.RunScript(this, "ShowError('Info','Message Sent Successfully');", false);
                                            }
                                        }
                                        else
                                        {
                                            _genFn.RunScript(this, "ShowError('Error','Error on sending result to chatbot');", true);
                                        }
                                    }
                                    else
                                    {
                                        // A null lab-data table ends the whole handler, so any
                                        // bills after this one are not sent.
                                        _genFn.RunScript(this, "ShowError('Warning','Must Select A Result.');$('#rptDetails_chkMail_0').focus();", true);
                                        return;
                                    }
                                }
                            }
                        }

                    }

                    else
                    {
                        // Reached when neither a ticked row nor a row matching hidBmcSlnoCommon
                        // was found.
                        _genFn.RunScript(this, "ShowError('Warning','Must Select A Result.');$('#RptTestStatusMainList_chkSelect_0').focus();", true);
                        return;
                    }

                }
            }
            else
            {
                _genFn.RunScript(this, "ShowError('Warning','Patient Number Not Fount In the Bill');", false);
            }

        }
        catch (Exception ex)
        {
            // The log entry records the method name, the exception message and the raw request
            // URL. The user sees only the generic chatbot error.
            _genFn.AddToLogFile("Method : " + MethodInfo.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex);
            _genFn.RunScript(this, "ShowError('Error','Error on sending result to chatbot');", true);
        }
    }


   
    /// <summary>
    /// Gathers the lab lines for each ticked repeater row, stores them in session, and checks the
    /// recipient addresses. It then registers a SentEmail call per patient so the browser performs
    /// the actual send. Unlike the chatbot handler, only ticked rows are used here.
    /// </summary>
    protected void btnEmail_ServerClick(object sender, EventArgs e)
    {
        string sBillNos;
        string sPatientNo;

        string sPatientNoPrev = "";

        try{



            // Uses the same quote stripping and comma rewrite as the chatbot handler.
            hidnPtNo.Value = hidnPtNo.Value.Replace("'", "");
        sPatientNo = hidnPtNo.Value.Trim().Replace(",", "','");
        sBillNos  = "";

            DataTable dtLabDataSendResult;


        if (sPatientNo.ToString().Trim().Length > 0)
        {
            StringBuilder sb = new StringBuilder();


            PatientBLL objPatient = new PatientBLL();
            DataTable dt = new DataTable();

            dt = objPatient.GetPatientById(sPatientNo, "", "", "", "");

            if (dt.Rows.Count > 0)
            {
                
                // Holds one row per lab line across all ticked bills. The email address and the
                // patient number are stored per line.
                DataTable dtEmailData = new DataTable();


                dtEmailData.Columns.Add("BmcSlno");
                dtEmailData.Columns.Add("BmcCnt");
                dtEmailData.Columns.Add("BmNo");
                dtEmailData.Columns.Add("PdCode");
                dtEmailData.Columns.Add("PdSubCode");
                dtEmailData.Columns.Add("RepType");
                dtEmailData.Columns.Add("PgCode");
                dtEmailData.Columns.Add("PTC_EMAIL");
                dtEmailData.Columns.Add("PT_NO");

                foreach (RepeaterItem rItem in RptDetails.Items)
                {
                    if (((HtmlInputCheckBox)(rItem.FindControl("chkItems"))).Checked)
                    {
                        // A single DataRow is reused for every lab line of this bill. Each pass
                        // overwrites its fields.
                        DataRow dRow = dtEmailData.NewRow();
                        dtLabDataSendResult = new DataTable();
                        
                        // Looks up the lab lines for the bill serial and patient number taken from
                        // this repeater row's hidden fields.
                        dtLabDataSendResult = new PortalUserBLL().GetLabDetailsForEmail(((HtmlInputHidden)(rItem.FindControl("hidBillSlno"))).Value, ((HtmlInputHidden)(rItem.FindControl("hidPatientNo"))).Value);
                        if (dtLabDataSendResult.Rows.Count > 0)
                        {
                            for (int ij = 0; ij <= dtLabDataSendResult.Rows.Count - 1; ij++)
                            {
                                dRow["BmcSlno"] = ((HtmlInputHidden)(rItem.FindControl("hidBillSlno"))).Value;
                                dRow["BmcCnt"] = dtLabDataSendResult.Rows[ij]["Bmc_Cnt"].ToString();
                                dRow["BmNo"] = ((HtmlInputHidden)(rItem.FindControl("hidBillNo"))).Value;
                                dRow["PdCode"] = dtLabDataSendResult.Rows[ij]["Pd_Code"].ToString();
                                dRow["PdSubCode"] = dtLabDataSendResult.Rows[ij]["Tsc_Pdcodesub"].ToString();
                                dRow["RepType"] = dtLabDataSendResult.Rows[ij]["Pdc_Testreptype"].ToString();
                                dRow["PgCode"] = dtLabDataSendResult.Rows[ij]["PGC_DESC"].ToString();
                                // The email value is stored through ToString, so a null bmc_email
                                // is stored as an empty string. The format check below then
                                // rejects it.
                                dRow["PTC_EMAIL"] = dtLabDataSendResult.Rows[ij]["bmc_email"].ToString();
                                dRow["PT_NO"] = ((HtmlInputHidden)(rItem.FindControl("hidPatientNo"))).Value;
                                

                                // Adding the row's ItemArray creates a new row from the current
                                // values each time. Adding the reused DataRow itself a second time
                                // would throw, because a DataRow can belong to a table only once.
                                dtEmailData.Rows.Add(dRow.ItemArray);
                                dtEmailData.AcceptChanges();
                            }
                        }
                    }
                }
                if (dtEmailData.Rows.Count > 0)
                {
                    // Stores the collected lab lines in the user's session under PrintData. This
                    // happens before any email is checked, so the table is stored even when
                    // validation fails.
                    Session["PrintData"] = dtEmailData;



                    // With several lines, every line's email is checked and bill numbers are
                    // joined with commas. With a single line, the bill number comes from hidBmNo
                    // instead.
                    if (dtEmailData.Rows.Count > 1)
                    {
                        for (int ij = 0; ij <= dtEmailData.Rows.Count - 1; ij++)
                        {
                            if (Strings.Trim(sBillNos) != "")
                            {
                                sBillNos = sBillNos + "," + dtEmailData.Rows[ij]["BmNo"].ToString();
                            }
                            else
                            {
                                sBillNos = sBillNos + dtEmailData.Rows[ij]["BmNo"].ToString();
                            }
                            // The first missing or badly formed address stops the loop and
                            // returns, so lines after it are not processed.
                            if (dtEmailData.Rows[ij]["PTC_EMAIL"] == DBNull.Value)
                            {
                                _genFn.RunScript(this, "ShowError('Warning','No Email Address is Given Against Patient');", false);
                                return;
                            }
                            if (IsValidEmailFormat(Conversions.ToString(dtEmailData.Rows[ij]["PTC_EMAIL"])) == false)
                            {
                                _genFn.RunScript(this, "ShowError('Warning','Not a Valid  Email Address is Given Against Patient');", false);
                                return;
                            }


                            // A SentEmail call is emitted only when the patient number changes
                            // from the previous line. For example, lines for patients A, A, B, A
                            // emit calls for A, B, A. The lookup of "pt_no" finds the PT_NO column
                            // because DataTable column names match case-insensitively when no
                            // exact match exists.
                            if (sPatientNoPrev != dtEmailData.Rows[ij]["pt_no"].ToString())
                            {
                                // JavaScriptStringEncode escapes the patient number so it cannot
                                // break out of the quoted script argument.
                                _genFn.RunScript(this, "SentEmail('" + HttpUtility.JavaScriptStringEncode(dtEmailData.Rows[ij]["pt_no"].ToString()) + "');", true);
                                sPatientNoPrev = dtEmailData.Rows[ij]["pt_no"].ToString();
                            }
                        }

                    }
                    else
                    {
                        // The single-line path applies the same two email checks before emitting
                        // one SentEmail call.
                        if (dtEmailData.Rows[0]["PTC_EMAIL"] == DBNull.Value)
                        {
                            _genFn.RunScript(this, "ShowError('Warning','No Email Address is Given Against Patient');", false);
                            return;
                        }
                        if (IsValidEmailFormat(Conversions.ToString(dtEmailData.Rows[0]["PTC_EMAIL"])) == false)
                        {
                            _genFn.RunScript(this, "ShowError('Warning','Not A Valid  Email Address is Given Against Patient');", false);

                            return;
                        }


                        sBillNos = hidBmNo.Value.Trim();
                        _genFn.RunScript(this, "SentEmail('" + HttpUtility.JavaScriptStringEncode(dtEmailData.Rows[0]["pt_no"].ToString()) + "');", true);
                    }
                }

                else
                {
                    // Reached when no row was ticked, or when no ticked bill returned any lab
                    // lines.
                    _genFn.RunScript(this, "ShowError('Warning','Result Not Found');$('#rptDetails_chkItems_0').focus();", true);
                    return;
                }

            }
            else
            {
                _genFn.RunScript(this, "ShowError('Warning','Patient Number Not Fount In the Bill');", false);
            }
           
        }
        else
        {
            _genFn.RunScript(this, "ShowError('Warning','Patient Number Not Fount In the Bill');", false);
        }
       
         }
        catch (Exception ex)
        {
            // Logs the same details as the chatbot handler, then shows a generic email error.
            _genFn.AddToLogFile("Method : " + MethodInfo.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex);
            _genFn.RunScript(this, "ShowError('Error','Error on sending email');", true);
        }


    }
    public bool IsValidEmailFormat(string s)
    {

        bool flag = Regex.IsMatch(s, @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
        return flag;
    }



}
