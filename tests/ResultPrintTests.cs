/*
 * Drives the Result Print page end to end through Browser against the running site and checks both
 * the report window each button opens and the rows it leaves in the database. Every test first
 * lists the bills with the filter button. Later clicks then post that page's inputs, with its
 * hidden state, back together with the ticked checkboxes. The sample data is reloaded for every
 * test, so the print, delivery and queue marks of one test never reach another.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// One test a job of the Result Print page, then the rules the jobs rest on. The list over yesterday
// and today holds bill 000103 (row 0, PT000103, no mobile), 000101 (row 1, PT000101: GLU, CBC and
// LFT without a result) and 000102 (row 2, PT000102, no email address).
public class ResultPrintTests
{
    /// <summary>
    /// The list's from-date, typed in the day/month/year form that the filter box takes.
    /// </summary>
    static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
    /// <summary>
    /// Each test gets its own Browser and so its own cookie jar: a sign-in lasts only within the
    /// test that makes it.
    /// </summary>
    readonly Browser b = new Browser();

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every one of them.
    /// </summary>
    public ResultPrintTests() => Browser.ResetDatabase();

    string List(params (string, string)[] set)
    {
        // The Get supplies the page's hidden state, and Post needs that state before any click.
        b.Get("LR/ResultPrintHome.aspx");
        // The pairs in set come after the from-date, so a caller's own txtFdate would replace it
        // in the posted form.
        return b.Click("btnfilter", new[] { ("txtFdate", Yesterday) }.Concat(set).ToArray());
    }

    /// <summary>
    /// Test checkboxes of bill 000101; the database checks below tie Glucose to GLU and NoResult to
    /// LFT, the test without a result.
    /// </summary>
    static readonly (string, string) Glucose = ("chkTest_1_1", "on"), BloodCount = ("chkTest_2_1", "on"), NoResult = ("chkTest_3_1", "on");
    /// <summary>
    /// Repeater rows are named from ctl01, so row n is ctl0(n+1): row 1 (000101) is ctl02, and row
    /// 2 (000102) is ctl03.
    /// </summary>
    static readonly (string, string) Bill000101 = ("RptDetails$ctl02$chkItems", "on");

    static int Count(string sql) => Convert.ToInt32(Browser.Scalar(sql));
    /// <summary>
    /// One &lt;tr belongs to the header, so a report with three &lt;tr counts as two results.
    /// </summary>
    static int Rows(string report) => Regex.Matches(report, "<tr").Count - 1;

    [Fact]
    public void FilterListsTheBillsWithTheirTestsAndNarrowsByEachFilter()
    {
        string html = List();
        // Reads the bill numbers from the hidden hidBillNo_ inputs, in the order the page lists
        // them.
        Assert.Equal(new[] { "000103", "000101", "000102" }, Regex.Matches(html, "hidBillNo_\\d\" type=\"hidden\" value=\"(\\d+)").Select(m => m.Groups[1].Value));
        Assert.Contains("chkTest_3_1", html);
        // No sample bill is both IP and priority R, so the list comes back empty.
        Assert.DoesNotContain("hidBillNo_", List(("hidType", "IP"), ("hidPriority", "R")));
    }

    [Fact]
    public void AdvancedSearchConvertsThePatientNumberAndPadsTheBillNumber()
    {
        List();
        // "101" is made of digits only, so it gets the prefix and is padded to PT000101.
        Assert.Equal(new[] { "PT000101" }, Regex.Matches(b.Click("btnAdvearch", ("txtAptno", "101")), "value=\"(PT\\d+)\"").Select(m => m.Groups[1].Value).Distinct());
        // The patient box must be cleared, because Post resends the last page's inputs and the box
        // still holds 101.
        b.Click("btnAdvearch", ("txtAptno", ""), ("txtadvbillno", "102"));
        Assert.Contains("value=\"000102\"", b.Html);
        Assert.DoesNotContain("000101", b.Html);
    }

    [Fact]
    public void PreviewShowsTheTickedResultsWithoutMarkingThem()
    {
        List();
        b.Click("btnpreview", Glucose, BloodCount);
        string report = b.Preview();
        Assert.Equal(2, Rows(report));
        Assert.Contains("Page=ResultPreview", report);
        // A preview opens the report but sets no print mark.
        Assert.Equal(0, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE TSC_PRINTSTAT = 'Y'"));
    }

    [Fact]
    public void PrintMarksTheTickedResultsPrinted()
    {
        List();
        b.Click("btnprint", Glucose, BloodCount);
        Assert.Equal(2, Rows(b.Preview()));
        // 1001 is the serial of bill 000101, the bill that holds both ticked tests.
        Assert.Equal(2, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE TSC_PRINTSTAT = 'Y' AND BMC_SLNO = '1001'"));
    }

    [Fact]
    public void ReprintLogsADuplicatePrint()
    {
        List();
        b.Click("btnprinted", Glucose);
        Assert.Contains("PrintStat=D", b.Preview());
        Assert.Equal(1, Count("SELECT count(*) FROM TSC_DUPPRINTLOG WHERE PD_CODE = 'GLU'"));
    }

    [Fact]
    public void DeliverySavesWhoReceivedTheResultsMarksThemAndPrints()
    {
        // The signed-in user code U1 is what delivery saves as TSC_DELIVBY.
        b.SignIn("HO1");
        List();
        b.Click("btnTempPrint");
        Assert.Contains("SetDialog", b.Html);
        Assert.Matches("lblPtNo\">PT000103<.*lblPtName\">FATIMA K<", b.Html);
        b.Click("btnSaveResultDelivery", Glucose, ("txtDeliveredTo", "MR RELATIVE"));
        Assert.Equal(1, Rows(b.Preview()));
        // A saved delivery also leaves the test marked printed.
        Assert.Equal(1, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE TSC_DELIVSTAT = 'Y' AND TSC_PRINTSTAT = 'Y' AND TSC_DELIVBY = 'U1' AND TSC_DELIVTO = 'MR RELATIVE' AND PD_CODE = 'GLU'"));
    }

    [Fact]
    public void CombinedPrintShowsTheResultsWithTheirPatientAndMarksThem()
    {
        List();
        b.Click("btnCombiendPrint", Glucose, BloodCount);
        string report = b.Preview();
        // The patient number appears once for each of the two result rows.
        Assert.Equal(2, Regex.Matches(report, "PT000101").Count);
        Assert.Equal(2, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE TSC_PRINTSTAT = 'Y'"));
    }

    [Fact]
    public void PrintIndexListsTheTickedBills()
    {
        List();
        b.Click("btnprintIndex", Bill000101);
        string report = b.Preview();
        Assert.Equal(1, Rows(report));
        Assert.Contains("ANITA RAO", report);
    }

    [Fact]
    public void EmailHandsThePatientsResultsToTheMailer()
    {
        List();
        b.Click("btnEmail", Bill000101, ("hidnPtNo", "PT000101"));
        string report = b.Preview();
        Assert.Contains("Mail to: anita@example.com", report);
        Assert.Equal(2, Rows(report));
    }

    [Fact]
    public void ChatbotSendsOneMessagePerTickedBillWithAMobileNumber()
    {
        string file = Path.Combine(Browser.Root, "stubs/chatbot/App_Data/messages.txt");
        // Only the lines added during this test are read, so messages left by earlier runs do not
        // count.
        int before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
        List();
        // Ticks bills 000101 and 000103, but 000103 has no mobile number, so Single expects
        // exactly one message.
        b.Click("btnChatbotSend", Bill000101, ("RptDetails$ctl01$chkItems", "on"), ("hidnPtNo", "PT000101,PT000103"));
        Assert.Contains("ShowError('Info','Message Sent Successfully')", b.Html);
        Assert.StartsWith("9800000101\tANITA RAO\tPT000101\tH1\t0\t", File.ReadAllLines(file).Skip(before).Single());
    }

    [Fact]
    public void CallPatientQueuesThePatientOnTheRoomsDisplay()
    {
        b.SignIn("HO1");
        // The page method's answer comes wrapped in the d member.
        Assert.Equal("{\"d\":\"S\"}", b.CallPatient("PT000101", "1001"));
        Assert.Equal(1, Count("SELECT count(*) FROM TV_PATIENTQUEUE WHERE PT_NO = 'PT000101' AND TRN_SLNO = '1'"));
    }

    [Fact]
    public void ResultWithoutAResultIsNeverPrintedOrDelivered()
    {
        List();
        b.Click("btnprint", Glucose, NoResult);
        // The test without a result is left out of the report, so only Glucose prints.
        Assert.Equal(1, Rows(b.Preview()));
        b.Click("btnSaveResultDelivery", NoResult, ("txtDeliveredTo", "MR RELATIVE"));
        Assert.Equal(0, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE PD_CODE = 'LFT' AND (TSC_PRINTSTAT = 'Y' OR TSC_DELIVSTAT = 'Y')"));
    }

    [Fact]
    public void EmptySelectionOrRecipientPrintsAndSavesNothing()
    {
        List();
        foreach (string button in new[] { "btnprint", "btnCombiendPrint" })
            Assert.DoesNotContain("PrintPreview('", b.Click(button));
        // A recipient made only of spaces counts as empty.
        Assert.Contains("Please enter delivered to.", b.Click("btnSaveResultDelivery", Glucose, ("txtDeliveredTo", "  ")));
        Assert.Equal(0, Count("SELECT count(*) FROM TSC_TESTSTATUS WHERE TSC_PRINTSTAT = 'Y' OR TSC_DELIVSTAT = 'Y'"));
    }

    [Fact]
    public void EmailWithoutAValidAddressWarns()
    {
        List();
        b.Click("btnEmail", ("RptDetails$ctl03$chkItems", "on"), ("hidnPtNo", "PT000102"));
        Assert.Contains("Valid  Email Address is Given Against Patient", b.Html);
        Assert.DoesNotContain("SentEmail('", b.Html);
    }

    [Fact]
    public void CallPatientAnswersEWithoutSignInAndNoForAnHoWithoutRooms()
    {
        // Without a sign-in the answer is E; HO9 has no rooms, so the answer is NO.
        Assert.Equal("{\"d\":\"E\"}", b.CallPatient("PT000101", "1001"));
        b.SignIn("HO9");
        Assert.Equal("{\"d\":\"NO\"}", b.CallPatient("PT000101", "1001"));
    }
}
