// Stand-in for the commercial ComponentArt Calendar control (not to be had here): a plain WebControl that
// renders nothing; the pages read their dates from the text boxes beside it.
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public class Calendar : WebControl
    {
    }
}
