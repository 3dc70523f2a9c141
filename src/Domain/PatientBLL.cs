using System;
using System.Configuration;
using System.Data;
using System.Linq;

namespace Cylaza.Mediware.CAS.Domain
{
    public class PatientBLL
    {
        /// <summary>
        /// The patients whose numbers are in sPatientNos, joined as a','b; each other argument
        /// narrows them when it has a value.
        /// </summary>
        public DataTable GetPatientById(string sPatientNos, string sPtName, string sServNo, string sIpNo, string sMobileNo)
        {
            return DataAccess.GetDataTable("SELECT DISTINCT P.PT_NO, P.PTC_NAME, P.PTC_SERVNO FROM PT_PATIENT P LEFT JOIN BM_BILL B ON B.PT_NO = P.PT_NO"
                + " WHERE P.PT_NO = ANY(@p0) AND (@p1 = '' OR P.PTC_NAME = @p1) AND (@p2 = '' OR P.PTC_SERVNO = @p2) AND (@p3 = '' OR B.IP_NO = @p3) AND (@p4 = '' OR B.BMC_MOBILENO = @p4)",
                sPatientNos.Split(new string[] { "','" }, StringSplitOptions.None), sPtName, sServNo, sIpNo, sMobileNo);
        }

        /// <summary>
        /// The stored form of a typed patient number: upper case, and a number typed as digits
        /// alone gets the PatientNoPrefix setting and is padded to six digits.
        /// </summary>
        public string PatientNumberConvert(string sPatientNo)
        {
            sPatientNo = sPatientNo.Trim().ToUpper();
            if (sPatientNo.Length > 0 && sPatientNo.All(char.IsDigit))
            {
                sPatientNo = ConfigurationManager.AppSettings["PatientNoPrefix"] + sPatientNo.PadLeft(6, '0');
            }
            return sPatientNo;
        }
    }
}
