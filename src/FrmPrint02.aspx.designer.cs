namespace UI.MelriNo.Web
{
    public partial class FrmPrint02
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox TBEDate;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.DropDownList DDLBgtDep;
        protected global::System.Web.UI.WebControls.CheckBox CBBgt;
        protected global::System.Web.UI.WebControls.CheckBox CBBgtMonth;
        protected global::System.Web.UI.WebControls.CheckBox CBActRP;
        protected global::System.Web.UI.WebControls.CheckBox CBActTP;
        protected global::System.Web.UI.WebControls.CheckBox CBAccRP;
        protected global::System.Web.UI.WebControls.CheckBox CBAccTP;
        protected global::System.Web.UI.WebControls.CheckBox CBDelOulMoneyZero;
        protected global::System.Web.UI.WebControls.CheckBox CBColMerge;
        protected global::System.Web.UI.WebControls.ListBox DDLPlan;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdfDownloadToken;
        protected global::System.Web.UI.WebControls.Button BtnPrint;
        protected global::ComponentArt.Web.UI.Calendar UCEDate;
    }
}
