// La modal, los formularios, el cálculo de porcentaje y la fila de factura desde la escena del ejemplo, con líneas
// escritas como en el programa.
using Xunit;

public class FormulariosTests
{
    [Fact]
    public void ModalMuestraElTextoOcultaLaCargaYSeCierraConEnter()
    {
        using var e = new EscenaDePrueba();
        // Each command runs in order against the same scene, and every "ver" line adds the named
        // object's state to the returned text. The loading screen is turned on first so the test
        // can check that Login turns it off.
        string s = e.Correr("PantallaCarga.SetActive true", "LoginHandler.Login", "LoginHandler.gameObject.SetActive false",
            "ver ModalHandler", "ver PantallaCarga.activeSelf", "tecla Return", "ver ModalHandler.gameObject.activeSelf");
        // Login with empty fields lists the missing Rut and password in the modal's OutText. The
        // next line, false, is the loading screen's state, and the final false shows that Return
        // closed the modal.
        Assert.Contains("OutText: Revisar los siguientes valores :  Rut, Ingrese su clave de acceso.\nfalse\n", s);
        Assert.EndsWith("false\n", s);
    }

    [Fact]
    public void FormulariosPasanAlFrenteYCerrarElUltimoCierraElPadre()
    {
        using var e = new EscenaDePrueba();
        // BringToFront moves Formulario1 to child index 1, which the name check reads back.
        // Closing Formulario1 leaves the parent active, and closing Formulario2 too deactivates
        // it.
        string s = e.Correr("FormulariosHandler.gameObject.SetActive true", "FormulariosHandler.BringToFront FormulariosHandler.Formulario1",
            "ver FormulariosHandler.1.name", "FormulariosHandler.CerrarFormulario FormulariosHandler.Formulario1", "ver FormulariosHandler.gameObject.activeSelf",
            "FormulariosHandler.CerrarFormulario FormulariosHandler.Formulario2", "ver FormulariosHandler.gameObject.activeSelf");
        Assert.Equal("\"Formulario1\"\ntrue\nfalse\n", s);
    }

    [Fact]
    public void CalculoDeMontoYPorcentajeGuardaElValorRedondeado()
    {
        using var e = new EscenaDePrueba();
        // Worked through: 19% of 12345 is 2345.55, which is kept in valor and shown as 2345.6 in
        // Monto. 2469 / 12345 gives Porcentaje 20, and the default 0.1 gives 1234.5. 12345 +
        // 1234.5 = 13579.5, and calling AsignarSumatoria a second time leaves that total
        // unchanged.
        string s = e.Correr("InpunfieldConCalculo.valorRef.SetFloat 12345", "InpunfieldConCalculo.Porcentaje = 19",
            "InpunfieldConCalculo.CalcularMontoConProcentageIngresado", "ver InpunfieldConCalculo.Monto", "InpunfieldConCalculo.valor.GetFloat",
            "InpunfieldConCalculo.Monto = 2469", "InpunfieldConCalculo.CalcularProcentageConMonto", "ver InpunfieldConCalculo.Porcentaje",
            "InpunfieldConCalculo.porcentaje = 0.1", "InpunfieldConCalculo.CalcularProcentageConDefault", "InpunfieldConCalculo.valor.GetFloat",
            "InpunfieldConCalculo.valores.0.SetFloat 12345", "InpunfieldConCalculo.valores.1.SetFloat 1234.5", "InpunfieldConCalculo.AsignarSumatoria",
            "InpunfieldConCalculo.AsignarSumatoria", "ver InpunfieldConCalculo.Monto",
            "InpunfieldConCalculo.valorRef.SetFloat 0", "InpunfieldConCalculo.CalcularProcentageConMonto");
        Assert.Equal("Monto: 2345.6\n= 2345.55\nPorcentaje: 20\n= 1234.5\nMonto: 13579.5\n[Error] El valor de referencia es cero o negativo.\n", s);

        // The scene carries over from the first run. 12345 + 1234.25 = 13579.25 checks that two
        // decimals survive the sum, and a percentage of 0 gives Monto 0 and valor 0.0.
        s = e.Correr("InpunfieldConCalculo.valores.1.SetFloat 1234.25", "InpunfieldConCalculo.AsignarSumatoria", "InpunfieldConCalculo.valor.GetFloat",
            "InpunfieldConCalculo.valorRef.SetFloat 12345", "InpunfieldConCalculo.Porcentaje = 0", "InpunfieldConCalculo.CalcularMontoConProcentageIngresado",
            "ver InpunfieldConCalculo.Monto", "InpunfieldConCalculo.valor.GetFloat");
        Assert.Equal("= 13579.25\nMonto: 0\n= 0.0\n", s);
    }

    [Fact]
    public void FilaDeFacturaCalculaBuscaUbicaBloqueaYSeQuita()
    {
        using var e = new EscenaDePrueba();
        e.Entrar();
        const string fila = "FacturaHandler.FilasTransform.1.";
        // Two rows are added so the later Tab steps have a second row to move into.
        string s = e.Correr("FacturaHandler.gameObject.SetActive true", "FacturaHandler.AgregarFila", "FacturaHandler.AgregarFila",
            fila + "PrecioUnitario_Input = 3500", fila + "Cantidad_Input = 4", fila + "Descuento_Porcentaje_Input = 10", "ver FacturaHandler");
        // 3500 × 4 = 14000, and 10% of it is a 1400 discount, leaving a net of 12600. IVA at 19%
        // is 2394, so the total is 14994.
        Assert.Contains("NetoText: 12.600\nDescuentosText: 1.400\nIvaText: 2.394\nTotalText: 14.994\n", s);
        Assert.Contains("fila: 1 |  |  |  | 3.500 | 10,00 | 4 | 12.600 | Bodega", s);
        // A quantity of 0 is shown as 1, which gives 3500 less 10% = 3150. The quantity goes back
        // to 4 afterwards.
        Assert.Contains("| 3.500 | 10,00 | 1 | 3.150 |", e.Correr(fila + "Cantidad_Input = 0", "ver FacturaHandler.FilasTransform", fila + "Cantidad_Input = 4"));

        // A fixed discount of 700 on 14000 shows as 5,00% and leaves 13300. The lower-case
        // supplier code finds the product and fills the row's codes and description.
        s = e.Correr(fila + "UpdateDescuento 700", fila + "CodProveedor_Input = 5w30-4l", fila + "Buscar.onClick.Invoke",
            fila + "Ubicacion = Sala de ventas", "ver FacturaHandler.FilasTransform", fila + "ObtenerIdUbicacionSeleccionada", "ver " + fila + "ItemAsociado.Codigo");
        Assert.Contains("fila: 1 | AC-5W30 | 5W30-4L | Aceite 5W30 4 litros | 3.500 | 5,00 | 4 | 13.300 | Sala de ventas", s);
        Assert.EndsWith("= 2\n3\n", s);

        const string otra = "FacturaHandler.FilasTransform.2.";
        // Tab from the last field of row 1 moves focus to the first field of row 2.
        s = e.Correr(fila + "Valor_Input.ActivateInputField", "tecla Tab", "ver " + otra + "CodInterno_Input.isFocused", "ver " + fila + "Valor_Input.isFocused");
        Assert.Equal("true\nfalse\n", s);

        // After the row is removed, the only row left is the empty one, so the net falls to 0.
        s = e.Correr(fila + "CodInterno_Input = NO-EXISTE", fila + "CodProveedor_Input = ", fila + "BuscarProductoYActualizar",
            fila + "BloquearEdicion", "ver " + fila + "PrecioUnitario_Input.interactable", fila + "Quitar.onClick.Invoke", "ver FacturaHandler");
        Assert.Contains("Modal: No se encontró un producto que coincida con los criterios de búsqueda.", s);
        Assert.Contains("\nfalse\n", s);
        Assert.Contains("NetoText: 0\n", s);
        Assert.DoesNotContain("13.300", s);

        // Sin la fila quitada, Tab desde el último campo vuelve al primero de la fila que queda.
        s = e.Correr(fila + "Valor_Input.ActivateInputField", "tecla Tab", "ver " + fila + "CodInterno_Input.isFocused");
        Assert.Equal("true\n", s);
    }
}
