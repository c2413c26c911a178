// Empresa, sucursales, plazas, cajas y colaboradores.
public class Empresa
{
    /// <summary>
    /// Empresa, Direccion and Contacto use lower snake_case property names, while Plaza, Caja and
    /// Colaborador use PascalCase. A serializer that maps by property name reads and writes them
    /// exactly as spelled, so renaming one changes its key.
    /// </summary>
    public string rut_empresa { get; set; }
    public string razon_social { get; set; }
    public string giro { get; set; }
    public Direccion direccion { get; set; }
    public Contacto contacto { get; set; }
}

public class Direccion
{
    public string direccion { get; set; }
    public string comuna { get; set; }
    public string ciudad { get; set; }
}

public class Contacto
{
    public string telefono_principal { get; set; }
    public string telefono_secundario { get; set; }
    public string email { get; set; }
}

public class Plaza
{
    public int Id { get; set; }
    public string NombrePlaza { get; set; }
}

public class Sucursal
{
    /// <summary>
    /// Mixes a lower-case id with PascalCase members and holds Plaza and Direccion as nested
    /// objects, whereas Caja and Colaborador point to a Sucursal only through IdSucursal.
    /// </summary>
    public int id { get; set; }
    public string Nombre { get; set; }
    public Plaza Plaza { get; set; }
    public Direccion Direccion { get; set; }
}

public class Caja
{
    public int Id { get; set; }
    public string NombreCaja { get; set; }
    public int IdSucursal { get; set; }
}

public class Colaborador
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string Rut { get; set; }
    public int IdSucursal { get; set; }
    public string Cargo { get; set; }
}

/// <summary>
/// Carries the same id, name, cargo and sucursal data as Colaborador, but with lower-case names and
/// no Rut; nothing here converts one into the other.
/// </summary>
public class CredencialesColaborador
{
    public int id { get; set; }
    public string nombre { get; set; }
    public string cargo { get; set; }
    public int id_sucursal { get; set; }
}

public class LoginClientViewModel
{
    public string rut { get; set; }
    public string password { get; set; }
}

public class IdSucursalViewModel
{
    public int IdSucursal { get; set; }
}
