/*
 * Serves the page where a signed-in user sees and manages records in tb_registros. Page_Load sends
 * anyone without UsuarioDni in the session to Login.aspx and copies UsuarioDite into esDite on
 * every request. On the first request it fills the header, the dashboard counters and charts, the
 * question-type dropdown and the grid. The grid lists only the user's own records when esDite is 0
 * and every user's records otherwise, while the dashboard always counts only the user's own.
 * Saving, deleting and paging each rebind the grid with that same filter, and a successful save
 * ends with a redirect that reloads the whole page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;

namespace HelpDesck
{
    public partial class listado : System.Web.UI.Page
    {
        // Cadena de conexión
        string cadenaconexion = "server=" + variablepublica.ServerMysql + "; user=" + variablepublica.UsuarioMysql + "; password=" + variablepublica.ClaveMysql + "; database=" + variablepublica.BdMysql;
        MySqlConnection con = new MySqlConnection();
        MySqlCommand comando = new MySqlCommand();

        public MySqlDataReader dr;
        /// <summary>
        /// Filled from the session on every request before any handler runs. A value of 0 limits
        /// the grid to the user's records, and any other value shows all records; a missing
        /// UsuarioDite converts to 0.
        /// </summary>
        public int esDite;
        /// <summary>
        /// Set only on the first request. Each postback builds a new page instance where this field
        /// is null, so the handlers read UsuarioDni from the session again.
        /// </summary>
        public string dniUsuario;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Validar seguridad: Si no hay sesión, redirigir al login
            if (Session["UsuarioDni"] == null)
            {
                // Response.Redirect with only a URL ends the request, so nothing below runs for a
                // user without a session.
                Response.Redirect("Login.aspx");
                return;
            }

            // This line sits outside the IsPostBack check so that paging, saving and deleting,
            // which all rebind through CargarListado, apply the same filter.
            esDite = Convert.ToInt32(Session["UsuarioDite"]);

            if (!IsPostBack)
            {
                // Obtener el usuario de la sesión para la consulta
                dniUsuario = Session["UsuarioDni"].ToString();

                // Mostrar el nombre real del usuario en el encabezado
                if (Session["UsuarioNombre"] != null)
                {
                    lblNombreUsuario.Text = Session["UsuarioNombre"].ToString().ToUpper();
                }

                // The modal displays the DNI, but btnGuardar takes the DNI from the session, not
                // from this box.
                txtDniModal.Text = dniUsuario;
                
                // Cargar estadísticas de dashboard y gráficos
                CargarDashboardData(dniUsuario);

                // Cargar los tipos de pregunta de la BD en el Select
                CargarTiposPregunta();

                // Cargar los registros del usuario
                CargarListado(dniUsuario);
            }
        }

        private void CargarListado(string dni)
        {
            using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
            {
                // Se filtra estrictamente por el DNI del usuario de sesión
                string query = "";
                if (esDite == 0)
                {
                    query = @"SELECT a.id,a.estado, a.fecha, a.hora, upper(b.nombre) as Nombre,b.celular,b.ipress, a.tipopregunta, a.observacion, a.archivo, a.dni
                                FROM tb_registros a
                                inner join tb_usuarios b on b.dni = a.dni
                                 WHERE a.dni = @dni 
                                ORDER BY a.fecha DESC, a.hora DESC";
                }
                else
                {
                    query = @"SELECT a.id,a.estado, a.fecha, a.hora, upper(b.nombre) as Nombre,b.celular,b.ipress, a.tipopregunta, a.observacion, a.archivo, a.dni
                                FROM tb_registros a
                                inner join tb_usuarios b on b.dni = a.dni
                                ORDER BY a.fecha DESC, a.hora DESC";
                }

                using (MySqlCommand command = new MySqlCommand(query, mConexion))
                {
                    command.Parameters.AddWithValue("@dni", dni);
                    // Fill opens the closed connection and closes it again, which is why this
                    // method never calls Open.
                    MySqlDataAdapter adapter = new MySqlDataAdapter(command);
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    gvConsultas.DataSource = dt;
                    gvConsultas.DataBind();
                }
            }
        }

        /// <summary>
        /// The placeholder inserted after binding has an empty value, which btnGuardar treats as no
        /// selection.
        /// </summary>
        private void CargarTiposPregunta()
        {
            using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
            {
                // Consulta de la tabla catálogo de preguntas del instituto
                string query = "SELECT pregunta FROM tb_tipopregunta ORDER BY pregunta ASC";
                using (MySqlCommand command = new MySqlCommand(query, mConexion))
                {
                    mConexion.Open();
                    ddlTipoPregunta.DataSource = command.ExecuteReader();
                    ddlTipoPregunta.DataTextField = "pregunta";
                    ddlTipoPregunta.DataValueField = "pregunta";
                    ddlTipoPregunta.DataBind();

                    // Añadir un ítem por defecto al inicio
                    ddlTipoPregunta.Items.Insert(0, new ListItem("-- Seleccione Tipo de Pregunta --", ""));
                }
            }
        }

        /// <summary>
        /// The record's date and time come from the server clock, and HH gives a 24-hour time, so
        /// 2:05:09 PM is stored as 14:05:09.
        /// </summary>
        protected void btnGuardar_Click(object sender, EventArgs e)
        {
            string dniUsuario = Session["UsuarioDni"].ToString(); // DNI de sesión
            string tipoPregunta = ddlTipoPregunta.SelectedValue;
            string observacion = txtObservacion.Text.Trim();
            string fecha = DateTime.Now.ToString("yyyy-MM-dd");
            string hora = DateTime.Now.ToString("HH:mm:ss");
            string nombreArchivo = "";

            if (string.IsNullOrEmpty(tipoPregunta))
            {
                lblMensajeModal.Text = "Por favor seleccione un tipo de pregunta.";
                lblMensajeModal.Style["color"] = "#dc3545";
                // A missing question type reopens the modal on the client through openModal, with
                // the red message shown.
                ClientScript.RegisterStartupScript(this.GetType(), "Pop", "openModal();", true);
                return;
            }

            // Procesar la carga del archivo adjunto si existe
            if (fuArchivo.HasFile)
            {
                try
                {
                    // The file is saved before the row is inserted, and its final name is what the
                    // archivo column receives.
                    string rutaCarpeta = Server.MapPath("~/uploads/");
                    if (!System.IO.Directory.Exists(rutaCarpeta))
                    {
                        // The uploads folder is created on the first upload if it does not exist
                        // yet.
                        System.IO.Directory.CreateDirectory(rutaCarpeta);
                    }

                    // GetFileName drops any client-side folder path, and the yyyyMMddHHmmss_
                    // prefix keeps two uploads named a.pdf apart unless they arrive within the
                    // same second.
                    nombreArchivo = DateTime.Now.ToString("yyyyMMddHHmmss_") + System.IO.Path.GetFileName(fuArchivo.FileName);
                    fuArchivo.SaveAs(rutaCarpeta + nombreArchivo);
                }
                catch (Exception ex)
                {
                    lblMensajeModal.Text = "Error al subir archivo: " + ex.Message;
                    lblMensajeModal.Style["color"] = "#dc3545";
                    ClientScript.RegisterStartupScript(this.GetType(), "Pop", "openModal();", true);
                    return;
                }
            }

            try
            {
                using (MySqlConnection mConexion = new MySqlConnection(cadenaconexion))
                {
                    // Inserción en la tabla real de tb_registros con el estado inicial en 0
                    string query = @"INSERT INTO tb_registros 
                                          (fecha, hora, tipopregunta, observacion, archivo, dni, estado) 
                                          VALUES 
                                          (@fecha, @hora, @tipopregunta, @observacion, @archivo, @dni, @estado)";

                    using (MySqlCommand command = new MySqlCommand(query, mConexion))
                    {
                        command.Parameters.AddWithValue("@fecha", fecha);
                        command.Parameters.AddWithValue("@hora", hora);
                        command.Parameters.AddWithValue("@tipopregunta", tipoPregunta);
                        command.Parameters.AddWithValue("@observacion", observacion);
                        // When no file was sent, nombreArchivo keeps its initial value and that is
                        // what gets stored.
                        command.Parameters.AddWithValue("@archivo", nombreArchivo);
                        command.Parameters.AddWithValue("@dni", dniUsuario);
                        // The dashboard counts only estado = 1 as answered, so every new record
                        // starts among the pending ones.
                        command.Parameters.AddWithValue("@estado", 0); // Estado inicial: 0 (Sin responder)

                        mConexion.Open();
                        command.ExecuteNonQuery();
                    }
                }

                // Limpiar formulario e interfaz tras éxito
                txtObservacion.Text = "";
                // Index 0 is the placeholder that CargarTiposPregunta inserts.
                ddlTipoPregunta.SelectedIndex = 0;
                lblMensajeModal.Text = ""; // No requerido porque cerraremos el modal
                
                // Recargar la grilla para mostrar el nuevo registro
                CargarListado(dniUsuario);
            }
            catch (Exception ex)
            {
                lblMensajeModal.Text = "Error al registrar: " + ex.Message;
                lblMensajeModal.Style["color"] = "#dc3545";
                ClientScript.RegisterStartupScript(this.GetType(), "Pop", "openModal();", true);
                // Returning here skips the redirect below, so the reopened modal and its error
                // message reach the browser.
                return;
            }

            txtObservacion.Text = "";
            // The redirect makes the browser send a fresh GET. Page_Load then runs with IsPostBack
            // false and reloads the dashboard, dropdown and grid, and refreshing the page does not
            // repeat the insert.
            Response.Redirect("listado.aspx");
        }


        protected void gvConsultas_RowDataBound(object sender, GridViewRowEventArgs e)
        {
        }

        protected void btnLogout_Click(object sender, EventArgs e)
        {
            // Limpiar la sesión por seguridad
            Session.Clear();
            // Clear empties the values at once and Abandon ends the session after this request, so
            // a later visit to this page finds no UsuarioDni and is sent back to Login.aspx.
            Session.Abandon();
            Response.Redirect("Login.aspx");
        }

        /// <summary>
        /// All three queries share one connection and run one after another. Each reader is
        /// disposed before the next command executes, because a MySqlConnection serves only one
        /// open reader at a time. The counts are filtered by the DNI argument even when the grid
        /// shows every user's records.
        /// </summary>
        private void CargarDashboardData(string dni)
        {
            int total = 0;
            int respondidos = 0;
            int pendientes = 0;
            string etiquetasMes = "[]";
            string valoresMes = "[]";
            string etiquetasDia = "[]";
            string valoresDia = "[]";

            using (MySqlConnection con = new MySqlConnection(cadenaconexion))
            {
                con.Open();

                // 1. KPIs Totales
                string queryKpi = @"SELECT 
                                    COUNT(*) AS Total,
                                    SUM(CASE WHEN estado = 1 THEN 1 ELSE 0 END) AS Respondidos
                                  FROM tb_registros 
                                  WHERE dni = @DNI";
                using (MySqlCommand cmdKpi = new MySqlCommand(queryKpi, con))
                {
                    cmdKpi.Parameters.AddWithValue("@DNI", dni);
                    using (MySqlDataReader drKpi = cmdKpi.ExecuteReader())
                    {
                        if (drKpi.Read())
                        {
                            // COUNT(*) gives 0 on no rows but SUM gives NULL, hence the DBNull
                            // checks. With 10 records of which 3 have estado 1, pendientes is 10 -
                            // 3 = 7, and any estado other than 1 counts as pending.
                            total = drKpi["Total"] != DBNull.Value ? Convert.ToInt32(drKpi["Total"]) : 0;
                            respondidos = drKpi["Respondidos"] != DBNull.Value ? Convert.ToInt32(drKpi["Respondidos"]) : 0;
                            pendientes = total - respondidos;
                        }
                    }
                }

                // 2. Consultas por Mes
                string queryMes = @"SELECT 
                                        DATE_FORMAT(fecha, '%Y-%m') AS Mes,
                                        COUNT(*) AS Cantidad
                                      FROM tb_registros
                                      WHERE dni = @DNI
                                      GROUP BY DATE_FORMAT(fecha, '%Y-%m')
                                      ORDER BY Mes ASC
                                      LIMIT 12";
                // Sorted ascending and cut at 12, this query keeps the earliest twelve months that
                // have records, not the latest twelve.
                using (MySqlCommand cmdMes = new MySqlCommand(queryMes, con))
                {
                    cmdMes.Parameters.AddWithValue("@DNI", dni);
                    using (MySqlDataReader drMes = cmdMes.ExecuteReader())
                    {
                        DataTable dtMes = new DataTable();
                        dtMes.Load(drMes);
                        
                        List<string> labelsMes = new List<string>();
                        List<int> valsMes = new List<int>();
                        foreach (DataRow row in dtMes.Rows)
                        {
                            // Labels are wrapped in single quotes so the joined strings become
                            // JavaScript array literals. For example, two months with 3 and 5
                            // records give two quoted labels and [3,5]; no rows leave both arrays
                            // as [].
                            labelsMes.Add("'" + row["Mes"].ToString() + "'");
                            valsMes.Add(Convert.ToInt32(row["Cantidad"]));
                        }
                        etiquetasMes = "[" + string.Join(",", labelsMes) + "]";
                        valoresMes = "[" + string.Join(",", valsMes) + "]";
                    }
                }

                // 3. Consultas por Día (últimos 15 días registrados)
                string queryDia = @"SELECT 
                                        DATE_FORMAT(fecha, '%Y-%m-%d') AS Dia,
                                        COUNT(*) AS Cantidad
                                     FROM tb_registros
                                     WHERE dni = @DNI
                                     GROUP BY DATE_FORMAT(fecha, '%Y-%m-%d')
                                     ORDER BY Dia DESC
                                     LIMIT 15";
                using (MySqlCommand cmdDia = new MySqlCommand(queryDia, con))
                {
                    cmdDia.Parameters.AddWithValue("@DNI", dni);
                    using (MySqlDataReader drDia = cmdDia.ExecuteReader())
                    {
                        DataTable dtDia = new DataTable();
                        dtDia.Load(drDia);

                        // Invertir para mostrar cronológicamente de izquierda a derecha
                        List<string> labelsDia = new List<string>();
                        List<int> valsDia = new List<int>();
                        // Rows arrive newest first because of DESC with LIMIT 15, and walking from
                        // the last row back reverses them. A newest day with 2 records followed by
                        // an older day with 1 therefore comes out as values [1,2].
                        for (int i = dtDia.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow row = dtDia.Rows[i];
                            labelsDia.Add("'" + row["Dia"].ToString() + "'");
                            valsDia.Add(Convert.ToInt32(row["Cantidad"]));
                        }
                        etiquetasDia = "[" + string.Join(",", labelsDia) + "]";
                        valoresDia = "[" + string.Join(",", valsDia) + "]";
                    }
                }
            }

            // Asignar etiquetas en el panel Server-Side
            lblKpiTotal.Text = total.ToString();
            lblKpiRespondidos.Text = respondidos.ToString();
            lblKpiPendientes.Text = pendientes.ToString();

            // Inyectar script para pintar el Canvas si está abierto
            string script = string.Format("renderCharts({0}, {1}, {2}, {3}, {4}, {5}, {6});",
                total, respondidos, pendientes, etiquetasMes, valoresMes, etiquetasDia, valoresDia);
            // The arrays go into the call unquoted as literals, producing for example
            // renderCharts(10, 3, 7, [...], [...], [...], [...]) with the same numbers just
            // written to the labels.
            ClientScript.RegisterStartupScript(this.GetType(), "initCharts", script, true);
        }
        /// <summary>
        /// The new PageIndex takes effect only when the grid is bound again. The data is therefore
        /// reloaded with the esDite filter that Page_Load set for this request, and without a
        /// session nothing is rebound.
        /// </summary>
        protected void gvConsultas_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Cambiar el número de página activo en el GridView
            gvConsultas.PageIndex = e.NewPageIndex;
            
            // Recargar datos del usuario actual
            if (Session["UsuarioDni"] != null)
            {
                string dni = Session["UsuarioDni"].ToString();
                CargarListado(dni);
            }
        }
        protected void btnResponder_Click(object sender, EventArgs e)
        {
            // Obtener el ID de la consulta seleccionada
            Button btn = (Button)sender;
            // CommandArgument is parsed as the record id, and a non-numeric value throws a
            // FormatException out of the handler.
            int idConsulta = Convert.ToInt32(btn.CommandArgument);

            // Cargar la observación de la consulta original
            CargarConsultaOriginal(idConsulta);

            // Abrir el modal de respuesta
            ScriptManager.RegisterStartupScript(this, this.GetType(), "OpenReplyModalScript", "openReplyModal();", true);
        }

        private void CargarConsultaOriginal(int idConsulta)
        {
            using (MySqlConnection con = new MySqlConnection(cadenaconexion))
            {
                con.Open();
                string query = @"SELECT observacion FROM tb_registros WHERE id = @ID";
                
                using (MySqlCommand cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@ID", idConsulta);
                    var observacion = cmd.ExecuteScalar();
                }
            }
        }
        /// <summary>
        /// The delete only matches a record owned by the session DNI. With esDite other than 0, the
        /// grid can list rows this button will not remove.
        /// </summary>
        protected void btnEliminar_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            // A non-numeric CommandArgument throws here, before any delete runs.
            int idConsulta = Convert.ToInt32(btn.CommandArgument);
            
            // Obtener el DNI del usuario actual de la sesión
            string dniUsuario = Session["UsuarioDni"] != null ? Session["UsuarioDni"].ToString() : "";

            using (MySqlConnection con = new MySqlConnection(cadenaconexion))
            {
                con.Open();
                
                // IMPORTANTE: Solo eliminar si la consulta pertenece al usuario actual
                string query = @"DELETE FROM tb_registros WHERE id = @ID AND dni = @DNI";
                
                using (MySqlCommand cmd = new MySqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@ID", idConsulta);
                    cmd.Parameters.AddWithValue("@DNI", dniUsuario);
                    cmd.ExecuteNonQuery();
                }
                
                // Eliminar respuestas asociadas a la consulta
                string queryRespuestas = @"DELETE FROM tb_respuestas WHERE id = @ID AND NOT EXISTS (SELECT 1 FROM tb_registros WHERE id = @ID)";
                // Responses with this id are removed only when no tb_registros row with that id is
                // left, so if the first delete matched nothing the responses stay.
                using (MySqlCommand cmdRespuestas = new MySqlCommand(queryRespuestas, con))
                {
                    cmdRespuestas.Parameters.AddWithValue("@ID", idConsulta);
                    cmdRespuestas.ExecuteNonQuery();
                }
            }

            // Recargar datos para actualizar todo
            CargarDashboardData(dniUsuario);
            // Rebinding the dropdown also resets its selection to the placeholder.
            CargarTiposPregunta(); 
            CargarListado(dniUsuario);
        }
    }
}
