/*
 * A flat request of one ID and a Type string with user, time and work point, plus two update flags
 * that read false unless set.
 */
using System;

namespace BrilaTro.Entity
{
    public class ICSRD1011
    {
        public string ID { get; set; }
        public string User { get; set; }
        public string Type { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }
        public DateTime MTime { get; set; }
        public bool UpdateTodoQuantity { get; set; }
    }


}
