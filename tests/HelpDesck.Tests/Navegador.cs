using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelpDesck.Tests;

// Habla HTTP con el sitio que sirve ./start.sh como lo haría un navegador: guarda las cookies
// y la página actual, y hace postbacks con sus campos ocultos (__VIEWSTATE, __EVENTVALIDATION...).
public class Navegador
{
    /// <summary>
    /// One CookieContainer per instance: each Navegador is its own session, and a new one has none.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri("http://127.0.0.1:8080/")
    };

    public string Url { get; private set; } = "";
    public string Html { get; private set; } = "";

    public string Get(string pagina) => Recibir(http.GetAsync(pagina).Result);

    // Postback a la página actual con sus campos ocultos más los dados; archivo: (control, nombre, contenido).
    // ajax: como lo envía un UpdatePanel (la respuesta es el delta de ASP.NET AJAX).
    public string Post(Dictionary<string, string> campos, (string control, string nombre, string contenido)? archivo = null, bool ajax = false)
    {
        var form = new MultipartFormDataContent();
        // Requires type, name and value in that order in the tag. Names given in campos replace
        // hidden ones, e.g. __EVENTTARGET.
        foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\"[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
            if (!campos.ContainsKey(m.Groups[1].Value))
                form.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
        foreach (var c in campos)
            form.Add(new StringContent(c.Value), c.Key);
        // The file goes as a multipart part named after the upload control, with the given file
        // name.
        if (archivo is var (control, nombre, contenido))
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(contenido)), control, nombre);
        if (ajax)
        {
            form.Add(new StringContent("true"), "__ASYNCPOST");
            form.Headers.Add("X-MicrosoftAjax", "Delta=true");
        }
        // Posts back to the last loaded page, which after a redirect is the page redirected to.
        return Recibir(http.PostAsync(Url, form).Result);
    }

    // Postback de un control que se envía con __doPostBack (LinkButton, paginado, HtmlButton).
    public string Evento(string control, string argumento = "") =>
        Post(new() { ["__EVENTTARGET"] = control, ["__EVENTARGUMENT"] = argumento });

    string Recibir(HttpResponseMessage respuesta)
    {
        // RequestUri of the final request after redirects are followed, so Url ends in Login.aspx
        // when sent there.
        Url = respuesta.RequestMessage!.RequestUri!.ToString();
        Html = WebUtility.HtmlDecode(respuesta.Content.ReadAsStringAsync().Result);
        return Html;
    }

    /// <summary>
    /// Always 8 digits, 10000000 to 99999999. Random, so two calls can repeat.
    /// </summary>
    public static string NuevoDni() => Random.Shared.Next(10000000, 100000000).ToString();

    // Registra un usuario por Registro.aspx; devuelve el mensaje de la página.
    public string Registrar(string dni, string nombre = "Ana Quispe", string clave = "12345", string correo = "ana@salud.pe", string ipress = "HOSPITAL REGIONAL")
    {
        // Loads the page first so the postback carries its __VIEWSTATE and __EVENTVALIDATION.
        Get("Registro.aspx");
        return Post(new()
        {
            ["__EVENTTARGET"] = "btnRegistrarSubmit", ["txtDni"] = dni, ["txtNombre"] = nombre, ["txtCelular"] = "987654321",
            ["ddlIpress"] = ipress, ["ddlCondicion"] = "Nombrado", ["ddlNivel"] = "I-2", ["txtPassword"] = clave, ["txtCorreo"] = correo
        });
    }

    public string IniciarSesion(string dni, string clave = "12345", bool monitor = false)
    {
        Get("Login.aspx");
        var campos = new Dictionary<string, string> { ["txtDni"] = dni, ["txtPassword"] = clave, ["btnIngresar"] = "Ingresar" };
        // An unchecked checkbox is simply left out of the form.
        if (monitor) campos["chkMonitor"] = "on";
        return Post(campos);
    }

    // Hace una consulta desde el modal de listado.aspx; devuelve su id, de la fila que muestra el texto.
    public string Preguntar(string texto, (string, string, string)? archivo = null)
    {
        Post(new() { ["ddlTipoPregunta"] = "Reportes", ["txtObservacion"] = texto, ["btnGuardar"] = "Enviar consulta" }, archivo);
        // Empty string when no row shows the text, e.g. when saving failed.
        return Regex.Match(Fila(texto), @"Consultas\.aspx\?id=(\d+)").Groups[1].Value;
    }

    // Responde una consulta desde Consultas.aspx; devuelve la página.
    public string Responder(string id, string texto, (string, string, string)? archivo = null)
    {
        Get($"Consultas.aspx?id={id}");
        return Post(new() { ["txtRespuestaTexto"] = texto, ["btnGuardarRespuesta"] = "Enviar respuesta" }, archivo);
    }

    // La fila de la grilla de la página actual que contiene el texto ("" si no está).
    public string Fila(string texto) => Regex.Match(Html, $@"<tr>((?!</tr>)[\s\S])*{Regex.Escape(texto)}[\s\S]*?</tr>").Value;

    // Un usuario nuevo con la sesión iniciada; monitor: lo hace Monitor como indica el README.
    public static Navegador ConSesion(out string dni, bool monitor = false)
    {
        var navegador = new Navegador();
        dni = NuevoDni();
        navegador.Registrar(dni);
        // Must run before logging in, since the Monitor login is checked against dite.
        if (monitor)
            Sql($"UPDATE tb_usuarios SET dite = 1 WHERE dni = '{dni}'");
        navegador.IniciarSesion(dni, monitor: monitor);
        // Leaves the navigator on listado.aspx, the page Preguntar posts to.
        navegador.Get("listado.aspx");
        return navegador;
    }

    // Ejecuta SQL en la base con el cliente mariadb, como un administrador; devuelve lo que imprime.
    public static string Sql(string consulta)
    {
        // -N omits column headers, so a one-value SELECT returns just the value.
        var proceso = Process.Start(new ProcessStartInfo("mariadb", ["-N", "calnenor_helpdesk", "-e", consulta]) { RedirectStandardOutput = true })!;
        // Output is read before WaitForExit so a full pipe cannot block the process.
        var salida = proceso.StandardOutput.ReadToEnd().Trim();
        proceso.WaitForExit();
        return salida;
    }
}
