<%@ Page Language="C#" AutoEventWireup="true" Inherits="HelpDesck.listado" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>HelpDesk - Mis consultas</title>
    <script src="node_modules/chart.js/dist/chart.umd.js"></script>
    <script type="text/javascript">
        function openModal() { document.getElementById('modalPregunta').style.display = 'block'; }
        function closeModal() { document.getElementById('modalPregunta').style.display = 'none'; }

        function renderCharts(total, respondidos, pendientes, etiquetasMes, valoresMes, etiquetasDia, valoresDia) {
            new Chart(document.getElementById('chartEstado'), {
                type: 'doughnut',
                data: { labels: ['Respondidas', 'Pendientes'], datasets: [{ data: [respondidos, pendientes] }] },
                options: { plugins: { title: { display: true, text: 'Total de consultas: ' + total } } }
            });
            new Chart(document.getElementById('chartMes'), {
                type: 'bar',
                data: { labels: etiquetasMes, datasets: [{ label: 'Consultas por mes', data: valoresMes }] }
            });
            new Chart(document.getElementById('chartDia'), {
                type: 'line',
                data: { labels: etiquetasDia, datasets: [{ label: 'Consultas por día', data: valoresDia }] }
            });
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            Usuario: <asp:Label ID="lblNombreUsuario" runat="server" />
            <asp:Button ID="btnLogout" runat="server" Text="Cerrar sesión" OnClick="btnLogout_Click" />
        </p>

        <h3>Resumen</h3>
        <p>
            Total: <asp:Label ID="lblKpiTotal" runat="server" />
            | Respondidas: <asp:Label ID="lblKpiRespondidos" runat="server" />
            | Pendientes: <asp:Label ID="lblKpiPendientes" runat="server" />
        </p>
        <div style="display:flex; gap:20px; max-width:1000px;">
            <div style="width:250px;"><canvas id="chartEstado"></canvas></div>
            <div style="flex:1;"><canvas id="chartMes"></canvas></div>
            <div style="flex:1;"><canvas id="chartDia"></canvas></div>
        </div>

        <h3>Consultas</h3>
        <button type="button" onclick="openModal()">Nueva consulta</button>
        <asp:GridView ID="gvConsultas" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnPageIndexChanging="gvConsultas_PageIndexChanging" OnRowDataBound="gvConsultas_RowDataBound">
            <Columns>
                <asp:BoundField DataField="id" HeaderText="N°" />
                <asp:BoundField DataField="estado" HeaderText="Estado" />
                <asp:BoundField DataField="fecha" HeaderText="Fecha" DataFormatString="{0:yyyy-MM-dd}" />
                <asp:BoundField DataField="hora" HeaderText="Hora" />
                <asp:BoundField DataField="dni" HeaderText="DNI" />
                <asp:BoundField DataField="Nombre" HeaderText="Nombre" />
                <asp:BoundField DataField="celular" HeaderText="Celular" />
                <asp:BoundField DataField="ipress" HeaderText="IPRESS" />
                <asp:BoundField DataField="tipopregunta" HeaderText="Tipo de pregunta" />
                <asp:BoundField DataField="observacion" HeaderText="Consulta" />
                <asp:TemplateField HeaderText="Archivo">
                    <ItemTemplate>
                        <asp:HyperLink runat="server" Text='<%# Eval("archivo") %>' NavigateUrl='<%# "uploads/" + Eval("archivo") %>'
                            Target="_blank" Visible='<%# Eval("archivo").ToString() != "" %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:HyperLinkField Text="Ver / Responder" DataNavigateUrlFields="id" DataNavigateUrlFormatString="Consultas.aspx?id={0}" />
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:LinkButton ID="btnEliminar" runat="server" Text="Eliminar" CommandArgument='<%# Eval("id") %>'
                            OnClick="btnEliminar_Click" OnClientClick="return confirm('¿Eliminar esta consulta y sus respuestas?');" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>

        <div id="modalPregunta" style="display:none; position:fixed; top:10%; left:25%; padding:20px; background:#fff; border:1px solid #999;">
            <h3>Nueva consulta</h3>
            <p>DNI: <asp:TextBox ID="txtDniModal" runat="server" ReadOnly="true" /></p>
            <p>Tipo de pregunta: <asp:DropDownList ID="ddlTipoPregunta" runat="server" /></p>
            <p>Consulta:<br /><asp:TextBox ID="txtObservacion" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></p>
            <p>Archivo (opcional): <asp:FileUpload ID="fuArchivo" runat="server" /></p>
            <p><asp:Label ID="lblMensajeModal" runat="server" /></p>
            <asp:Button ID="btnGuardar" runat="server" Text="Enviar consulta" OnClick="btnGuardar_Click" />
            <button type="button" onclick="closeModal()">Cancelar</button>
        </div>
    </form>
</body>
</html>
