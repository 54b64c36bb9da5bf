/*
 * Drives the ticket detail page, Consultas.aspx, end to end through Navegador, each test using
 * freshly registered users so earlier data never interferes. One user asks a question from the
 * listing, and then that user, a Monitor, another user or a visitor with no session acts on it.
 * Each test checks both the page returned and the listing row afterwards. Actions such as Post and
 * Responder work on whatever page the browser last loaded, so the order of Get and Post calls
 * matters.
 */
using System.Text.RegularExpressions;

namespace HelpDesck.Tests;

public class ConsultasTests
{
    [Fact]
    public void UnMonitorRespondeConArchivo()
    {
        var usuario = Navegador.ConSesion(out _);
        var id = usuario.Preguntar("¿Por qué no carga el reporte?");
        // The question text is rendered as the content of a textarea, so the test matches it
        // together with the closing tag.
        Assert.Contains("¿Por qué no carga el reporte?</textarea>", usuario.Get($"Consultas.aspx?id={id}"));
        Assert.Contains("Aún no hay respuestas para esta consulta.", usuario.Html);
        // A reply of only whitespace is rejected with a validation message.
        Assert.Contains("Por favor ingrese el texto de su respuesta.", usuario.Responder(id, " "));

        // monitor: true sets dite = 1 in the database and ticks chkMonitor at login.
        var monitor = Navegador.ConSesion(out var dniMonitor, monitor: true);
        var pagina = monitor.Responder(id, "Reinicie el navegador.", ("fuRespuestaArchivo", "guia.txt", "pasos a seguir"));
        Assert.Contains("Respuesta enviada con éxito.", pagina);
        // Each reply is shown with the responder's DNI in bold.
        Assert.Contains($"<b>{dniMonitor}</b>", pagina);
        Assert.Contains("Reinicie el navegador.", pagina);
        // The attached file is saved under uploads with an RSP_ prefix and two groups of digits, 8
        // and 6, in its name.
        var enlace = Regex.Match(pagina, @"href=""(uploads/RSP_\d{8}_\d{6}\.txt)""").Groups[1].Value;
        // A new Navegador has no cookies, so the upload is served without a session and returns
        // the text that was sent.
        Assert.Equal("pasos a seguir", new Navegador().Get(enlace));

        usuario.Get("listado.aspx");
        // After one reply, the row's state cell shows 1.
        Assert.Contains("<td>1</td>", usuario.Fila("¿Por qué no carga el reporte?"));
        Assert.Contains("<span id=\"lblKpiRespondidos\">1</span>", usuario.Html);
    }

    [Fact]
    public void UnMonitorNoVeElBotonDeCerrar()
    {
        var id = Navegador.ConSesion(out _).Preguntar("consulta para el monitor");
        var monitor = Navegador.ConSesion(out _, monitor: true);
        Assert.Contains("consulta para el monitor", monitor.Get($"Consultas.aspx?id={id}"));
        Assert.DoesNotContain("btnCerrarPregunta", monitor.Html);
        Assert.Contains("btnGuardarRespuesta", monitor.Html);
    }

    [Fact]
    public void ElQuePreguntoCierraLaConsultaYQuedaDeSoloLectura()
    {
        var usuario = Navegador.ConSesion(out _);
        var id = usuario.Preguntar("consulta a cerrar");
        Assert.Contains("Respuesta enviada con éxito.", usuario.Responder(id, "Ya lo resolví."));
        // Post goes to usuario's current page, which is the Consultas page that Responder just
        // returned.
        usuario.Post(new() { ["btnCerrarPregunta"] = "Marcar como atendida (cerrar consulta)" });
        Assert.Contains("La consulta ha sido marcada como ATENDIDA (Estado 3).", usuario.Html);
        Assert.Contains("Ya lo resolví.", usuario.Html);
        // El formulario sigue en la página, pero la respuesta ya no se guarda ni reabre la consulta
        usuario.Post(new() { ["txtRespuestaTexto"] = "otra respuesta", ["btnGuardarRespuesta"] = "Enviar respuesta" });
        // The page stays on the closed state and does not go back to open.
        Assert.Contains("Esta consulta fue cerrada (Atendida).", usuario.Html);

        usuario.Get("listado.aspx");
        // In the listing, the closed question's state cell shows 3, which matches the "Estado 3"
        // message.
        Assert.Contains("<td>3</td>", usuario.Fila("consulta a cerrar"));
        var pagina = usuario.Get($"Consultas.aspx?id={id}");
        Assert.Contains("Esta consulta fue cerrada (Atendida).", pagina);
        Assert.Contains("Ya lo resolví.", pagina);
        // The reply attempted after closing was never stored.
        Assert.DoesNotContain("otra respuesta", pagina);
        Assert.DoesNotContain("txtRespuestaTexto", pagina);
        Assert.DoesNotContain("btnCerrarPregunta", pagina);
    }

    [Fact]
    public void OtroUsuarioNoLaCierraYSinSesionNoSeCierraNiSeResponde()
    {
        var usuario = Navegador.ConSesion(out _);
        var id = usuario.Preguntar("consulta ajena");
        var otro = Navegador.ConSesion(out _);
        otro.Get($"Consultas.aspx?id={id}");
        // A different user posts the close button on a question that is not theirs.
        otro.Post(new() { ["btnCerrarPregunta"] = "Marcar como atendida (cerrar consulta)" });
        Assert.DoesNotContain("marcada como ATENDIDA", otro.Html);

        var visitante = new Navegador();
        visitante.Get($"Consultas.aspx?id={id}");
        visitante.Post(new() { ["btnCerrarPregunta"] = "Marcar como atendida (cerrar consulta)" });
        // With no session, the post ends on Login.aspx.
        Assert.EndsWith("Login.aspx", visitante.Url);
        visitante.Responder(id, "respuesta sin usuario");
        Assert.EndsWith("Login.aspx", visitante.Url);

        usuario.Get("listado.aspx");
        // The state cell is still 0, so neither the other user nor the visitor changed the
        // question.
        Assert.Contains("<td>0</td>", usuario.Fila("consulta ajena"));
        Assert.DoesNotContain("respuesta sin usuario", usuario.Get($"Consultas.aspx?id={id}"));
    }

    [Fact]
    public void SinIdOConIdInvalidoVuelveAlListado()
    {
        var navegador = Navegador.ConSesion(out _);
        // A missing id and a non-numeric id both redirect to the listing.
        navegador.Get("Consultas.aspx");
        Assert.EndsWith("listado.aspx", navegador.Url);
        navegador.Get("Consultas.aspx?id=abc");
        Assert.EndsWith("listado.aspx", navegador.Url);
    }
}
