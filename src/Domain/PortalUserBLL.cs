using System.Data;

namespace Cylaza.Mediware.CAS.Domain
{
    public class PortalUserBLL
    {
        /// <summary>The settings row of the patient app sAppName.</summary>
        public DataTable GetMobAppSettings(string sAppName)
        {
            return DataAccess.GetDataTable("SELECT MSC_HOSTIPADDRESS, MSC_CHATBOTSENDURL FROM MSC_MOBAPPSETTINGS WHERE MSC_APPNAME = @p0", sAppName);
        }

        /// <summary>
        /// The tests with results (PD_CODE, BMC_SLNO) of the patient's bill, in BMC_SLNO order;
        /// each other argument narrows them when it has a value.
        /// </summary>
        public DataTable GetLabBillDetailsChatbot(string sBmNo, string sPtNo, string sBmcSlno, string sHoCode, string sPdCode, string sPgCode, string sSmcSlno, string sResStat)
        {
            return DataAccess.GetDataTable("SELECT T.PD_CODE, T.BMC_SLNO FROM TSC_TESTSTATUS T JOIN BM_BILL B ON B.BMC_SLNO = T.BMC_SLNO JOIN PD_TEST D ON D.PD_CODE = T.PD_CODE"
                + " WHERE B.BM_NO = @p0 AND B.PT_NO = @p1 AND T.TSC_RESSTAT <> 'N' AND (@p2 = '' OR T.BMC_SLNO = @p2) AND (@p3 = '' OR B.MH_CODE = @p3)"
                + " AND (@p4 = '' OR T.PD_CODE = @p4) AND (@p5 = '' OR D.PG_CODE = @p5) AND (@p6 = '' OR T.SMC_SLNO = @p6) AND (@p7 = '' OR T.TSC_RESSTAT = @p7)"
                + " ORDER BY T.BMC_SLNO, T.BMC_CNT", sBmNo, sPtNo, sBmcSlno, sHoCode, sPdCode, sPgCode, sSmcSlno, sResStat);
        }

        /// <summary>The tests with results of the patient's bill, with the bill's email address.</summary>
        public DataTable GetLabDetailsForEmail(string sBmcSlno, string sPtNo)
        {
            return DataAccess.GetDataTable("SELECT T.BMC_CNT AS Bmc_Cnt, T.PD_CODE AS Pd_Code, T.TSC_PDCODESUB AS Tsc_Pdcodesub, D.PDC_TESTREPTYPE AS Pdc_Testreptype, G.PGC_DESC, B.BMC_EMAIL AS bmc_email"
                + " FROM TSC_TESTSTATUS T JOIN BM_BILL B ON B.BMC_SLNO = T.BMC_SLNO JOIN PD_TEST D ON D.PD_CODE = T.PD_CODE JOIN PG_LABGROUP G ON G.PG_CODE = D.PG_CODE"
                + " WHERE T.BMC_SLNO = @p0 AND B.PT_NO = @p1 AND T.TSC_RESSTAT <> 'N' ORDER BY T.BMC_CNT", sBmcSlno, sPtNo);
        }
    }
}
