using System.Data;

namespace Cylaza.Mediware.CAS.Domain
{
    public class BillingBLL
    {
        /// <summary>Hospital code, mobile number and patient name of the patient's bill.</summary>
        public DataTable GetPatientDetailsFromBillno(string sPtNo, string sBmNo, string sMobileNo)
        {
            return DataAccess.GetDataTable("SELECT B.MH_CODE, B.BMC_MOBILENO, P.PTC_NAME FROM BM_BILL B JOIN PT_PATIENT P ON P.PT_NO = B.PT_NO"
                + " WHERE B.PT_NO = @p0 AND B.BM_NO = @p1 AND (@p2 = '' OR B.BMC_MOBILENO = @p2)", sPtNo, sBmNo, sMobileNo);
        }
    }
}
