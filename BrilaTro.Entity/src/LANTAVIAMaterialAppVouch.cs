/*
 * A flat request of one code with user, work point and time, and no lines.
 */
using System;

namespace BrilaTro.Entity
{
    public class LANTAVIAMaterialAppVouch
    {
        public string MOApplyCode;
        public string User;
        public string WorkPoint;
        public DateTime MTime;
      

    }
}
