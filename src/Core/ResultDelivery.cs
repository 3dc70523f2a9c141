using System;
using System.Collections.Generic;

namespace Cylaza.Mediware.CAS.Core
{
    /// <summary>One test result handed over: which test, who delivered it, to whom and when.</summary>
    public class ResultDelivery
    {
        public string BMCSlno { get; set; }
        public string BMCcnt { get; set; }
        public string PGcode { get; set; }
        public string PDcode { get; set; }
        public string PDcodeSub { get; set; }
        public string DeliveredBy { get; set; }
        public string DeliveredTo { get; set; }
        public DateTime DeliveredTime { get; set; }
        public string TSCtransmode { get; set; }
        public string TSCtype { get; set; }
    }

    /// <summary>The results of one delivery save.</summary>
    public class ReadyToDeliverResults
    {
        public List<ResultDelivery> ListItems { get; set; }
    }
}
