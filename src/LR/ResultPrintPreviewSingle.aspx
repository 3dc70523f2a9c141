<%@ Page Language="C#" %>
<%-- Stand-in for the single-page report renderer of the larger program: it hands over to ResultPrintPreview.aspx. --%>
<% Response.Redirect("ResultPrintPreview.aspx" + Request.Url.Query); %>
