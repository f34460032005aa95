/*
 * A flat request of one ID with user, time and work point, plus two flags that read false unless
 * set.
 */
using System;

namespace BrilaTro.Entity
{
    public class ICSMOIssueDocApprove
    {
        public string ID { get; set; }
        public string User { get; set; }
        public DateTime MTime { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }
        public bool UpdateTodoQuantity { get; set; }
    }
}
