<%@ Page Language="C#" AutoEventWireup="true" Inherits="HelpDesck.respuestas" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>HelpDesk - Consulta</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><a href="listado.aspx">Volver al listado</a></p>
        <h2>Consulta <asp:Label ID="lblReplyIdHeader" runat="server" /></h2>
        <asp:HiddenField ID="hfConsultaId" runat="server" />
        <asp:TextBox ID="txtConsultaOriginal" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="5" Columns="80" />
        <p><asp:Button ID="btnCerrarPregunta" runat="server" Text="Marcar como atendida (cerrar consulta)" OnClick="btnCerrarPregunta_Click" /></p>

        <h3>Respuestas</h3>
        <asp:Repeater ID="rptRespuestas" runat="server">
            <ItemTemplate>
                <div style="border-top:1px solid #ccc; padding:6px 0;">
                    <b><%# Eval("dni") %></b> - <%# Eval("fecha", "{0:yyyy-MM-dd}") %> <%# Eval("hora") %>
                    <p><%# HttpUtility.HtmlEncode(Eval("respuestas")) %></p>
                    <asp:HyperLink runat="server" Text='<%# Eval("archivo") %>' NavigateUrl='<%# "uploads/" + Eval("archivo") %>'
                        Target="_blank" Visible='<%# Eval("archivo").ToString() != "" %>' />
                </div>
            </ItemTemplate>
        </asp:Repeater>
        <% if (!rptRespuestas.Visible) { %>
            <asp:Label ID="lblSinRespuestas" runat="server" Text="Aún no hay respuestas para esta consulta." />
        <% } %>

        <asp:Panel ID="lblMensajeCerrado" runat="server" Visible="false">
            <p><b>Esta consulta fue cerrada (Atendida). No se admiten más respuestas.</b></p>
        </asp:Panel>
        <asp:Panel ID="pnlFormularioRespuesta" runat="server">
            <h3>Responder</h3>
            <asp:TextBox ID="txtRespuestaTexto" runat="server" TextMode="MultiLine" Rows="4" Columns="80" />
            <p>Archivo (opcional): <asp:FileUpload ID="fuRespuestaArchivo" runat="server" /></p>
            <asp:Button ID="btnGuardarRespuesta" runat="server" Text="Enviar respuesta" OnClick="btnGuardarRespuesta_Click" />
        </asp:Panel>
        <p><asp:Label ID="lblMensajeRespuesta" runat="server" /></p>
    </form>
</body>
</html>
