/*
 * Holds a logger and three settings taken from the application's appSettings when the BRRCode type
 * is first initialized.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using BrilaTro.Entity;
using Newtonsoft.Json;
using BrilaTro.Common;
using System.Configuration;
using System.Data.OleDb;
using log4net;
namespace BrilaTro.DataProject
{
    public class BRRCode
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A key missing from appSettings leaves its field null, and these three values are read
        /// only once, at type initialization.
        /// </summary>
        private static string connString = System.Configuration.ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = System.Configuration.ConfigurationManager.AppSettings["ERPDB"];
        private static string Type = System.Configuration.ConfigurationManager.AppSettings["Type"];
    }
}
