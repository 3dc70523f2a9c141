<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="LR_ResultPrintHome" Title="Result Print" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<style>
    body { font: 13px sans-serif; } fieldset { margin: 4px 0; } table.list td, table.list th, #tests td { border: 1px solid #ccc; padding: 3px; }
    .msg { padding: 4px; border: 1px solid; } .Error { color: #a00; } .Warning { color: #a60; } .Info { color: #060; }
</style>
<script>
    function ShowError(kind, text) { $('#divMsg').attr('class', 'msg ' + kind).text(kind + ': ' + text).show(); }
    function SetHid(ctl, hid) { $('[id$=_' + hid + ']').val(ctl.value); }
    function SetDialog() { $('#DivReportDelivery').dialog({ modal: true, width: 460, title: 'Result delivery', appendTo: 'form' }); }
    function PrintPreview(url) { window.open(url, '_blank'); }
    function SentEmail(ptno) { window.open('ResultPrintPreview.aspx?Page=Email&PtNo=' + encodeURIComponent(ptno), '_blank'); }
    // Ticks the bill's tests and keeps the ticked bills' patient and bill numbers in hidnPtNo and hidBmNo.
    function SelectBill(chk) {
        $('[id$=_tblItem] tr').eq($('[name$="$chkItems"]').index(chk)).find('[id*=_chkTest_]').prop('checked', chk.checked);
        var pts = [], bills = [];
        $('[name$="$chkItems"]:checked').each(function () {
            var tr = $(this).closest('tr');
            pts.push(tr.find('[name$="$hidPatientNo"]').val()); bills.push(tr.find('[name$="$hidBillNo"]').val());
        });
        $('[id$=_hidnPtNo]').val(pts.join(',')); $('[id$=_hidBmNo]').val(bills.join(','));
    }
    function ClickTr(tr) {
        var chk = $(tr).find('[name$="$chkItems"]')[0];
        chk.checked = !chk.checked;
        $('[id$=_hidBmcSlnoCommon]').val($(tr).find('[name$="$hidBillSlno"]').val());
        SelectBill(chk);
    }
    function CallPatient(btn) {
        var tr = $(btn).closest('tr');
        $.ajax({ type: 'POST', url: 'ResultPrintHome.aspx/CallPatient', contentType: 'application/json; charset=utf-8', dataType: 'json',
            data: JSON.stringify({ Ptid: tr.find('[name$="$hidPatientNo"]').val(), Billslno: tr.find('[name$="$hidBillSlno"]').val() }),
            success: function (r) {
                var m = { S: ['Info', 'Patient called to the room display'], NO: ['Warning', 'No room is set up for this HO'],
                    E: ['Warning', 'Session expired, please sign in again'], F: ['Error', 'Could not call the patient'] }[r.d];
                ShowError(m[0], m[1]);
            },
            error: function () { ShowError('Error', 'Could not call the patient'); } });
    }
    $(function () {
        $('[id$=_txtFdate],[id$=_txtTdate]').datepicker({ dateFormat: 'dd/mm/yy' });
        $('#ContentPlaceHolder1_RptDetails_chkAll').change(function () {
            var c = this.checked;
            $('[name$="$chkItems"]').each(function () { this.checked = c; SelectBill(this); });
        });
    });
</script>
<div id="divMsg" style="display:none"></div>
<fieldset><legend>Result Print</legend>
    From <input type="text" id="txtFdate" runat="server" size="10" /> To <input type="text" id="txtTdate" runat="server" size="10" />
    Type <select onchange="SetHid(this,'hidType')"><option value="">All</option><option>OP</option><option>IP</option></select>
    Priority <select onchange="SetHid(this,'hidPriority')"><option value="">All</option><option value="R">Routine</option><option value="U">Urgent</option></select>
    Print <select onchange="SetHid(this,'hidPrint')"><option value="">All</option><option>Printed</option><option>NotPrinted</option></select>
    Result <select onchange="SetHid(this,'hidverification')"><option value="">All</option><option value="V">Verified</option><option value="E">Entered</option><option value="N">No result</option></select>
    Patient type <input type="text" id="txtpatType" runat="server" size="6" onchange="SetHid(this,'hidPattype')" />
    Hospital <input type="text" id="txthospital" runat="server" size="6" onchange="SetHid(this,'hidhospital')" />
    Nursing stations <input type="text" size="8" onchange="SetHid(this,'hdnNSCode')" />
    <input type="hidden" id="hidType" runat="server" /><input type="hidden" id="hidPriority" runat="server" /><input type="hidden" id="hidPrint" runat="server" />
    <input type="hidden" id="hidverification" runat="server" /><input type="hidden" id="hidPattype" runat="server" /><input type="hidden" id="hidhospital" runat="server" />
    <input type="hidden" id="hdnNSCode" runat="server" />
    <input type="button" id="btnfilter" runat="server" value="Filter" onserverclick="btnfilter_ServerClick" />
</fieldset>
<fieldset><legend>Advanced search</legend>
    Patient no <input type="text" id="txtAptno" runat="server" size="10" /> Name <input type="text" id="txtadvptname" runat="server" size="12" />
    Sample no <input type="text" id="txtadvsampleno" runat="server" size="8" /> Bill no <input type="text" id="txtadvbillno" runat="server" size="8" />
    IP no <input type="text" id="txtadvipno" runat="server" size="8" /> Mobile <input type="text" id="txtMobileNo" runat="server" size="10" />
    Service no <input type="text" id="txtSeriveNo" runat="server" size="8" />
    Clinic <select id="cmbClinic" runat="server"><option value="">All</option></select>
    <input type="button" id="btnAdvearch" runat="server" value="Search" onserverclick="btnAdvearch_ServerClick" />
</fieldset>
<fieldset>
    <label><input type="checkbox" id="chkNABL" runat="server" /> NABL</label>
    <label><input type="checkbox" id="chkShowInterpretation" runat="server" /> Show interpretation</label>
    <label><input type="checkbox" id="chkLandscape" runat="server" /> Landscape</label>
    <input type="button" id="btnpreview" runat="server" value="Preview" onserverclick="btnpreview_ServerClick" />
    <input type="button" id="btnprint" runat="server" value="Print" onserverclick="btnprint_ServerClick" />
    <input type="button" id="btnprinted" runat="server" value="Reprint" onserverclick="btnprinted_ServerClick" />
    <input type="button" id="btnTempPrint" runat="server" value="Deliver" onserverclick="btnTempPrint_ServerClick" />
    <input type="button" id="btnCombiendPrint" runat="server" value="Combined print" onserverclick="btnCombiendPrint_ServerClick" />
    <input type="button" id="btnprintIndex" runat="server" value="Print index" onserverclick="btnprintIndex_ServerClick" />
    <input type="button" id="btnEmail" runat="server" value="Email" onserverclick="btnEmail_ServerClick" />
    <input type="button" id="btnChatbotSend" runat="server" value="Chatbot send" onserverclick="btnChatbotSend_ServerClick" />
    <input type="hidden" id="hidnPtNo" runat="server" /><input type="hidden" id="hidBmcSlnoCommon" runat="server" />
    <input type="hidden" id="hidBmNo" runat="server" /><input type="hidden" id="hidCallPatientReq" runat="server" />
</fieldset>
<asp:Repeater ID="RptDetails" runat="server" OnItemDataBound="RptDetails_ItemDataBound">
    <HeaderTemplate><table class="list"><tr>
        <td id="tdselhead" runat="server"><input type="checkbox" id="ContentPlaceHolder1_RptDetails_chkAll" /></td>
        <th>Bill no</th><th>Date</th><th>Patient no</th><th>Name</th><th>Mobile</th>
        <td id="TdCallPatientHeader" runat="server">Call</td></tr></HeaderTemplate>
    <ItemTemplate><tr id="trdata" runat="server">
        <td id="tddata" runat="server"><input type="checkbox" id="chkItems" runat="server" onclick="SelectBill(this)" />
            <input type="hidden" id="hidBillSlno" runat="server" value='<%# Eval("BMC_SLNO") %>' /><input type="hidden" id="hidBillNo" runat="server" value='<%# Eval("BM_NO") %>' />
            <input type="hidden" id="hidPatientNo" runat="server" value='<%# Eval("PT_NO") %>' /><input type="hidden" id="hidMobileNo" runat="server" value='<%# Eval("MOBILE") %>' />
            <input type="hidden" id="hidBillDate" runat="server" value='<%# Eval("BM_DATE", "{0:dd/MM/yyyy}") %>' /><input type="hidden" id="hidptname" runat="server" value='<%# Eval("PTC_NAME") %>' /></td>
        <td runat="server"><%# Eval("BM_NO") %></td><td runat="server"><%# Eval("BM_DATE", "{0:dd/MM/yyyy}") %></td><td runat="server"><%# Eval("PT_NO") %></td>
        <td runat="server"><%# Eval("PTC_NAME") %></td><td runat="server"><%# Eval("MOBILE") %></td>
        <td id="tdItemBtn" runat="server"><input type="button" value="Call" onclick="CallPatient(this)" /></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<div id="tests"><asp:PlaceHolder ID="plhtests" runat="server" /></div>
<div id="DivReportDelivery" style="display:none">
    Patient no <b id="lblPtNo" runat="server"></b>, name <b id="lblPtName" runat="server"></b>, bill no <b id="lblBillNo" runat="server"></b><br />
    Delivered by <b id="lblDeliverdBy" runat="server"></b><br />
    Delivered to <input type="text" id="txtDeliveredTo" runat="server" />
    <input type="button" id="btnSaveResultDelivery" runat="server" value="Save and print" onserverclick="btnSaveResultDelivery_ServerClick" />
    <input type="button" id="BtnTempPrinting" runat="server" value="Print only" onserverclick="BtnTempPrinting_ServerClick" />
</div>
</asp:Content>
