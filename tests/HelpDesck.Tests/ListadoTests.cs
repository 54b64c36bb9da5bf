/*
 * Covers listado.aspx, the page where a user sees their own questions, its summary figures and
 * charts, and the modal for asking a new question. Each test registers new users through
 * Navegador.ConSesion, so counts such as the total of 2 depend only on what that test creates.
 * Row-level actions are found by reading the grid row with Fila and replaying the __doPostBack
 * target it contains. A Monitor sees other users' questions, which is also checked on the second
 * page of the grid.
 */
using System.Text.RegularExpressions;

namespace HelpDesck.Tests;

public class ListadoTests
{
    [Fact]
    public void SinSesionVuelveAlLogin()
    {
        var navegador = new Navegador();
        navegador.Get("listado.aspx");
        Assert.EndsWith("Login.aspx", navegador.Url);
    }

    [Fact]
    public void MuestraSuNombreSuResumenYSoloSusConsultas()
    {
        // A question from another user is created first, so the listing must leave it out.
        Navegador.ConSesion(out _).Preguntar("consulta de otro usuario");
        var navegador = Navegador.ConSesion(out var dni);
        navegador.Preguntar("primera consulta");
        navegador.Preguntar("segunda consulta");

        // The name was registered as "Ana Quispe" and is shown in upper case.
        Assert.Contains(">ANA QUISPE</span>", navegador.Html);
        Assert.Contains("<span id=\"lblKpiTotal\">2</span>", navegador.Html);
        Assert.Contains("<span id=\"lblKpiPendientes\">2</span>", navegador.Html);
        var hoy = DateTime.Now.ToString("yyyy-MM-dd");
        // hoy[..7] keeps the first seven characters, the year-month part of the date. The first
        // and third numbers match the total and pending figures shown above.
        Assert.Contains($"renderCharts(2, 0, 2, ['{hoy[..7]}'], [2], ['{hoy}'], [2]);", navegador.Html);
        Assert.Contains(dni, navegador.Fila("segunda consulta"));
        // Fila returns "" when no row contains the text.
        Assert.Equal("", navegador.Fila("consulta de otro usuario"));
    }

    [Fact]
    public void HaceUnaConsultaConArchivo()
    {
        var navegador = Navegador.ConSesion(out var dni);
        // The modal comes prefilled with the user's DNI as a read-only field.
        Assert.Contains($"value=\"{dni}\" readonly", navegador.Html);
        // Without ddlTipoPregunta, the page shows a validation message and calls openModal() so
        // the form is shown again.
        navegador.Post(new() { ["txtObservacion"] = "sin tipo", ["btnGuardar"] = "Enviar consulta" });
        Assert.Contains("Por favor seleccione un tipo de pregunta.", navegador.Html);
        Assert.Contains("openModal();", navegador.Html);
        // Un texto más largo que la columna: el error de la base se muestra en el modal
        navegador.Post(new() { ["ddlTipoPregunta"] = "Reportes", ["txtObservacion"] = new string('a', 70000), ["btnGuardar"] = "Enviar consulta" });
        // 70000 characters is longer than the column, so the error from the database is shown in
        // the modal.
        Assert.Contains("Error al registrar:", navegador.Html);

        navegador.Preguntar("consulta con archivo", ("fuArchivo", "captura.txt", "contenido adjunto"));
        // The upload keeps its original name after a prefix of 14 digits and an underscore.
        var enlace = Regex.Match(navegador.Fila("consulta con archivo"), @"href=""(uploads/\d{14}_captura\.txt)""").Groups[1].Value;
        Assert.Equal("contenido adjunto", new Navegador().Get(enlace));
    }

    [Fact]
    public void EliminaLaConsultaPropiaYSusRespuestas()
    {
        var usuario = Navegador.ConSesion(out _);
        var id = usuario.Preguntar("consulta a eliminar");
        var monitor = Navegador.ConSesion(out _, monitor: true);
        monitor.Responder(id, "respuesta del monitor");

        // Un Monitor ve el Eliminar de consultas ajenas, pero no borra la consulta ni sus respuestas
        monitor.Get("listado.aspx");
        // The row's Eliminar link calls __doPostBack. Its first argument is the control that
        // Evento sends as __EVENTTARGET.
        monitor.Evento(Regex.Match(monitor.Fila("consulta a eliminar"), @"__doPostBack\('([^']+)'").Groups[1].Value);
        Assert.Contains("respuesta del monitor", usuario.Get($"Consultas.aspx?id={id}"));

        usuario.Get("listado.aspx");
        usuario.Evento(Regex.Match(usuario.Fila("consulta a eliminar"), @"__doPostBack\('([^']+)'").Groups[1].Value);
        Assert.Equal("", usuario.Fila("consulta a eliminar"));
        // Deleting removes the row, drops the total to 0, and also removes the replies.
        Assert.Contains("<span id=\"lblKpiTotal\">0</span>", usuario.Html);
        Assert.DoesNotContain("respuesta del monitor", usuario.Get($"Consultas.aspx?id={id}"));
    }

    [Fact]
    public void CerrarSesionTerminaLaSesion()
    {
        var navegador = Navegador.ConSesion(out _);
        navegador.Post(new() { ["btnLogout"] = "Cerrar sesión" });
        Assert.EndsWith("Login.aspx", navegador.Url);
        navegador.Get("listado.aspx");
        Assert.EndsWith("Login.aspx", navegador.Url);
    }

    [Fact]
    public void UnMonitorVeTodasLasConsultasTambienEnLaSegundaPagina()
    {
        var usuario = Navegador.ConSesion(out var dni);
        // Eleven questions are created so that the monitor's grid has a second page.
        for (var i = 1; i <= 11; i++)
            usuario.Preguntar($"consulta número {i}");
        var monitor = Navegador.ConSesion(out _, monitor: true);
        Assert.Contains($"<td>{dni}</td>", monitor.Html);

        // Paging is posted as gvConsultas with the argument Page$2.
        monitor.Evento("gvConsultas", "Page$2");
        Assert.Contains("Consultas.aspx?id=", monitor.Html);
    }
}
