namespace talrenix.dk.Transportlag.TSElektroniskArkiv
{
    public partial class TSElektroniskArkiv
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmElektroniskArkiv;
        protected global::System.Web.UI.WebControls.HyperLink hylType;
        protected global::System.Web.UI.WebControls.HyperLink hylVersion;
        protected global::System.Web.UI.WebControls.HyperLink hylXml;
        protected global::System.Web.UI.WebControls.TreeView tvAppResponse;
        protected global::System.Web.UI.WebControls.TreeView tvTiff;
        protected global::System.Web.UI.WebControls.Panel panMessage;
        protected global::System.Web.UI.WebControls.Label lblMessage;
    }
}
