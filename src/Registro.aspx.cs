/*
 * Registers a new user in tb_usuarios. The first request fills the IPRESS, condition and level
 * dropdowns from their catalog tables, and each list is headed by a placeholder with an empty
 * value. On submit the inputs are checked in a fixed order, and the first failure shows its
 * message and stops. A DNI already in the table is rejected; otherwise one row is inserted with
 * the password passed through variablepublica.CifrarClave. Every outcome is reported through
 * MostrarMensaje.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;

namespace HelpDesck
{
    public partial class Registro : System.Web.UI.Page
    {
        // Cadena de conexión a la base de datos
        string cadenaconexion = "server=" + variablepublica.ServerMysql + "; user=" + variablepublica.UsuarioMysql + "; password=" + variablepublica.ClaveMysql + "; database=" + variablepublica.BdMysql;

        MySqlConnection con = new MySqlConnection();
        MySqlCommand comando = new MySqlCommand();
        public MySqlDataReader dr;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request matters: rebinding on a postback would replace the
            // items and lose the chosen values before btnRegistrar_Click reads SelectedValue.
            if (!IsPostBack)
            {
                // Cargar los catálogos al dropdown desde la base de datos al inicio
                CargarIpress();
                CargarCondiciones();
                CargarNiveles();
            }
        }

        private void CargarIpress()
        {
            using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
            {
                string query = "SELECT Nombre_Establecimiento FROM maestro_his_establecimiento where codigo_disa='24' and codigo_red !='99' and codigo_sector='7' ORDER BY Nombre_Establecimiento ASC";
                MySqlCommand command = new MySqlCommand(query, mConexion);
                mConexion.Open();
                // The reader is bound while the connection is open, and leaving the using block
                // after DataBind closes the connection.
                ddlIpress.DataSource = command.ExecuteReader();
                // Text and value are both the establishment name, so the name itself is what ends
                // up in the ipress column.
                ddlIpress.DataTextField = "Nombre_Establecimiento";
                ddlIpress.DataValueField = "Nombre_Establecimiento";
                ddlIpress.DataBind();

                // Agregar un ítem por defecto al inicio
                ddlIpress.Items.Insert(0, new ListItem("-- Seleccione IPRESS --", ""));
            }
        }

        private void CargarCondiciones()
        {
            using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
            {
                string query = "SELECT condicion FROM tb_condicion ORDER BY condicion ASC";
                MySqlCommand command = new MySqlCommand(query, mConexion);
                mConexion.Open();
                // Same pattern as CargarIpress: the condition text serves as both display text and
                // stored value.
                ddlCondicion.DataSource = command.ExecuteReader();
                ddlCondicion.DataTextField = "condicion";
                ddlCondicion.DataValueField = "condicion";
                ddlCondicion.DataBind();

                // Agregar un ítem por defecto al inicio
                ddlCondicion.Items.Insert(0, new ListItem("-- Seleccione Condición --", ""));
            }
        }

        private void CargarNiveles()
        {
            using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
            {
                string query = "SELECT nivel FROM tb_nivel ORDER BY nivel ASC";
                MySqlCommand command = new MySqlCommand(query, mConexion);
                mConexion.Open();
                // Same pattern again for levels, so the stored nivel is the displayed text.
                ddlNivel.DataSource = command.ExecuteReader();
                ddlNivel.DataTextField = "nivel";
                ddlNivel.DataValueField = "nivel";
                ddlNivel.DataBind();

                // Agregar un ítem por defecto al inicio
                ddlNivel.Items.Insert(0, new ListItem("-- Seleccione Nivel --", ""));
            }
        }

        /// <summary>
        /// Validation runs in the order DNI, name, dropdowns, password, e-mail. celular is never
        /// checked and may be stored empty.
        /// </summary>
        protected void btnRegistrar_Click(object sender, EventArgs e)
        {
            string dni = txtDni.Text.Trim();
            string nombre = txtNombre.Text.Trim();
            string celular = txtCelular.Text.Trim();
            string ipress = ddlIpress.SelectedValue;
            string condicion = ddlCondicion.SelectedValue;
            string nivel = ddlNivel.SelectedValue;
            string password = txtPassword.Text.Trim();
            string correo = txtCorreo.Text.Trim();

            // 1. Validar formato del DNI (8 dígitos numéricos)
            if (dni.Length != 8 || !System.Text.RegularExpressions.Regex.IsMatch(dni, @"^\d{8}$"))
            {
                // Reached for anything but exactly eight digits: "1234567" (7 characters) and
                // "1234567a" fail, while "12345678" passes.
                MostrarMensaje("El DNI debe contener exactamente 8 dígitos numéricos.", false);
                return;
            }

            if (string.IsNullOrEmpty(nombre))
            {
                // The name is trimmed first, so spaces alone count as missing.
                MostrarMensaje("Por favor, ingrese el nombre del usuario.", false);
                return;
            }

            if (string.IsNullOrEmpty(ipress) || string.IsNullOrEmpty(condicion) || string.IsNullOrEmpty(nivel))
            {
                // Each dropdown's placeholder has an empty value, so leaving any of the three on
                // its placeholder ends here.
                MostrarMensaje("Debe seleccionar una IPRESS, una Condición y un Nivel.", false);
                return;
            }

            // 3. Validar contraseña según política de la sede
            if (password.Length != 5)
            {
                // Only the length is checked, after trimming: "ab12" (4) and "abc123" (6) are
                // rejected, and any 5 characters pass.
                MostrarMensaje("La contraseña debe tener exactamente 5 caracteres.", false);
                return;
            }

            // 4. Validar correo electrónico con etiqueta @
            if (string.IsNullOrEmpty(correo) || !System.Text.RegularExpressions.Regex.IsMatch(correo, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                MostrarMensaje("Ingrese un correo electrónico válido.", false);
                return;
            }

            try
            {
                using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
                {
                    mConexion.Open();

                    // Verificar si el DNI ya existe para evitar choques
                    string checkQuery = "SELECT COUNT(*) FROM tb_usuarios WHERE dni = @dni";
                    MySqlCommand checkCommand = new MySqlCommand(checkQuery, mConexion);
                    checkCommand.Parameters.AddWithValue("@dni", dni);
                    // The count runs on the same open connection before the insert, and any value
                    // above zero means the DNI is already taken.
                    int count = Convert.ToInt32(checkCommand.ExecuteScalar());

                    if (count > 0)
                    {
                        MostrarMensaje("El DNI ya se encuentra registrado.", false);
                        // Returning inside the using blocks still disposes the connection and
                        // skips the success message below.
                        return;
                    }

                    // Insertar en la tabla tb_usuarios
                    string query = @"INSERT INTO tb_usuarios 
                                          (dni, nombre, celular, ipress, condicion, nivel, password, correo) 
                                          VALUES 
                                          (@dni, @nombre, @celular, @ipress, @condicion, @nivel, @password, @correo)";

                    // The insert sets no dite value, so the new row gets whatever the table
                    // supplies for that column.
                    using (MySqlCommand command = new MySqlCommand(query, mConexion))
                    {
                        command.Parameters.AddWithValue("@dni", dni);
                        command.Parameters.AddWithValue("@nombre", nombre);
                        command.Parameters.AddWithValue("@celular", celular);
                        command.Parameters.AddWithValue("@ipress", ipress);
                        command.Parameters.AddWithValue("@condicion", condicion);
                        command.Parameters.AddWithValue("@nivel", nivel);
                        // Only the output of CifrarClave is stored, and Login checks the typed
                        // password against it with ClaveCorrecta.
                        command.Parameters.AddWithValue("@password", variablepublica.CifrarClave(password));
                        command.Parameters.AddWithValue("@correo", correo);

                        command.ExecuteNonQuery();
                    }
                }

                // The form fields keep their values after a successful insert; only the label
                // changes.
                MostrarMensaje("¡Usuario registrado exitosamente! Ya puede iniciar sesión.", true);
            }
            catch (Exception ex)
            {
                // Connection, duplicate-check and insert failures all show the raw exception text
                // here.
                MostrarMensaje("Error al registrar: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Sets the text and the color only; this method never changes the label's visibility.
        /// </summary>
        private void MostrarMensaje(string texto, bool esExito)
        {
            lblMensaje.Text = texto;
            lblMensaje.Style["color"] = esExito ? "#28a745" : "#dc3545"; // Verde para éxito, Rojo para error
        }
    }
}
