/*
 * Two header-and-lines shapes. LANTAVIAOtherOutDoc is keyed by ID, and its lines name existing
 * details by DetailID with quantity, amount and a per-line success flag and message;
 * LANTAVIAOtherOutCreateDoc instead carries department and warehouse codes, and its lines carry an
 * item code, batch and project fields and ten free text attributes. Both detail lists start empty.
 */
using System;
using System.Collections.Generic;

namespace BrilaTro.Entity
{
    public class LANTAVIAOtherOutDoc
    {
        public string ID { get; set; }
        public string User { get; set; }
        public DateTime MTime { get; set; }
        public string WorkPoint { get; set; }
        public bool UpdateStock { get; set; }

        public bool UpdateTodoQuantity { get; set; }
        public List<LANTAVIAOtherOutDocs> details = new List<LANTAVIAOtherOutDocs>();
    }

    public class LANTAVIAOtherOutDocs
    {
        public string DetailID;

        public string Sequence;

        public decimal Quantity;

        public decimal Amount;

        /// <summary>
        /// Defaults to false, so a line reads as unsuccessful until something sets it.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string LogIds { get; set; }
    }

    public class LANTAVIAOtherOutCreateDoc
    {
        public string DepCode;
        public string WHCode;
        public string User;
        public string WorkPoint;
        /// <summary>
        /// This header has UpdateStock but no UpdateTodoQuantity.
        /// </summary>
        public bool UpdateStock;
        public DateTime MTime;
        public List<LANTAVIAOtherOutCreateDocs> details = new List<LANTAVIAOtherOutCreateDocs>();
    }

    public class LANTAVIAOtherOutCreateDocs
    {
        public string Sequence;
        public string InvCode;
        public decimal Quantity;
        public decimal Amount;
        public string ProjectCode;
        public string Version;
        public string Brand;
        public string BatchCode;
        public string cFree1;
        public string cFree2;
        public string cFree3;
        public string cFree4;
        public string cFree5;
        public string cFree6;
        public string cFree7;
        public string cFree8;
        public string cFree9;
        public string cFree10;
    }
}
