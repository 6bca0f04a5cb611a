/*
 * Checks that a report page opened without a session shows the sign-in form instead of the report,
 * and that posting that form through Press lands on the requested page.
 */
using Xunit;

namespace MelriNo.Tests
{
    [Collection("stack")]
    public class SignInTests
    {
        [Fact]
        public void PageOpenedWithoutSignInLandsOnTheSignInPage()
        {
            var browser = new Browser();
            string page = browser.Open("FrmPrint02.aspx?Mode=2&RptFlag=52");
            Assert.Contains("name=\"user\"", page);
            Assert.DoesNotContain("DDLPlan", page);
            browser.Press("Sign in", Browser.P("user", "tester"), Browser.P("year", "115"), Browser.P("unit", "D02"), Browser.P("team", "T1"));
            Assert.Contains("id=\"DDLPlan\"", browser.Page);
        }
    }
}
