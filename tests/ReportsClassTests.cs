/*
 * Calls ReportsClass.GetTMAccDT directly, on a connection built from the first connection string
 * in src/Web.config, and compares its rows, flattened by Lines, with the accounting payments
 * expected up to a given date.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UI.MelriNo.Web;
using Xunit;

namespace MelriNo.Tests
{
    [Collection("stack")]
    public class ReportsClassTests
    {
        [Fact]
        public void AccountingPaymentsUpToADate()
        {
            string connection = XDocument.Load(Path.Combine(Stack.Root, "src", "Web.config")).Descendants("add")
                .First(e => e.Attribute("connectionString") != null).Attribute("connectionString").Value;
            using (var cn = new SqlConnection(connection))
            {
                cn.Open();
                // passed entries of voucher kind 3 and up, not of exchange kind 4: 700 - 100 actual and 250 advance by 06/30
                DataTable dt = ReportsClass.GetTMAccDT(115, "115/06/30", cn, null);
                Assert.Equal(new[] { "P-020101|D02|3-11|250|600", "P-020101|D03|3-11|0|80" }, Lines(dt));
                // A later end date also brings in entries paid after June, among them another
                // plan's.
                dt = ReportsClass.GetTMAccDT(115, "2026/12/31", cn, null);
                Assert.Equal(new[] { "P-020101|D02|3-11|250|600", "P-020101|D02|3-21|0|2000", "P-020101|D03|3-11|0|80", "P-020109|D02|3-11|0|40" }, Lines(dt));
            }
        }

        /// <summary>
        /// Rows are sorted as joined text so the query's row order doesn't matter.
        /// </summary>
        private static string[] Lines(DataTable dt) => dt.Rows.Cast<DataRow>()
            .Select(r => string.Join("|", r["acvPlanCode"], r["acvBgtDepCode"], r["acvOutlayCode"], r["暫付數"], r["實支數"])).OrderBy(s => s).ToArray();
    }
}
