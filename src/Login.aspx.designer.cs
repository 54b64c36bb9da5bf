namespace HelpDesck
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Image imgLogo;
        protected global::System.Web.UI.UpdatePanel upLogin;
        protected global::System.Web.UI.WebControls.TextBox txtDni;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.CheckBox chkMonitor;
        protected global::System.Web.UI.WebControls.Button btnIngresar;
        protected global::System.Web.UI.WebControls.Label lblMensaje;
    }
}
