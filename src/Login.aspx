<%@ Page Language="C#" AutoEventWireup="true" Inherits="HelpDesck.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>HelpDesk - Iniciar sesión</title>
    <script type="text/javascript">
        function mostrarModalBienvenida(dni, nombre, hora) {
            document.getElementById('bienvenidaDni').textContent = dni;
            document.getElementById('bienvenidaNombre').textContent = nombre;
            document.getElementById('bienvenidaHora').textContent = hora;
            document.getElementById('modalBienvenida').style.display = 'block';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Image ID="imgLogo" runat="server" AlternateText="HelpDesk" Width="120" Height="60"
            ImageUrl="data:image/gif;base64,R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==" />
        <h2>HelpDesk - Iniciar sesión</h2>
        <asp:UpdatePanel ID="upLogin" runat="server">
            <ContentTemplate>
                <p>DNI: <asp:TextBox ID="txtDni" runat="server" MaxLength="8" /></p>
                <p>Contraseña: <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
                <p><asp:CheckBox ID="chkMonitor" runat="server" Text="Ingresar como Monitor" /></p>
                <asp:Button ID="btnIngresar" runat="server" Text="Ingresar" OnClick="btnLogin_Click" />
                <p><asp:Label ID="lblMensaje" runat="server" ForeColor="#dc3545" /></p>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p><a href="Registro.aspx">Registrarse</a></p>

        <div id="modalBienvenida" style="display:none; position:fixed; top:20%; left:30%; padding:20px; background:#fff; border:1px solid #999;">
            <h3>Bienvenido(a)</h3>
            <p>DNI: <span id="bienvenidaDni"></span></p>
            <p>Nombre: <span id="bienvenidaNombre"></span></p>
            <p>Hora de ingreso: <span id="bienvenidaHora"></span></p>
            <a href="listado.aspx">Continuar</a>
        </div>
    </form>
</body>
</html>
