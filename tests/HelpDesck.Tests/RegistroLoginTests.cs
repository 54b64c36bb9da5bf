/*
 * Tests registration through Registro.aspx and login through Login.aspx, including the Monitor
 * option, and checks both the messages shown and the stored result. Rejected registrations are
 * confirmed by a login that fails afterwards. The stored password is checked directly with
 * Navegador.Sql. One test posts login the way the UpdatePanel does and reads the AJAX delta to
 * find the welcome script.
 */
namespace HelpDesck.Tests;

public class RegistroLoginTests
{
    [Fact]
    public void RegistraUnUsuarioConLosCatalogos()
    {
        var navegador = new Navegador();
        var pagina = navegador.Get("Registro.aspx");
        // The IPRESS, condition and level dropdowns are filled from catalogs. The test checks the
        // values that Registrar sends.
        Assert.Contains("HOSPITAL REGIONAL", pagina);
        Assert.Contains("Nombrado", pagina);
        Assert.Contains("I-2", pagina);

        var dni = Navegador.NuevoDni();
        Assert.Contains("¡Usuario registrado exitosamente!", navegador.Registrar(dni));
        // Reading the database directly shows that the password is not stored as the plain text
        // "12345".
        Assert.NotEqual("12345", Navegador.Sql($"SELECT password FROM tb_usuarios WHERE dni = '{dni}'"));
    }

    [Theory]
    [InlineData("1234567", "Ana", "HOSPITAL REGIONAL", "12345", "ana@salud.pe", "El DNI debe contener exactamente 8 dígitos numéricos.")]
    [InlineData("", "", "HOSPITAL REGIONAL", "12345", "ana@salud.pe", "Por favor, ingrese el nombre del usuario.")]
    [InlineData("", "Ana", "", "12345", "ana@salud.pe", "Debe seleccionar una IPRESS, una Condición y un Nivel.")]
    [InlineData("", "Ana", "HOSPITAL REGIONAL", "1234", "ana@salud.pe", "La contraseña debe tener exactamente 5 caracteres.")]
    [InlineData("", "Ana", "HOSPITAL REGIONAL", "12345", "ana.salud.pe", "Ingrese un correo electrónico válido.")]
    public void RegistroRechazaDatosInvalidos(string dni, string nombre, string ipress, string clave, string correo, string mensaje)
    {
        var navegador = new Navegador();
        // An empty DNI is replaced by a random valid one, so that row fails only on its other bad
        // field.
        dni = dni == "" ? Navegador.NuevoDni() : dni;
        Assert.Contains(mensaje, navegador.Registrar(dni, nombre, clave, correo, ipress));
        navegador.IniciarSesion(dni, clave);
        // The failed login proves that the rejected registration created no user.
        Assert.Contains("DNI o contraseña incorrectos.", navegador.Html);
    }

    [Fact]
    public void RegistroRechazaUnDniYaRegistrado()
    {
        var navegador = new Navegador();
        var dni = Navegador.NuevoDni();
        navegador.Registrar(dni);
        Assert.Contains("El DNI ya se encuentra registrado.", navegador.Registrar(dni, "Otro Nombre"));
        // The second registration did not replace the first, so the original name is still shown.
        Assert.Contains("ANA QUISPE", navegador.IniciarSesion(dni));
    }

    [Fact]
    public void IniciaSesionYMuestraLaBienvenida()
    {
        var navegador = new Navegador();
        var dni = Navegador.NuevoDni();
        navegador.Registrar(dni, "Rosa Huamán");
        // This loads the login form so the AJAX post can carry its hidden fields.
        navegador.Get("Login.aspx");
        // Como lo envía el navegador desde el UpdatePanel upLogin
        var delta = navegador.Post(new() { ["ScriptManager1"] = "upLogin|btnIngresar", ["txtDni"] = dni, ["txtPassword"] = "12345", ["btnIngresar"] = "Ingresar" }, ajax: true);
        // The welcome script receives the DNI, the name in upper case, and a 12-hour time with AM
        // or PM.
        Assert.Matches($@"mostrarModalBienvenida\('{dni}', 'ROSA HUAMÁN', '\d\d:\d\d:\d\d [AP]M'\);", delta);

        navegador.Get("listado.aspx");
        Assert.EndsWith("listado.aspx", navegador.Url);
        Assert.Contains("ROSA HUAMÁN", navegador.Html);
    }

    [Fact]
    public void LoginRechazaCredencialesYMonitorSinPermiso()
    {
        var navegador = new Navegador();
        Assert.Contains("Por favor, ingrese su DNI y contraseña.", navegador.IniciarSesion("", ""));
        var dni = Navegador.NuevoDni();
        navegador.Registrar(dni);
        Assert.Contains("DNI o contraseña incorrectos.", navegador.IniciarSesion(dni, "99999"));
        // Valid credentials are still rejected with chkMonitor when the user does not have dite =
        // 1.
        Assert.Contains("Credenciales incorrectas o el usuario no tiene permisos de Monitor.", navegador.IniciarSesion(dni, monitor: true));
        Assert.DoesNotContain("mostrarModalBienvenida('", navegador.Html);

        // Here the out value is the new Monitor's DNI.
        Navegador.ConSesion(out var monitor, monitor: true);
        Assert.Contains($"mostrarModalBienvenida('{monitor}'", navegador.IniciarSesion(monitor, monitor: true));
        // A Monitor account that logs in without chkMonitor gets the ordinary credential error.
        Assert.Contains("DNI o contraseña incorrectos.", navegador.IniciarSesion(monitor));
    }
}
