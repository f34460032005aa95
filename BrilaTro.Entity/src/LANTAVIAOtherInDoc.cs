/*
 * A header keyed by ID with user, work point, time and two update flags, holding lines in details,
 * which starts empty; each line names a detail by DetailID with quantity and amount.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAOtherInDoc
    {
        public string ID { get; set; }
        public string User { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }
        public DateTime MTime { get; set; }

        public bool UpdateTodoQuantity { get; set; }
        public List<LANTAVIAOtherInDocs> details = new List<LANTAVIAOtherInDocs>();
    }

    public class LANTAVIAOtherInDocs
    {
        public string DetailID;

        public string Sequence;

        public decimal Quantity;
        public decimal Amount;

        /// <summary>
        /// IsSuccess and Message sit on each line, so one header can hold a different outcome per
        /// line.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string LogIds { get; set; }
    }
}
