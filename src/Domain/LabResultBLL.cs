using System;
using System.Collections.Generic;
using System.Data;
using Cylaza.Mediware.CAS.Core;

namespace Cylaza.Mediware.CAS.Domain
{
    /// <summary>Lab results: the print list, print and delivery marks, and the room display.</summary>
    public class LabResultBLL
    {
        /// <summary>
        /// The bills with tests in the date range, narrowed by each filter that has a value, and
        /// by sWhereCrit, the advanced search fragment, appended as it is.
        /// </summary>
        public DataTable GetResultPrintBills(DateTime FromDate, DateTime ToDate, string sType, string sPriority, string sPrint, string sVerification, string sPatType, string sHospital, string sNSCode, string sWhereCrit, string sBmcSlno)
        {
            return DataAccess.GetDataTable("SELECT DISTINCT BMC_SLNO, BM_NO, BM_DATE, PT_NO, PTC_NAME, MOBILE, IP_NO FROM VW_LABRESULTLIST"
                + " WHERE BM_DATE BETWEEN @p0 AND @p1 AND (@p2 = '' OR BM_TYPE = @p2) AND (@p3 = '' OR BM_PRIORITY = @p3)"
                + " AND (@p4 = '' OR (@p4 = 'Printed' AND TSC_PRINTSTAT = 'Y') OR (@p4 = 'NotPrinted' AND TSC_PRINTSTAT <> 'Y'))"
                + " AND (@p5 = '' OR TSC_RESSTAT = @p5) AND (@p6 = '' OR BM_PATTYPE = @p6) AND (@p7 = '' OR MH_CODE = @p7)"
                + " AND (@p8 = '' OR BM_NSCODE = ANY(string_to_array(@p8, ','))) AND (@p9 = '' OR BMC_SLNO = @p9) "
                + sWhereCrit + " ORDER BY BM_DATE, BM_NO",
                FromDate.Date, ToDate.Date, sType, sPriority, sPrint, sVerification, sPatType, sHospital, sNSCode, sBmcSlno);
        }

        /// <summary>The tests of the bills, in bill and line order.</summary>
        public DataTable GetResultPrintTests(string[] arrBmcSlno)
        {
            return DataAccess.GetDataTable("SELECT T.BMC_SLNO, T.BMC_CNT, B.BM_NO, B.PT_NO, T.PD_CODE, T.TSC_PDCODESUB, D.PDC_NAME, D.PDC_TESTREPTYPE, D.PG_CODE, T.SMC_SLNO, T.TSC_RESSTAT, T.TSC_PRINTSTAT, T.TSC_DELIVSTAT"
                + " FROM TSC_TESTSTATUS T JOIN BM_BILL B ON B.BMC_SLNO = T.BMC_SLNO JOIN PD_TEST D ON D.PD_CODE = T.PD_CODE"
                + " WHERE T.BMC_SLNO = ANY(@p0) ORDER BY T.BMC_SLNO, T.BMC_CNT", (object)arrBmcSlno);
        }

        /// <summary>
        /// Records who delivered each result, to whom and when, with its delivery and cancel
        /// marks; false when it could not be saved.
        /// </summary>
        public bool UpdateResultDeliveryStatus(ReadyToDeliverResults objResultDelivery, char cDeliveryStat, char cCancelStat)
        {
            try
            {
                List<object[]> lstValues = new List<object[]>();
                foreach (ResultDelivery objItem in objResultDelivery.ListItems)
                {
                    lstValues.Add(new object[] { cDeliveryStat.ToString(), cCancelStat.ToString(), objItem.DeliveredBy, objItem.DeliveredTo, objItem.DeliveredTime, objItem.TSCtransmode, objItem.TSCtype, objItem.BMCSlno, objItem.BMCcnt, objItem.PDcode, objItem.PDcodeSub });
                }
                DataAccess.Execute("UPDATE TSC_TESTSTATUS SET TSC_DELIVSTAT = @p0, TSC_DELIVCANCEL = @p1, TSC_DELIVBY = @p2, TSC_DELIVTO = @p3, TSC_DELIVTIME = @p4, TSC_TRANSMODE = @p5, TSC_TYPE = @p6"
                    + " WHERE BMC_SLNO = @p7 AND BMC_CNT = @p8 AND PD_CODE = @p9 AND TSC_PDCODESUB = @p10", lstValues);
                return true;
            }
            catch (Exception ex)
            {
                new GenFunction().AddToLogFile("Method : UpdateResultDeliveryStatus , Exception: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the print status of the rows (BmcSlno, BmcCnt, PdCode, PdSubCode): true when a
        /// test was marked, false when none matched, the error message on a fault.
        /// </summary>
        public object UpdatePrintStatus(DataTable dtData, string sPrintStat)
        {
            return Execute("UPDATE TSC_TESTSTATUS SET TSC_PRINTSTAT = @p0, TSC_PRINTTIME = now() WHERE BMC_SLNO = @p1 AND BMC_CNT = @p2 AND PD_CODE = @p3 AND TSC_PDCODESUB = @p4", dtData, sPrintStat);
        }

        /// <summary>Logs a print of each of the rows as UpdatePrintStatus takes them; answers as it does.</summary>
        public object InsertDupPrintLog(DataTable dtData, string sPrintStat)
        {
            return Execute("INSERT INTO TSC_DUPPRINTLOG (TDP_PRINTSTAT, BMC_SLNO, BMC_CNT, PD_CODE, TSC_PDCODESUB) VALUES (@p0, @p1, @p2, @p3, @p4)", dtData, sPrintStat);
        }

        private object Execute(string sSql, DataTable dtData, string sPrintStat)
        {
            try
            {
                List<object[]> lstValues = new List<object[]>();
                foreach (DataRow dr in dtData.Rows)
                {
                    lstValues.Add(new object[] { sPrintStat, dr["BmcSlno"], dr["BmcCnt"], dr["PdCode"], dr["PdSubCode"] });
                }
                return DataAccess.Execute(sSql, lstValues) > 0;
            }
            catch (Exception ex)
            {
                new GenFunction().AddToLogFile("Method : LabResultBLL.Execute , Exception: " + ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>The rooms (TRN_SLNO) of the HO code.</summary>
        public DataTable GetRoomsforlabResult(string sHoCode)
        {
            return DataAccess.GetDataTable("SELECT TRN_SLNO, TRN_NAME FROM TRN_ROOM WHERE TRN_HOCODE = @p0 ORDER BY TRN_SLNO", sHoCode);
        }

        /// <summary>Queues the patient of the bill on the room's display.</summary>
        public bool TV_SavePatient(string sPtId, string sBillSlno, string sTrnSlno)
        {
            return DataAccess.Execute("INSERT INTO TV_PATIENTQUEUE (PT_NO, BMC_SLNO, TRN_SLNO) VALUES (@p0, @p1, @p2)", new List<object[]> { new object[] { sPtId, sBillSlno, sTrnSlno } }) == 1;
        }
    }
}
