namespace TSMockup
{
	public partial class TSMockup
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm frmTSMockup;
		protected global::System.Web.UI.WebControls.HyperLink hylHelp;
		protected global::System.Web.UI.WebControls.HyperLink hylVersion;
		protected global::System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
		protected global::System.Web.UI.WebControls.Label lblEANFrom;
		protected global::System.Web.UI.WebControls.TextBox txtEANFrom;
		protected global::System.Web.UI.WebControls.DropDownList ddlEANFrom;
		protected global::System.Web.UI.WebControls.Label lblEANTo;
		protected global::System.Web.UI.WebControls.TextBox txtEANTo;
		protected global::System.Web.UI.WebControls.DropDownList ddlEANTo;
		protected global::System.Web.UI.WebControls.Label lblEndpoint;
		protected global::System.Web.UI.WebControls.DropDownList ddlEndPoint;
		protected global::System.Web.UI.WebControls.Button butSendFile;
		protected global::System.Web.UI.WebControls.Label lblIOC;
		protected global::System.Web.UI.WebControls.DropDownList ddlIOC;
		protected global::System.Web.UI.WebControls.Button butSendTxtbox;
		protected global::System.Web.UI.WebControls.Label labXmlFile;
		protected global::System.Web.UI.WebControls.FileUpload fulDocument;
		protected global::System.Web.UI.WebControls.Button butCopy;
		protected global::System.Web.UI.WebControls.Label labDummy;
		protected global::System.Web.UI.WebControls.TextBox txtDocument;
		protected global::System.Web.UI.WebControls.Label lblCertificate;
		protected global::System.Web.UI.WebControls.DropDownList ddlCert;
		protected global::System.Web.UI.WebControls.Label labDummy2;
		protected global::System.Web.UI.WebControls.TextBox txtCertSubject;
		protected global::System.Web.UI.WebControls.Panel panMessage;
		protected global::System.Web.UI.WebControls.TextBox txtMessage;
		protected global::System.Web.UI.WebControls.Label labXmlDocument;
		protected global::System.Web.UI.WebControls.Panel panXmlDocument;
		protected global::System.Web.UI.WebControls.TextBox txtXmlDocument;
		protected global::System.Web.UI.WebControls.Label lblResult;
		protected global::System.Web.UI.WebControls.Panel panResult;
		protected global::System.Web.UI.WebControls.TextBox txtResult;
	}
}
