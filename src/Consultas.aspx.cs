/*
 * Shows one help-desk query with its replies, lets a logged-in user add a reply with an optional
 * file, and lets the query's creator mark it closed (state 3). Page_Load reads the numeric id from
 * the query string and stores it in a hidden field. Both button handlers read the id back from
 * that field on postback. Each database step opens its own MySQL connection from the settings in
 * variablepublica. State 3 switches the page to read-only, both on load and when a reply insert
 * finds the query already closed; variablepublica also hashes and checks passwords as "salt:hash"
 * strings.
 */
using System;
using System.IO;
using System.Web;
using MySql.Data.MySqlClient;

namespace HelpDesck
{
    public class respuestas : System.Web.UI.Page
    {
        /// <summary>
        /// Built once per page instance from the static settings; every loader and handler passes
        /// it to a new connection inside a using block.
        /// </summary>
        private String cadenaconexion = ("server=" + variablepublica.ServerMysql + "; user=" + variablepublica.UsuarioMysql + "; password=" + variablepublica.ClaveMysql + "; database=" + variablepublica.BdMysql);
        MySqlConnection con = new MySqlConnection();
        MySqlCommand comando = new MySqlCommand();

        public MySqlDataReader dr;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblReplyIdHeader;
        protected System.Web.UI.WebControls.Button btnCerrarPregunta;
        protected System.Web.UI.WebControls.Panel lblMensajeCerrado;
        protected System.Web.UI.WebControls.HiddenField hfConsultaId;
        protected System.Web.UI.WebControls.TextBox txtConsultaOriginal;
        protected System.Web.UI.WebControls.Panel pnlFormularioRespuesta;
        protected System.Web.UI.WebControls.TextBox txtRespuestaTexto;
        protected System.Web.UI.WebControls.FileUpload fuRespuestaArchivo;
        protected System.Web.UI.WebControls.Button btnGuardarRespuesta;
        protected System.Web.UI.WebControls.Label lblMensajeRespuesta;
        protected System.Web.UI.WebControls.Repeater rptRespuestas;
        protected System.Web.UI.WebControls.Label lblSinRespuestas;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Data is loaded only on the first GET; on postback the controls keep their values
            // through view state and the handlers work from hfConsultaId.
            if (!IsPostBack)
            {
                int idConsulta;
                // Verificar si viene el ID por parámetro
                if (Request.QueryString["id"] != null && int.TryParse(Request.QueryString["id"], out idConsulta))
                {
                    // The hidden field is what carries the id into the button clicks; if it no
                    // longer parses as an int, both handlers return without doing anything.
                    hfConsultaId.Value = idConsulta.ToString();
                    lblReplyIdHeader.Text = "#" + idConsulta.ToString();
                    
                    CargarConsultaOriginal(idConsulta);
                    CargarHistorialRespuestas(idConsulta);
                }
                else
                {
                    // A missing or non-numeric id, for example "?id=abc", fails TryParse and sends
                    // the user back to the listing.
                    Response.Redirect("listado.aspx");
                }

                // Runs after both loaders, so binding expressions in the markup see the loaded
                // values.
                this.DataBind();
            }
        }

        /// <summary>
        /// Reads the text, creator dni and state of one query; if no row matches, the text stays
        /// empty and the reply form stays enabled.
        /// </summary>
        private void CargarConsultaOriginal(int idConsulta)
        {
            using (MySqlConnection conn = new MySqlConnection(cadenaconexion))
            {
                conn.Open();
                string queryConsulta = "SELECT observacion, dni, estado FROM tb_registros WHERE id = @ID";
                using (MySqlCommand cmd = new MySqlCommand(queryConsulta, conn))
                {
                    cmd.Parameters.AddWithValue("@ID", idConsulta);
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            txtConsultaOriginal.Text = dr["observacion"] != DBNull.Value ? dr["observacion"].ToString() : "";
                            // Kept in view state so the creator's dni survives postbacks without
                            // another query.
                            ViewState["DniCreador"] = dr["dni"] != DBNull.Value ? dr["dni"].ToString() : "";
                            
                            // --- VALIDACIÓN CRUCIAL: BLOQUEAR RESPUESTA SI YA ESTÁ ATENDIDA (ESTADO 3) ---
                            string estadoActual = dr["estado"] != DBNull.Value ? dr["estado"].ToString() : "0";
                            // The state is compared as text and a null state counts as "0", so
                            // only a stored 3 locks the page.
                            if (estadoActual == "3")
                            {
                                BloquearModoLectura();
                            }
                        }
                    }
                }
            }

            // Validar si el usuario actual es de tipo 1 para ocultar el botón de cierre
            if (Session["UsuarioDite"] != null && Convert.ToInt32(Session["UsuarioDite"]) == 1)
            {
                // This check runs after the reader whatever the query's state, so a type-1 session
                // never sees the close button.
                btnCerrarPregunta.Visible = false;
            }
        }

        /// <summary>
        /// Disables the reply inputs, hides both buttons and the form panel, and shows the closed
        /// notice; called on load for state 3 and after a reply insert that affected no rows.
        /// </summary>
        private void BloquearModoLectura()
        {
            // Desactivar controles de respuesta
            txtRespuestaTexto.Enabled = false;
            txtRespuestaTexto.Text = "";
            txtRespuestaTexto.Attributes.Add("placeholder", "La consulta ya ha sido finalizada (Atendida). No se admiten más respuestas.");
            txtRespuestaTexto.Style.Add("background-color", "#e2e8f0");
            txtRespuestaTexto.Style.Add("cursor", "not-allowed");
            fuRespuestaArchivo.Enabled = false;
            btnGuardarRespuesta.Visible = false;
            btnCerrarPregunta.Visible = false;

            // Mostrar aviso al usuario
            lblMensajeCerrado.Visible = true;
            pnlFormularioRespuesta.Visible = false;
        }

        private void CargarHistorialRespuestas(int idConsulta)
        {
            using (MySqlConnection conn = new MySqlConnection(cadenaconexion))
            {
                conn.Open();
                // Here id is the query's id, so this returns every reply to that query, oldest
                // first by date and then by time.
                string queryRespuestas = "SELECT dni, fecha, hora, respuestas, archivo FROM tb_respuestas WHERE id = @ID ORDER BY fecha ASC, hora ASC";
                using (MySqlCommand cmd = new MySqlCommand(queryRespuestas, conn))
                {
                    cmd.Parameters.AddWithValue("@ID", idConsulta);
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        System.Data.DataTable dt = new System.Data.DataTable();
                        da.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            rptRespuestas.DataSource = dt;
                            rptRespuestas.DataBind();
                            rptRespuestas.Visible = true;
                        }
                        else
                        {
                            // With no replies the repeater is hidden rather than bound to an empty
                            // table.
                            rptRespuestas.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in order: id check, session check, text check, file save, guarded insert, state
        /// update, history reload; any early return skips all later steps.
        /// </summary>
        protected void btnGuardarRespuesta_Click(object sender, EventArgs e)
        {
            int idConsulta;
            if (!int.TryParse(hfConsultaId.Value, out idConsulta)) return;
            if (Session["UsuarioDni"] == null) { Response.Redirect("Login.aspx"); return; }
            string dniUsuario = Session["UsuarioDni"].ToString();
            string textoRespuesta = txtRespuestaTexto.Text.Trim();
            string nombreArchivoServidor = "";

            // Text made only of spaces is empty after Trim and is rejected before any file is
            // written.
            if (string.IsNullOrEmpty(textoRespuesta))
            {
                lblMensajeRespuesta.Text = "Por favor ingrese el texto de su respuesta.";
                lblMensajeRespuesta.ForeColor = System.Drawing.Color.Red;
                return;
            }

            // Subir archivo de respuesta (si existe)
            if (fuRespuestaArchivo.HasFile)
            {
                try
                {
                    string ext = Path.GetExtension(fuRespuestaArchivo.FileName);
                    // The stored name is "RSP_" plus the current date and time to the second plus
                    // the client's extension, so "informe.pdf" becomes
                    // RSP_<yyyyMMdd>_<HHmmss>.pdf; the rest of the client file name is dropped.
                    nombreArchivoServidor = "RSP_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ext;
                    string directorio = Server.MapPath("~/uploads/");
                    // The uploads folder is created on first use.
                    if (!Directory.Exists(directorio)) Directory.CreateDirectory(directorio);
                    fuRespuestaArchivo.SaveAs(Path.Combine(directorio, nombreArchivoServidor));
                }
                catch (Exception ex)
                {
                    lblMensajeRespuesta.Text = "Error al subir archivo: " + ex.Message;
                    lblMensajeRespuesta.ForeColor = System.Drawing.Color.Red;
                    // A failed save stops here, so nothing reaches the database.
                    return;
                }
            }

            try
            {
                using (MySqlConnection conn = new MySqlConnection(cadenaconexion))
                {
                    conn.Open();
                    // 1. Insertar en la tabla tb_respuestas (solo si la consulta no está atendida)
                    string insertResp = "INSERT INTO tb_respuestas (id, dni, fecha, hora, respuestas, archivo) SELECT @ID, @DNI, @Fecha, @Hora, @Respuestas, @Archivo FROM tb_registros WHERE id = @ID AND estado <> 3";
                    using (MySqlCommand cmdResp = new MySqlCommand(insertResp, conn))
                    {
                        cmdResp.Parameters.AddWithValue("@ID", idConsulta);
                        cmdResp.Parameters.AddWithValue("@DNI", dniUsuario);
                        // Date and time are stored as separate strings in yyyy-MM-dd and HH:mm:ss,
                        // the two columns the history query sorts by.
                        cmdResp.Parameters.AddWithValue("@Fecha", DateTime.Now.ToString("yyyy-MM-dd"));
                        cmdResp.Parameters.AddWithValue("@Hora", DateTime.Now.ToString("HH:mm:ss"));
                        cmdResp.Parameters.AddWithValue("@Respuestas", textoRespuesta);
                        // An empty string is stored when no file was attached.
                        cmdResp.Parameters.AddWithValue("@Archivo", nombreArchivoServidor);
                        // The INSERT ... SELECT produces a row only if the query exists and its
                        // state is not 3; zero affected rows means it was closed or missing, so
                        // the page turns read-only and the update below is skipped.
                        if (cmdResp.ExecuteNonQuery() == 0) { BloquearModoLectura(); return; }
                    }

                    // 2. Actualizar el estado de la consulta a 1 (Respondida)
                    string updateEstado = "UPDATE tb_registros SET estado = 1 WHERE id = @ID";
                    // Any accepted reply sets the state to 1, whatever it was before; both
                    // statements run on one connection as separate commands.
                    using (MySqlCommand cmdUpdate = new MySqlCommand(updateEstado, conn))
                    {
                        cmdUpdate.Parameters.AddWithValue("@ID", idConsulta);
                        cmdUpdate.ExecuteNonQuery();
                    }
                }

                // Limpiar texto y recargar lista
                txtRespuestaTexto.Text = "";
                lblMensajeRespuesta.Text = "Respuesta enviada con éxito.";
                lblMensajeRespuesta.ForeColor = System.Drawing.Color.Green;
                // Reloads so the new reply appears in the list.
                CargarHistorialRespuestas(idConsulta);
            }
            catch (Exception ex)
            {
                // Errors from opening the connection, the insert or the update all end up here
                // with the driver's message.
                lblMensajeRespuesta.Text = "Error BD: " + ex.Message;
                lblMensajeRespuesta.ForeColor = System.Drawing.Color.Red;
            }
        }

        protected void btnCerrarPregunta_Click(object sender, EventArgs e)
        {
            int idConsulta;
            if (!int.TryParse(hfConsultaId.Value, out idConsulta)) return;
            if (Session["UsuarioDni"] == null) { Response.Redirect("Login.aspx"); return; }
            // Solo quien hizo la consulta la cierra; un Monitor (tipo 1) no tiene el botón de cierre
            if (Convert.ToInt32(Session["UsuarioDite"]) == 1) return;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(cadenaconexion))
                {
                    conn.Open();
                    string queryUpdate = "UPDATE tb_registros SET estado = 3 WHERE id = @ID AND dni = @DNI";
                    using (MySqlCommand cmd = new MySqlCommand(queryUpdate, conn))
                    {
                        cmd.Parameters.AddWithValue("@ID", idConsulta);
                        cmd.Parameters.AddWithValue("@DNI", Session["UsuarioDni"].ToString());
                        // Matching on both id and dni lets only the session user who created the
                        // query close it; zero rows (another user or an unknown id) returns with
                        // no message.
                        if (cmd.ExecuteNonQuery() == 0) return;
                    }
                }
                // The form is not switched to read-only in this request, but any later reply is
                // refused by the state guard in the insert.
                lblMensajeRespuesta.Text = "La consulta ha sido marcada como ATENDIDA (Estado 3).";
                lblMensajeRespuesta.ForeColor = System.Drawing.Color.Green;
            }
            catch (Exception ex)
            {
                lblMensajeRespuesta.Text = "Error al actualizar estado: " + ex.Message;
                lblMensajeRespuesta.ForeColor = System.Drawing.Color.Red;
            }
        }
    }

    public class variablepublica
    {
        public variablepublica() { }

        public static string UsuarioMysql = "calnenor_user";
        public static string ClaveMysql = "YOUR_DB_PASSWORD";
        /// <summary>
        /// The server comes from the "ServerMysql" app setting, with a fixed fallback when the key
        /// is absent.
        /// </summary>
        public static string ServerMysql = System.Web.Configuration.WebConfigurationManager.AppSettings["ServerMysql"] ?? "203.0.113.10";
        public static string BdMysql = "calnenor_helpdesk";

        // Contraseñas: se guarda "sal:hash" (PBKDF2), nunca la contraseña en texto plano
        const int IteracionesClave = 10000;
        /// <summary>
        /// Length in bytes of the derived hash stored after the colon.
        /// </summary>
        const int BytesHashClave = 20;

        /// <summary>
        /// This constructor draws a random 8-byte salt; the result is Base64 of the salt (12
        /// characters), a colon, and Base64 of the 20-byte PBKDF2 hash (28 characters).
        /// </summary>
        public static string CifrarClave(string clave)
        {
            using (var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(clave, 8, IteracionesClave))
                return Convert.ToBase64String(pbkdf2.Salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(BytesHashClave));
        }

        /// <summary>
        /// Re-derives the hash from the stored salt with the same iteration count and length and
        /// compares the Base64 text; any value without exactly one colon is rejected.
        /// </summary>
        public static bool ClaveCorrecta(string clave, string guardada)
        {
            string[] partes = guardada.Split(':');
            if (partes.Length != 2) return false;
            using (var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(clave, Convert.FromBase64String(partes[0]), IteracionesClave))
                return Convert.ToBase64String(pbkdf2.GetBytes(BytesHashClave)) == partes[1];
        }
    }
}
