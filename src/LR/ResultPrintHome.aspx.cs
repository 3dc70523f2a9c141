/*
 * Finds result bills for a date range and optional filters, lets the user tick individual tests,
 * and hands the ticked tests to a print preview page. Filtering runs LoadData, which keeps the
 * bill list in view state under HeaderTable, then LoadTest, which builds a table of per-test
 * checkboxes and hidden fields inside plhtests. Page_Load rebuilds that table on every postback so
 * that the button handlers can find those controls and their posted state. The preview, print and
 * reprint handlers walk the same ID grid, put ticked tests that have a result into a DataTable in
 * session under PrintData, and emit a PrintPreview script whose query string comes from the option
 * checkboxes. The print button first calls UpdatePrintStatus and opens the preview only if that
 * returns true; the index button sends ticked repeater rows under IndexData instead.
 */
using System;
using System.Configuration.Assemblies;
using System.Data;
using System.Data.Sql;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Web.Caching;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mail;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Cylaza.Mediware.CAS.Domain;
public partial class LR_ResultPrintHome : System.Web.UI.Page, IRequiresSessionState
{
	/// <summary>
	/// Created anew in each Page_Load, so every handler can use it for logging, date parsing and
	/// script output.
	/// </summary>
	private GenFunction _genFn;
	/// <summary>
	/// Filled by ConvertToDate from the dd/MM/yyyy text boxes inside the filter and print handlers.
	/// The page object is new on each request, so these start at DateTime.MinValue until a handler
	/// sets them.
	/// </summary>
	private DateTime FromDate;
	private DateTime ToDate;
	/// <summary>
	/// Read from the SinglePagePrint app setting on every load. A value of 1 sends preview, print
	/// and reprint to ResultPrintPreviewSingle.aspx, and any other value sends them to
	/// ResultPrintPreview.aspx; the index print ignores it.
	/// </summary>
	public int _SinglePagePrint;
	/// <summary>
	/// Each of these properties holds one page control. Their accessors are marked Synchronized, so
	/// every get or set takes a lock on the page instance.
	/// </summary>
	protected virtual HtmlInputHidden hdnNSCode
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtFdate
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtTdate
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtadvbillno
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtAptno
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtadvptname
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtadvsampleno
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtSeriveNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlSelect cmbClinic
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputCheckBox chkNABL
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputCheckBox chkShowInterpretation
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidType
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidPriority
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidPrint
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidverification
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtpatType
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidPattype
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txthospital
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidhospital
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtadvipno
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtMobileNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	/// <summary>
	/// Lists the bills returned by LoadData. btnprintIndex reads its chkItems checkbox and hidden
	/// fields per item, so the item template must keep those control IDs.
	/// </summary>
	protected virtual Repeater RptDetails
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	/// <summary>
	/// Holds the dynamic test table built by LoadTest. The print handlers look up the table here as
	/// tblItem.
	/// </summary>
	protected virtual PlaceHolder plhtests
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputCheckBox chkLandscape
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlGenericControl lblPtNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlGenericControl lblPtName
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlGenericControl lblBillNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlGenericControl lblDeliverdBy
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputText txtDeliveredTo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidnPtNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidBmcSlnoCommon
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected virtual HtmlInputHidden hidBmNo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	/// <summary>
	/// Receives the CallPatientReq app setting on every request, so client script can read it from
	/// the page.
	/// </summary>
	protected virtual HtmlInputHidden hidCallPatientReq
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get;
		[MethodImpl(MethodImplOptions.Synchronized)]
		set;
	}
	protected void Page_Load(object sender, EventArgs e)
	{
		_genFn = new GenFunction();
		// Conversions.ToInteger throws if the setting text is not numeric, and that exception
		// would escape Page_Load.
		_SinglePagePrint = Conversions.ToInteger(WebConfigurationManager.AppSettings["SinglePagePrint"]);
		hidCallPatientReq.Value = WebConfigurationManager.AppSettings["CallPatientReq"];
		// On first load only the default range is set, so both dates are today, for example
		// 05/03/2024 to 05/03/2024. No search runs until a button is clicked.
		if (!base.IsPostBack)
		{
			txtFdate.Value = DateTime.Today.ToString("dd/MM/yyyy");
			txtTdate.Value = txtFdate.Value;
		}
		else if (!Information.IsNothing(base.ViewState["HeaderTable"]))
		{
			// Dynamic controls are not kept across postbacks, so the test table is rebuilt here
			// from the saved header table. This recreates controls with the same IDs before the
			// click handlers run, and the framework's second post-data pass after Load then
			// restores the ticked state the handlers read.
			LoadTest("");
		}
	}
	/// <summary>
	/// Queries the bills for the given filters, saves them in view state and binds the repeater. On
	/// an exception the old HeaderTable stays in view state, so the LoadTest call that follows
	/// still shows the earlier bills.
	/// </summary>
	private void LoadData(DateTime FromDate, DateTime ToDate, string sType, string sPriority, string sPrint, string sVerification, string sPatType, string sHospital, string sNSCode, string sWhereCrit, string sBmcSlno)
	{
		try
		{
			DataTable dt = new LabResultBLL().GetResultPrintBills(FromDate, ToDate, sType, sPriority, sPrint, sVerification, sPatType, sHospital, sNSCode, sWhereCrit, sBmcSlno);
			// Saved before binding because LoadTest, Page_Load and the print handlers all take the
			// bill rows from this view state entry rather than querying again.
			base.ViewState["HeaderTable"] = dt;
			RptDetails.DataSource = dt;
			RptDetails.DataBind();
			// An empty result is still stored and bound. LoadTest then builds an empty table and
			// TotalCount becomes 0.
			if (dt.Rows.Count <= 0)
			{
				_genFn.RunScript(this, "ShowError('Info','No results found');", true);
			}
		}
		catch (Exception ex)
		{
			_genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
			_genFn.RunScript(this, "ShowError('Error','Error on loading results');", true);
		}
	}
	/// <summary>
	/// Builds one table row per bill, with the bill number and patient name followed by one cell
	/// per test. Each cell carries a select checkbox, a status label, an interpretation checkbox
	/// and ten hidden fields. Control IDs end in _j_i, where j is the 1-based test position within
	/// the bill and i is the 0-based bill row; the print handlers rebuild these same IDs to find
	/// the controls.
	/// </summary>
	private void LoadTest(string sBmcSlno)
	{
		try
		{
			// Cleared first because Page_Load may already have built a table on this postback.
			// Adding a second tblItem without clearing would give duplicate control IDs.
			plhtests.Controls.Clear();
			DataTable dt = (DataTable)base.ViewState["HeaderTable"];
			if (Information.IsNothing(dt))
			{
				return;
			}
			// When a value is given, the header table is narrowed to that one BMC_SLNO and written
			// back. Later postbacks then rebuild only that bill.
			if (sBmcSlno.Length > 0)
			{
				// Single quotes are doubled so that a value containing one stays inside the quoted
				// literal of the DataView row filter.
				dt = new DataView(dt, "BMC_SLNO = '" + sBmcSlno.Replace("'", "''") + "'", "", DataViewRowState.CurrentRows).ToTable();
				base.ViewState["HeaderTable"] = dt;
			}
			// Collects the BMC_SLNO of every bill so that GetResultPrintTests can fetch the tests
			// for all bills in one call. Each bill's tests are then picked out of dtTests by that
			// key.
			string[] arrBmcSlno = new string[dt.Rows.Count];
			for (int i = 0; i <= dt.Rows.Count - 1; i++)
			{
				arrBmcSlno[i] = dt.Rows[i]["BMC_SLNO"].ToString();
			}
			DataTable dtTests = new LabResultBLL().GetResultPrintTests(arrBmcSlno);
			// Pairs of hidden-field ID prefix and the dtTests column copied into it. The print
			// handlers read the hidresstat, hidbmcslno, hidbmccnt, hidbmno, hidpdcode,
			// hidpdsubcode, hidreptype, hidpgcode and hidSmcslno fields by these same prefixes.
			string[,] arrHidden = new string[,]
			{
				{ "hidresstat_", "TSC_RESSTAT" }, { "hidbmcslno_", "BMC_SLNO" }, { "hidbmccnt_", "BMC_CNT" }, { "hidbmno_", "BM_NO" }, { "hidpdcode_", "PD_CODE" },
				{ "hidpdsubcode_", "TSC_PDCODESUB" }, { "hidreptype_", "PDC_TESTREPTYPE" }, { "hidpgcode_", "PG_CODE" }, { "hidSmcslno_", "SMC_SLNO" }, { "hidptno_", "PT_NO" }
			};
			Table tab = new Table();
			tab.ID = "tblItem";
			int iTotalCount = 0;
			for (int i = 0; i <= dt.Rows.Count - 1; i++)
			{
				TableRow trItem = new TableRow();
				TableCell tdBill = new TableCell();
				// HTML-encoded because the cell text is written into the page as markup.
				tdBill.Text = HttpUtility.HtmlEncode(Conversions.ToString(dt.Rows[i]["BM_NO"]) + " " + Conversions.ToString(dt.Rows[i]["PTC_NAME"]));
				trItem.Cells.Add(tdBill);
				DataRow[] arrTests = dtTests.Select("BMC_SLNO = '" + arrBmcSlno[i].Replace("'", "''") + "'");
				// Keeps the largest test count of any bill, so the handlers can loop j up to it.
				// For example, bills with 3, 5 and 2 tests give 5, and IDs that do not exist for
				// the shorter bills come back as null and are skipped.
				iTotalCount = Math.Max(iTotalCount, arrTests.Length);
				// j starts at 1 to match the 1-based IDs the handlers search for, so the row index
				// is j - 1.
				for (int j = 1; j <= arrTests.Length; j++)
				{
					DataRow dr = arrTests[j - 1];
					TableCell tdTest = new TableCell();
					HtmlInputCheckBox chkTests = new HtmlInputCheckBox();
					chkTests.ID = "chkTest_" + Conversions.ToString(j) + "_" + Conversions.ToString(i);
					tdTest.Controls.Add(chkTests);
					// The checks run in order, so a missing result wins over everything else and
					// delivered wins over printed. A test with result status Y, delivery Y and
					// print Y shows Delivered; one with delivery N and print N shows Ready.
					string sStatus = (Operators.CompareString(dr["TSC_RESSTAT"].ToString(), "N", false) == 0) ? "No result" : ((Operators.CompareString(dr["TSC_DELIVSTAT"].ToString(), "Y", false) == 0) ? "Delivered" : ((Operators.CompareString(dr["TSC_PRINTSTAT"].ToString(), "Y", false) == 0) ? "Printed" : "Ready"));
					tdTest.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(dr["PDC_NAME"].ToString()) + " <small>(" + sStatus + ")</small> Interpretation"));
					HtmlInputCheckBox chkInterpretation = new HtmlInputCheckBox();
					// Starts ticked, so unless the user clears it the handlers record InterPrint
					// as Y for this test.
					chkInterpretation.ID = "chkShowInpterpretationInprint_" + Conversions.ToString(j) + "_" + Conversions.ToString(i);
					chkInterpretation.Checked = true;
					tdTest.Controls.Add(chkInterpretation);
					for (int k = 0; k <= arrHidden.GetUpperBound(0); k++)
					{
						HtmlInputHidden hidField = new HtmlInputHidden();
						hidField.ID = arrHidden[k, 0] + Conversions.ToString(j) + "_" + Conversions.ToString(i);
						hidField.Value = dr[arrHidden[k, 1]].ToString();
						tdTest.Controls.Add(hidField);
					}
					trItem.Cells.Add(tdTest);
				}
				tab.Rows.Add(trItem);
			}
			plhtests.Controls.Add(tab);
			// Read back by the handlers through Conversion.Val, which gives 0 when the entry is
			// missing, so their inner loops then do not run.
			base.ViewState["TotalCount"] = iTotalCount;
		}
		catch (Exception ex)
		{
			_genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
			_genFn.RunScript(this, "ShowError('Error','Error on loading tests');", true);
		}
	}
	/// <summary>
	/// Search using the main filters plus the extra fields from GetFilterData, followed by a
	/// rebuild of the test table for the new bills.
	/// </summary>
	protected void btnfilter_ServerClick(object sender, EventArgs e)
	{
		_genFn.ConvertToDate(Conversions.ToString(txtFdate.Value), ref FromDate, "dd/MM/yyyy");
		_genFn.ConvertToDate(Conversions.ToString(txtTdate.Value), ref ToDate, "dd/MM/yyyy");
		// When the visible patient type or hospital text is blank, the matching hidden code is
		// cleared so an old code is not sent with the query.
		if (Operators.CompareString(Conversions.ToString(txtpatType.Value), "", false) == 0)
		{
			hidPattype.Value = "";
		}
		if (Operators.CompareString(Conversions.ToString(txthospital.Value), "", false) == 0)
		{
			hidhospital.Value = "";
		}
		string sWhereCrit = GetFilterData();
		// Trailing commas are trimmed from the NS code list, so "A1,B2," is sent as "A1,B2". An
		// empty BMC_SLNO means no single-bill restriction.
		LoadData(FromDate, ToDate, Conversions.ToString(hidType.Value), Conversions.ToString(hidPriority.Value), Conversions.ToString(hidPrint.Value), Conversions.ToString(hidverification.Value), Conversions.ToString(hidPattype.Value), Conversions.ToString(hidhospital.Value), Conversions.ToString(hdnNSCode.Value.Trim().TrimEnd(',')), sWhereCrit, "");
		// Called with an empty value, so every bill just loaded gets a row of tests.
		LoadTest("");
	}
	/// <summary>
	/// Opens a preview of the ticked tests; print status is not updated. The query string carries
	/// the page mode, PrintStat D or N depending on whether the print filter is Printed, the
	/// orientation, the interpretation and NABL flags, and FromPrint=Y.
	/// </summary>
	protected void btnpreview_ServerClick(object sender, EventArgs e)
	{
		try
		{
			Table tab = new Table();
			// The table placed by LoadTest during Page_Load on this postback. It holds the posted
			// checkbox states.
			tab = (Table)plhtests.FindControl("tblItem");
			DataRow dr;
			// Column layout shared with btnprint and Resultprinting. All three fill this table
			// into Session["PrintData"].
			DataTable dtPrint = new DataTable();
			dtPrint.Columns.Add("BmcSlno");
			dtPrint.Columns.Add("BmcCnt");
			dtPrint.Columns.Add("BmNo");
			dtPrint.Columns.Add("PdCode");
			dtPrint.Columns.Add("PdSubCode");
			dtPrint.Columns.Add("REPTYPE");
			dtPrint.Columns.Add("PGCODE");
			dtPrint.Columns.Add("InterPrint");
			dtPrint.Columns.Add("SMC_SLNO");
			// HeaderTable is absent only when no search has stored a result. In that case a
			// warning is shown and nothing is written to session.
			DataTable dt = (DataTable)base.ViewState["HeaderTable"];
			if (Information.IsNothing(dt))
			{
				_genFn.RunScript(this, "ShowError('Warning','No selection found');", false);
				return;
			}
			double dblTotalCount = Conversion.Val(base.ViewState["TotalCount"]);

			for (int i = 0; i <= dt.Rows.Count - 1; i++)
			{
				// Walks every possible test slot for every bill. A slot whose controls do not
				// exist fails the null checks and adds nothing.
				for (int j = 1; j <= Math.Round(dblTotalCount); j++)
				{
					HtmlInputCheckBox chkTests = new HtmlInputCheckBox();
					HtmlInputCheckBox chkInterpretation = new HtmlInputCheckBox();
					chkTests = (HtmlInputCheckBox)tab.FindControl("chkTest_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					chkInterpretation = (HtmlInputCheckBox)tab.FindControl("chkShowInpterpretationInprint_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					HtmlInputHidden hidresstat = new HtmlInputHidden();
					hidresstat = (HtmlInputHidden)tab.FindControl("hidresstat_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					// A row is added only when the test checkbox exists, is ticked and its result
					// status is not N. Tests marked No result are skipped even when ticked.
					if (!Information.IsNothing(chkTests) & !Information.IsNothing(hidresstat) && chkTests.Checked && Operators.CompareString(hidresstat.Value, "N", false) != 0)
					{
						dr = dtPrint.NewRow();
						dr["BmcSlno"] = ((HtmlInputHidden)tab.FindControl("hidbmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmcCnt"] = ((HtmlInputHidden)tab.FindControl("hidbmccnt_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmNo"] = ((HtmlInputHidden)tab.FindControl("hidbmno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdCode"] = ((HtmlInputHidden)tab.FindControl("hidpdcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdSubCode"] = ((HtmlInputHidden)tab.FindControl("hidpdsubcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["REPTYPE"] = ((HtmlInputHidden)tab.FindControl("hidreptype_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PGCODE"] = ((HtmlInputHidden)tab.FindControl("hidpgcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["SMC_SLNO"] = ((HtmlInputHidden)tab.FindControl("hidSmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						// Defaults to Y and becomes N only when the interpretation checkbox for
						// the same slot exists and is unticked.
						dr["InterPrint"] = "Y";
						if (!Information.IsNothing(chkInterpretation) && !chkInterpretation.Checked)
						{
							dr["InterPrint"] = "N";
						}
						dtPrint.Rows.Add(dr);
					}
				}
			}
			string strPageName = "";
			string mode = "";
			if (chkLandscape.Checked)
			{
				mode = "L";
			}
			else
			{
				mode = "P";
			}
			// Example: landscape unticked, print filter Printed, interpretation ticked, NABL
			// unticked and single-page off give
			// ResultPrintPreview.aspx?Page=ResultPreview&PrintStat=D&Mode=P&interprtn=Y&NABL=0&FromPrint=Y#toolbar=0.
			if (_SinglePagePrint == 1)
			{
				strPageName = "ResultPrintPreviewSingle.aspx?Page=ResultPreview";
			}
			else
			{
				strPageName = "ResultPrintPreview.aspx?Page=ResultPreview";
			}
			if (Operators.CompareString(hidPrint.Value, "Printed", false) == 0)
			{
				strPageName += "&PrintStat=D&Mode=" + mode;
			}
			else
			{
				strPageName += "&PrintStat=N&Mode=" + mode;
			}
			if (chkShowInterpretation.Checked)
			{
				strPageName += "&interprtn=Y";
			}
			else
			{
				strPageName += "&interprtn=N";
			}
			if (chkNABL.Checked)
			{
				strPageName += "&NABL=1";
			}
			else
			{
				strPageName += "&NABL=0";
			}
			// Appended last because a # fragment must come after all query parameters.
			strPageName += "&FromPrint=Y#toolbar=0";
			// Written even when no row was selected. In that case session holds an empty table and
			// no preview script is sent.
			Session["PrintData"] = dtPrint;
			if (dtPrint.Rows.Count > 0)
			{
				_genFn.RunScript(this, "PrintPreview('" + strPageName + "');", true);
			}
		}
		catch (Exception ex)
		{
			_genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
		}
	}
	/// <summary>
	/// Prints an index of the bills ticked in the repeater rather than individual tests. Each row
	/// also carries the raw from and to date text, and the result goes to Session["IndexData"] for
	/// the ResultIndex page.
	/// </summary>
	protected void btnprintIndex_ServerClick(object sender, EventArgs e)
	{
		DataRow dr;
		DataTable dtPrint = new DataTable();
		dtPrint.Columns.Add("FromDate");
		dtPrint.Columns.Add("ToDate");
		dtPrint.Columns.Add("BmNo");
		dtPrint.Columns.Add("BillDate");
		dtPrint.Columns.Add("Ptno");
		dtPrint.Columns.Add("Name");
		String strPageName;
		// The repeater is not rebound on postback, so its items here are the ones the framework
		// recreated from view state with their posted checkbox states.
		for (int i = 0; i <= RptDetails.Items.Count - 1; i++)
		{
			Repeater repeater = RptDetails;
			if (((HtmlInputCheckBox)repeater.Items[i].FindControl("chkItems")).Checked)
			{
				dr = dtPrint.NewRow();
				dr["FromDate"] = txtFdate.Value;
				dr["ToDate"] = txtTdate.Value;
				dr["BmNo"] = ((HtmlInputHidden)repeater.Items[i].FindControl("hidBillNo")).Value;
				dr["BillDate"] = ((HtmlInputHidden)repeater.Items[i].FindControl("hidBillDate")).Value;
				dr["Ptno"] = ((HtmlInputHidden)repeater.Items[i].FindControl("hidPatientNo")).Value;
				dr["Name"] = ((HtmlInputHidden)repeater.Items[i].FindControl("hidptname")).Value;
				dtPrint.Rows.Add(dr);
			}
		}
		// Always uses ResultPrintPreview.aspx, whatever the SinglePagePrint setting.
		strPageName = "ResultPrintPreview.aspx?Page=ResultIndex";
		if (chkNABL.Checked)
		{
			strPageName += "&NABL=1";
		}
		else
		{
			strPageName += "&NABL=0";
		}
		Session["IndexData"] = dtPrint;
		if (dtPrint.Rows.Count > 0)
		{
			_genFn.RunScript(this, "PrintPreview('" + strPageName + "');", true);
		}
	}
	/// <summary>
	/// Marks the ticked tests as printed and then opens a preview with PrintStat=Y. The selection
	/// is gathered by the same rules as in btnpreview.
	/// </summary>
	protected void btnprint_ServerClick(object sender, EventArgs e)
	{
		try
		{
			Table tab = new Table();
			tab = (Table)plhtests.FindControl("tblItem");
			DataRow dr;
			DataTable dtPrint = new DataTable();
			dtPrint.Columns.Add("BmcSlno");
			dtPrint.Columns.Add("BmcCnt");
			dtPrint.Columns.Add("BmNo");
			dtPrint.Columns.Add("PdCode");
			dtPrint.Columns.Add("PdSubCode");
			dtPrint.Columns.Add("REPTYPE");
			dtPrint.Columns.Add("PGCODE");
			dtPrint.Columns.Add("InterPrint");
			dtPrint.Columns.Add("SMC_SLNO");
			DataTable dt = (DataTable)base.ViewState["HeaderTable"];
			if (Information.IsNothing(dt))
			{
				_genFn.RunScript(this, "ShowError('Warning','No selection found');", false);
				return;
			}
			double dblTotalCount = Conversion.Val(base.ViewState["TotalCount"]);
			for (int i = 0; i <= dt.Rows.Count - 1; i++)
			{
				for (int j = 1; j <= Math.Round(dblTotalCount); j++)
				{
					HtmlInputCheckBox chkTests = new HtmlInputCheckBox();
					HtmlInputCheckBox chkInterpretation = new HtmlInputCheckBox();
					chkTests = (HtmlInputCheckBox)tab.FindControl("chkTest_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					chkInterpretation = (HtmlInputCheckBox)tab.FindControl("chkShowInpterpretationInprint_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					HtmlInputHidden hidresstat = new HtmlInputHidden();
					hidresstat = (HtmlInputHidden)tab.FindControl("hidresstat_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					// The same selection rule as in the preview: the controls must exist, the test
					// must be ticked and the result status must not be N.
					if (!Information.IsNothing(chkTests) & !Information.IsNothing(hidresstat) && chkTests.Checked & !(Operators.CompareString(hidresstat.Value, "N", false) == 0))
					{
						dr = dtPrint.NewRow();
						dr["BmcSlno"] = ((HtmlInputHidden)tab.FindControl("hidbmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmcCnt"] = ((HtmlInputHidden)tab.FindControl("hidbmccnt_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmNo"] = ((HtmlInputHidden)tab.FindControl("hidbmno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdCode"] = ((HtmlInputHidden)tab.FindControl("hidpdcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdSubCode"] = ((HtmlInputHidden)tab.FindControl("hidpdsubcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["REPTYPE"] = ((HtmlInputHidden)tab.FindControl("hidreptype_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PGCODE"] = ((HtmlInputHidden)tab.FindControl("hidpgcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["SMC_SLNO"] = ((HtmlInputHidden)tab.FindControl("hidSmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["InterPrint"] = "Y";
						if (!Information.IsNothing(chkInterpretation) && !chkInterpretation.Checked)
						{
							dr["InterPrint"] = "N";
						}
						dtPrint.Rows.Add(dr);
					}
				}
			}
			// Unlike the preview, there is no Mode parameter here and no #toolbar=0 fragment. The
			// single-page URL also leaves out FromPrint.
			string strPageName = "";
			if (_SinglePagePrint == 1)
			{
				strPageName = "ResultPrintPreviewSingle.aspx?Page=ResultPrint&PrintStat=Y";
			}
			else
			{
				strPageName = "ResultPrintPreview.aspx?Page=ResultPrint&PrintStat=Y&FromPrint=Y";
			}
			if (chkShowInterpretation.Checked)
			{
				strPageName += "&interprtn=Y";
			}
			else
			{
				strPageName += "&interprtn=N";
			}
			if (chkNABL.Checked)
			{
				strPageName += "&NABL=1";
			}
			else
			{
				strPageName += "&NABL=0";
			}
			// Stored before the status update, so the data is already in session even if the
			// preview is not opened.
			Session["PrintData"] = dtPrint;
			if (dtPrint.Rows.Count > 0)
			{
				// Duplicates are removed over the four key columns before the update. Two selected
				// rows that differ only in BmNo, REPTYPE, PGCODE, SMC_SLNO or InterPrint give one
				// row.
				DataView dv = new DataView(dtPrint);
				DataTable dtDistinct = dv.ToTable(true, new string[]
				{
					"BmcSlno",
					"BmcCnt",
					"PdCode",
					"PdSubCode"
				});
				object objInsertPrint = new LabResultBLL().UpdatePrintStatus(dtDistinct, "Y");
				// The preview opens only when the update returns a boxed true. A false, a null or
				// any non-bool result leaves the page with no preview and no message.
				if (objInsertPrint is bool && (bool)objInsertPrint)
				{
					_genFn.ConvertToDate(Conversions.ToString(txtFdate.Value), ref FromDate, "dd/MM/yyyy");
					_genFn.ConvertToDate(Conversions.ToString(txtTdate.Value), ref ToDate, "dd/MM/yyyy");
					_genFn.RunScript(this, "PrintPreview('" + strPageName + "','Y');", true);
				}
			}
		}
		catch (Exception ex)
		{
			_genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
		}
	}
	/// <summary>
	/// Advanced search. It runs the same query as btnfilter but does not clear the hidden patient
	/// type and hospital codes when their text boxes are empty.
	/// </summary>
	protected void btnAdvearch_ServerClick(object sender, EventArgs e)
	{
		string sWhereCrit = "";
		sWhereCrit = GetFilterData();
		_genFn.ConvertToDate(Conversions.ToString(txtFdate.Value), ref FromDate, "dd/MM/yyyy");
		_genFn.ConvertToDate(Conversions.ToString(txtTdate.Value), ref ToDate, "dd/MM/yyyy");
		LoadData(FromDate, ToDate, Conversions.ToString(hidType.Value), Conversions.ToString(hidPriority.Value), Conversions.ToString(hidPrint.Value), Conversions.ToString(hidverification.Value), Conversions.ToString(hidPattype.Value), Conversions.ToString(hidhospital.Value), Conversions.ToString(hdnNSCode.Value.Trim().TrimEnd(',')), sWhereCrit, "");
		LoadTest("");
	}
	/// <summary>
	/// Builds the extra WHERE text from the advanced search fields. Each non-empty field adds an
	/// AND clause with single quotes doubled inside the literal, and an empty string means no extra
	/// filter.
	/// </summary>
	private string GetFilterData()
	{
		string sWhereCrit = "";
		// The patient number is converted by PatientNumberConvert and written back into the text
		// box, so the user sees the converted form.
		if (txtAptno.Value.Trim().Length > 0)
		{
			txtAptno.Value = new PatientBLL().PatientNumberConvert(Conversions.ToString(txtAptno.Value.Trim()));
		}
		string strPatientNumber = Conversions.ToString(txtAptno.Value.Trim());
		string strPatientName = Conversions.ToString(txtadvptname.Value);
		string strSampleNumber = Conversions.ToString(txtadvsampleno.Value);
		// A non-empty bill number is left-padded with zeros to 6 characters and written back, so
		// "123" becomes "000123" and matches BM_NO exactly. Longer values are left as they are.
		if (txtadvbillno.Value.Trim().Length > 0)
		{
			txtadvbillno.Value = txtadvbillno.Value.ToString().PadLeft(6, '0');
		}
		string strBillNo = Conversions.ToString(txtadvbillno.Value);
		string strIpNo = Conversions.ToString(txtadvipno.Value);
		string strMobileNo = Conversions.ToString(txtMobileNo.Value);
		string strClinic = Conversions.ToString(cmbClinic.Value);
		string strSerNo = Conversions.ToString(txtSeriveNo.Value);
		// Patient number, name and service number are upper-cased before matching. Sample, bill
		// and IP numbers are compared exactly as entered.
		if (strPatientNumber.Trim().Length > 0)
		{
			sWhereCrit += "AND PT_NO = '" + strPatientNumber.ToUpper().Replace("'", "''") + "' ";
		}
		if (strPatientName.Trim().Length > 0)
		{
			sWhereCrit += " AND PTC_NAME LIKE '%" + strPatientName.ToUpper().Replace("'", "''") + "%' ";
		}
		if (strSampleNumber.Trim().Length > 0)
		{
			sWhereCrit += " AND SMC_SLNO ='" + strSampleNumber.Replace("'", "''") + "' ";
		}
		if (strBillNo.Trim().Length > 0)
		{
			sWhereCrit += " AND BM_NO = '" + strBillNo.Replace("'", "''") + "' ";
		}
		if (strIpNo.Trim().Length > 0)
		{
			sWhereCrit += " AND IP_NO = '" + strIpNo.Replace("'", "''") + "' ";
		}
		if (strMobileNo.Trim().Length > 0)
		{
			// Mobile and service numbers match anywhere in the column through LIKE with % on both
			// sides, so "9876" finds any mobile containing those digits.
			sWhereCrit += " AND MOBILE  LIKE '%" + strMobileNo.Trim().Replace("'", "''") + "%' ";
		}
		if (strSerNo.Trim().Length > 0)
		{
			sWhereCrit += " AND PTC_SERVNO  LIKE '%" + strSerNo.Trim().ToUpper().Replace("'", "''") + "%' ";
		}
		return sWhereCrit.ToString();
	}
	/// <summary>
	/// Reprint of results that have already been printed; it passes PrintStat D to Resultprinting.
	/// </summary>
	protected void btnprinted_ServerClick(object sender, EventArgs e)
	{
		Resultprinting('D');
	}
	/// <summary>
	/// Collects the ticked tests by the same rules as the preview and print handlers and puts them
	/// into Session["PrintData"]. It then records the distinct selection through InsertDupPrintLog
	/// and opens the preview. The print status letter goes into the query string as given, and the
	/// log call's return value is not checked.
	/// </summary>
	public void Resultprinting(char PrintStat = 'D')
	{
		try
		{
			Table tab = new Table();
			tab = (Table)plhtests.FindControl("tblItem");
			DataRow dr;
			DataTable dtPrint = new DataTable();
			dtPrint.Columns.Add("BmcSlno");
			dtPrint.Columns.Add("BmcCnt");
			dtPrint.Columns.Add("BmNo");
			dtPrint.Columns.Add("PdCode");
			dtPrint.Columns.Add("PdSubCode");
			dtPrint.Columns.Add("REPTYPE");
			dtPrint.Columns.Add("PGCODE");
			dtPrint.Columns.Add("InterPrint");
			dtPrint.Columns.Add("SMC_SLNO");
			DataTable dt = (DataTable)base.ViewState["HeaderTable"];
			if (Information.IsNothing(dt))
			{
				_genFn.RunScript(this, "ShowError('Warning','No selection found');", false);
				return;
			}
			double dblTotalCount = Conversion.Val(base.ViewState["TotalCount"]);
			for (int i = 0; i <= dt.Rows.Count - 1; i++)
			{
				for (int j = 1; j <= Math.Round(dblTotalCount); j++)
				{
					HtmlInputCheckBox chkTests = new HtmlInputCheckBox();
					HtmlInputCheckBox chkInterpretation = new HtmlInputCheckBox();
					chkTests = (HtmlInputCheckBox)tab.FindControl("chkTest_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					chkInterpretation = (HtmlInputCheckBox)tab.FindControl("chkShowInpterpretationInprint_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					HtmlInputHidden hidresstat = new HtmlInputHidden();
					hidresstat = (HtmlInputHidden)tab.FindControl("hidresstat_" + Conversions.ToString(j) + "_" + Conversions.ToString(i));
					if (!Information.IsNothing(chkTests) & !Information.IsNothing(hidresstat) && chkTests.Checked & !(Operators.CompareString(hidresstat.Value, "N", false) == 0))
					{
						dr = dtPrint.NewRow();
						dr["BmcSlno"] = ((HtmlInputHidden)tab.FindControl("hidbmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmcCnt"] = ((HtmlInputHidden)tab.FindControl("hidbmccnt_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["BmNo"] = ((HtmlInputHidden)tab.FindControl("hidbmno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdCode"] = ((HtmlInputHidden)tab.FindControl("hidpdcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PdSubCode"] = ((HtmlInputHidden)tab.FindControl("hidpdsubcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["REPTYPE"] = ((HtmlInputHidden)tab.FindControl("hidreptype_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["PGCODE"] = ((HtmlInputHidden)tab.FindControl("hidpgcode_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["SMC_SLNO"] = ((HtmlInputHidden)tab.FindControl("hidSmcslno_" + Conversions.ToString(j) + "_" + Conversions.ToString(i))).Value;
						dr["InterPrint"] = "Y";
						if (!Information.IsNothing(chkInterpretation) && !chkInterpretation.Checked)
						{
							dr["InterPrint"] = "N";
						}
						dtPrint.Rows.Add(dr);
					}
				}
			}
			string strPageName = "";
			// With the default D, the multi-page URL is
			// ResultPrintPreview.aspx?Page=ResultPrint&PrintStat=D&FromPrint=Y followed by the
			// interprtn and NABL flags.
			if (_SinglePagePrint == 1)
			{
				strPageName = "ResultPrintPreviewSingle.aspx?Page=ResultPrint&PrintStat=" + Conversions.ToString(PrintStat) + "";
			}
			else
			{
				strPageName = "ResultPrintPreview.aspx?Page=ResultPrint&PrintStat=" + Conversions.ToString(PrintStat) + "&FromPrint=Y";
			}
			if (chkShowInterpretation.Checked)
			{
				strPageName += "&interprtn=Y";
			}
			else
			{
				strPageName += "&interprtn=N";
			}
			if (chkNABL.Checked)
			{
				strPageName += "&NABL=1";
			}
			else
			{
				strPageName += "&NABL=0";
			}
			Session["PrintData"] = dtPrint;
			if (dtPrint.Rows.Count > 0)
			{
				DataView dv = new DataView(dtPrint);
				DataTable dtDistinct = dv.ToTable(true, new string[]
				{
					"BmcSlno",
					"BmcCnt",
					"PdCode",
					"PdSubCode"
				});
				// Unlike btnprint, the preview opens whatever this call returns, and no second
				// argument is passed to PrintPreview.
				new LabResultBLL().InsertDupPrintLog(dtDistinct, "Y");
				_genFn.RunScript(this, "PrintPreview('" + strPageName + "');", true);
			}
		}
		catch (Exception ex)
		{
			_genFn.AddToLogFile("Method : " + MethodBase.GetCurrentMethod().Name + " , Exception: " + ex.Message + " Exception Path : " + HttpContext.Current.Request.RawUrl, ex, "", "");
		}
	}
}
