<%@ Page Language="C#" AutoEventWireup="true" Inherits="HelpDesck.Registro" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>HelpDesk - Registro</title>
</head>
<body>
    <form id="form1" runat="server">
        <h2>Registro de usuario</h2>
        <p>DNI: <asp:TextBox ID="txtDni" runat="server" MaxLength="8" /></p>
        <p>Nombre completo: <asp:TextBox ID="txtNombre" runat="server" /></p>
        <p>Celular: <asp:TextBox ID="txtCelular" runat="server" /></p>
        <p>IPRESS: <asp:DropDownList ID="ddlIpress" runat="server" /></p>
        <p>Condición: <asp:DropDownList ID="ddlCondicion" runat="server" /></p>
        <p>Nivel: <asp:DropDownList ID="ddlNivel" runat="server" /></p>
        <p>Contraseña (5 caracteres): <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" MaxLength="5" /></p>
        <p>Correo: <asp:TextBox ID="txtCorreo" runat="server" /></p>
        <button id="btnRegistrarSubmit" runat="server" type="submit" onserverclick="btnRegistrar_Click">Registrar</button>
        <p><asp:Label ID="lblMensaje" runat="server" /></p>
        <p><a href="Login.aspx">Volver al inicio de sesión</a></p>
    </form>
</body>
</html>
