<%@ Page Language="C#" %>
<%-- Stand-in for the sign-in of the larger program: it puts the user code, user name and HO code into
     the session, checks nothing, and goes to the Result Print page. --%>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        Session["UserCode"] = txtUserCode.Text;
        Session["UserName"] = txtUserName.Text;
        Session["HoCode"] = txtHoCode.Text;
        Response.Redirect("~/LR/ResultPrintHome.aspx");
    }
</script>
<html>
<body>
    <form runat="server">
        User code <asp:TextBox ID="txtUserCode" runat="server" /> User name <asp:TextBox ID="txtUserName" runat="server" />
        HO code <asp:TextBox ID="txtHoCode" runat="server" /> <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
    </form>
</body>
</html>
