namespace HelpDesck
{
    public partial class Registro
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txtDni;
        protected global::System.Web.UI.WebControls.TextBox txtNombre;
        protected global::System.Web.UI.WebControls.TextBox txtCelular;
        protected global::System.Web.UI.WebControls.DropDownList ddlIpress;
        protected global::System.Web.UI.WebControls.DropDownList ddlCondicion;
        protected global::System.Web.UI.WebControls.DropDownList ddlNivel;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.TextBox txtCorreo;
        protected global::System.Web.UI.HtmlControls.HtmlButton btnRegistrarSubmit;
        protected global::System.Web.UI.WebControls.Label lblMensaje;
    }
}
