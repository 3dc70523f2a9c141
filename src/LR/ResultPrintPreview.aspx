<%@ Page Language="C#" %>
<%-- Stand-in for the report renderer of the larger program. It shows the rows that the Result Print
     page hands over (Session["PrintData"], or Session["IndexData"] for Page=ResultIndex) with the
     options of the query; for Page=Email, that patient's rows and the address they would be mailed to. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string sPage = Request.QueryString["Page"];
        System.Data.DataTable dtData = (System.Data.DataTable)Session[sPage == "ResultIndex" ? "IndexData" : "PrintData"];
        if (dtData != null && sPage == "Email")
        {
            dtData = new System.Data.DataView(dtData, "PT_NO = '" + Request.QueryString["PtNo"].Replace("'", "''") + "'", "", System.Data.DataViewRowState.CurrentRows).ToTable();
            lblOptions.Text = "Mail to: " + Server.HtmlEncode(dtData.Rows.Count > 0 ? dtData.Rows[0]["PTC_EMAIL"].ToString() : "") + "<br />";
        }
        foreach (string sKey in Request.QueryString)
        {
            lblOptions.Text += Server.HtmlEncode(sKey + "=" + Request.QueryString[sKey]) + " ";
        }
        grdData.DataSource = dtData;
        grdData.DataBind();
    }
</script>
<html>
<body>
    <h3>Report renderer (stand-in)</h3>
    <form runat="server"><asp:Label ID="lblOptions" runat="server" /><asp:GridView ID="grdData" runat="server" /></form>
</body>
</html>
