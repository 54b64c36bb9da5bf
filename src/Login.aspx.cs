/*
 * Signs a user in by DNI and password. The monitor checkbox decides whether the lookup in
 * tb_usuarios requires dite = 1 or dite = 0, and the stored password is checked with
 * variablepublica.ClaveCorrecta. On success the code fills the session keys that listado reads and
 * runs a client-side welcome modal. On any failure it shows a message in lblMensaje instead. Each
 * click opens its own connection inside a using block.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;

namespace HelpDesck
{
    public partial class Login : System.Web.UI.Page
    {
        MySqlConnection con = new MySqlConnection();
        MySqlCommand comando = new MySqlCommand();
        public MySqlDataReader dr;

        // Cadena de conexión
        string cadenaconexion = "server=" + variablepublica.ServerMysql + "; user=" + variablepublica.UsuarioMysql + "; password=" + variablepublica.ClaveMysql + "; database=" + variablepublica.BdMysql;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The label is hidden only on the first request; on postbacks it keeps whatever state
            // the click handler last gave it.
            if (!IsPostBack)
            {
                lblMensaje.Visible = false;
            }
        }

         protected void btnLogin_Click(object sender, EventArgs e)
        {
            // Both inputs are trimmed, so a password typed with a trailing space is compared as if
            // the space were not there, the same way Registro stores it.
            string dni = txtDni.Text.Trim();
            string password = txtPassword.Text.Trim();
            bool esMonitor = chkMonitor.Checked;

            // Because the values are already trimmed, input made only of spaces counts as empty
            // and stops here before any database work.
            if (string.IsNullOrEmpty(dni) || string.IsNullOrEmpty(password))
            {
                lblMensaje.Text = "Por favor, ingrese su DNI y contraseña.";
                lblMensaje.Visible = true;
                return;
            }

            try
            {
                using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
                {
                    mConexion.Open();

                    string consulta = "";
                    // The checkbox must match the stored flag. A user with dite = 1 finds no row
                    // with the box unchecked, and a user with dite = 0 finds none with it checked,
                    // so both cases fall to the error branch.
                    if (esMonitor)
                    {
                        consulta = "SELECT dni, nombre, dite, password FROM tb_usuarios WHERE dni = @DNI AND dite = 1";
                    }
                    else 
                    {
                        consulta = "SELECT dni, nombre, dite, password FROM tb_usuarios WHERE dni = @DNI and dite = 0";
                    }

                    using (MySqlCommand command = new MySqlCommand(consulta, mConexion))
                    {
                        command.Parameters.AddWithValue("@DNI", dni);

                        using (MySqlDataReader dr = command.ExecuteReader())
                        {
                            // Read is false when no row matches, and the && then skips the
                            // password check. The stored value is the one Registro wrote through
                            // variablepublica.CifrarClave.
                            if (dr.Read() && variablepublica.ClaveCorrecta(password, dr["password"].ToString()))
                            {
                                string nombreCompleto = dr["nombre"].ToString().ToUpper();
                                // The hh:mm:ss tt pattern gives a 12-hour time with the culture's
                                // AM/PM designator, for example 14:05:09 becomes 02:05:09 PM where
                                // that designator is PM.
                                string horaIngreso = DateTime.Now.ToString("hh:mm:ss tt");
                                int esDite = Convert.ToInt32(dr["dite"]);

                                // listado sends the user back here when UsuarioDni is missing, and
                                // it reads UsuarioDite to decide whether its grid lists only this
                                // user's records or all of them.
                                Session["UsuarioDni"] = dni;
                                Session["UsuarioNombre"] = nombreCompleto;
                                Session["HoraIngreso"] = horaIngreso;
                                Session["UsuarioDite"] = esDite;

                                lblMensaje.Visible = false;

                                // Each argument is encoded for a JavaScript string, so a quote in
                                // the name cannot end the single-quoted literal early.
                                string script = string.Format("mostrarModalBienvenida('{0}', '{1}', '{2}');",
                                    HttpUtility.JavaScriptStringEncode(dni),
                                    HttpUtility.JavaScriptStringEncode(nombreCompleto),
                                    HttpUtility.JavaScriptStringEncode(horaIngreso));

                                // Registering through ScriptManager lets the script run after a
                                // partial postback of the update panel as well as after a full
                                // one.
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowWelcomeModal", script, true);
                            }
                            else
                            {
                                // The monitor path gets its own wording because a correct password
                                // with the wrong dite value also ends up here.
                                if (esMonitor)
                                {
                                    lblMensaje.Text = "Credenciales incorrectas o el usuario no tiene permisos de Monitor.";
                                }
                                else
                                {
                                    lblMensaje.Text = "DNI o contraseña incorrectos.";
                                }
                                lblMensaje.Visible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the connection, querying or checking the password
                // lands here and shows the exception text in the same label.
                lblMensaje.Text = "Error de conexión: " + ex.Message;
                lblMensaje.Visible = true;
            }
        }
    }
}
