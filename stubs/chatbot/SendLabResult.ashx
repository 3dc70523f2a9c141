<%@ WebHandler Language="C#" Class="SendLabResult" %>
// Stand-in for the outside chatbot service that sends lab results to a patient's phone. It refuses a
// message without AuthId or Mobileno, records each one it accepts as a line of App_Data/messages.txt
// and answers as the real service does.
using System;
using System.IO;
using System.Web;

public class SendLabResult : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        HttpRequest objRequest = context.Request;
        context.Response.ContentType = "text/plain";
        if (string.IsNullOrEmpty(objRequest.QueryString["AuthId"]) || string.IsNullOrEmpty(objRequest.QueryString["Mobileno"]))
        {
            context.Response.StatusCode = 400;
            context.Response.Write("AuthId and Mobileno are required");
            return;
        }
        string[] arrKeys = { "Mobileno", "receivername", "ptno", "HoCode", "Nabl", "Pdcode", "BmcSlno" };
        string sFile = context.Server.MapPath("~/App_Data/messages.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(sFile));
        lock (typeof(SendLabResult))
        {
            File.AppendAllText(sFile, string.Join("\t", Array.ConvertAll(arrKeys, sKey => objRequest.QueryString[sKey])) + "\n");
        }
        context.Response.Write("Message Sent Successfully");
    }
}
