namespace HelpDesck
{
    public partial class listado
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblNombreUsuario;
        protected global::System.Web.UI.WebControls.Button btnLogout;
        protected global::System.Web.UI.WebControls.GridView gvConsultas;
        protected global::System.Web.UI.WebControls.Label lblKpiTotal;
        protected global::System.Web.UI.WebControls.Label lblKpiRespondidos;
        protected global::System.Web.UI.WebControls.Label lblKpiPendientes;
        protected global::System.Web.UI.WebControls.TextBox txtDniModal;
        protected global::System.Web.UI.WebControls.DropDownList ddlTipoPregunta;
        protected global::System.Web.UI.WebControls.TextBox txtObservacion;
        protected global::System.Web.UI.WebControls.FileUpload fuArchivo;
        protected global::System.Web.UI.WebControls.Button btnGuardar;
        protected global::System.Web.UI.WebControls.Label lblMensajeModal;
    }
}
