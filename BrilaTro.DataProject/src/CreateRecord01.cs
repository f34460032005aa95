/*
 * Declares an internal class with only an empty public constructor and no fields, methods or
 * state.
 */
using BrilaTro.Entity;
using BrilaTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

using System.Data.SqlClient;

namespace BrilaTro.DataProject
{
    class CreateRecord01
    {
        public CreateRecord01()
        {
        }
    }
}
