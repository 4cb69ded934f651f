namespace talrenix.dk.Transportlag.TSElektroniskArkiv
{
    public partial class ShowImage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmShowImage;
    }
}
