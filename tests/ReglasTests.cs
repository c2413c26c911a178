/*
 * Unit checks of pure rules and of the persistent logger. Paginacion is checked for page clamping
 * and index ranges, Rut.ValidaRut against valid and invalid inputs, and DocumentoMapper for
 * copying fields into the view model. LoggerPersistente writes errors and exceptions to
 * crash_log.txt under the path taken from UNITY_PERSISTENT_DATA_PATH.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ReglasTests
{
    [Fact]
    public void PaginacionNoPasaDelTotalNiDeLasPaginas()
    {
        // 23 items at 10 per page need 3 pages.
        var p = new Paginacion(23, 10);
        Assert.Equal(3, p.TotalPaginas);
        // PaginaAnterior on the first page leaves it at 1, and three calls to SiguientePagina from
        // page 1 stop at page 3.
        p.PaginaAnterior();
        Assert.Equal(1, p.PaginaActual);
        p.SiguientePagina(); p.SiguientePagina(); p.SiguientePagina();
        Assert.True(p.EsUltimaPagina());
        // The last page covers indices 20 to 23, which shows the final index is capped at the item
        // count rather than at 30.
        Assert.Equal(20, p.ObtenerIndiceInicio());
        Assert.Equal(23, p.ObtenerIndiceFinal());
        // With no items, the first page already counts as the last one.
        Assert.True(new Paginacion(0, 10).EsUltimaPagina());
    }

    [Theory]
    [InlineData("12.345.678-5", true)]
    [InlineData("11.111.112-k", true)]
    [InlineData("11.111.117-0", true)]
    [InlineData("12.345.678-4", false)]
    [InlineData("12.3A5.678-5", false)]
    [InlineData("5", false)]
    public void RutValidaDigitoVerificador(string rut, bool valido)
    {
        Assert.Equal(valido, Rut.ValidaRut(rut));
    }

    [Fact]
    public void DocumentoMapperCopiaElDocumentoAlViewModel()
    {
        var items = new ListaItem { Items = new System.Collections.Generic.List<Item> { new Item { Codigo = 3, Cantidad = 2 } } };
        var doc = new Documento { Id = 7, RutReceptor = "11.111.112-K", NombreVendedor = "Ana", Neto = 100, Iva = 19, Total = 119, IdTipoDocumento = 4, ListaItem = items };

        var vm = DocumentoMapper.ConvertirADocumentoViewModel(doc);

        Assert.Equal((7, "11.111.112-K", "Ana", 100m, 19m, 119m, 4), (vm.Id, vm.RutReceptor, vm.NombreVendedor, vm.Neto, vm.Iva, vm.Total, vm.IdTipoDocumento));
        // The document sets no discount, so the view model's TotalDescuentos is 0.
        Assert.Equal(0m, vm.TotalDescuentos);
        // Assert.Same checks that the item list is shared by reference, not copied.
        Assert.Same(items, vm.ListaItem);
    }

    [Fact]
    public void LoggerPersistenteGuardaErroresYExcepciones()
    {
        string ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // The variable is set before AddComponent, so the logger writes under this fresh temporary
        // folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", ruta);
        var go = new GameObject("Logger");
        go.AddComponent<LoggerPersistente>();

        Debug.Log("mensaje normal");
        Debug.LogError("falla de prueba");
        Debug.LogException(new InvalidOperationException("excepcion de prueba"));
        UnityEngine.Object.Destroy(go);
        // RunFrame lets the Destroy take effect, so the error logged after it must not reach the
        // file.
        Engine.RunFrame();
        Debug.LogError("despues de destruir");

        string log = File.ReadAllText(Path.Combine(ruta, "crash_log.txt"));
        Assert.Contains("== INICIO DE SESIÓN", log);
        Assert.Contains("Error: falla de prueba", log);
        // The first and last positions being equal means the error was written exactly once.
        Assert.Equal(log.IndexOf("falla de prueba"), log.LastIndexOf("falla de prueba"));
        Assert.Contains("Exception: InvalidOperationException: excepcion de prueba", log);
        Assert.DoesNotContain("mensaje normal", log);
        Assert.DoesNotContain("despues de destruir", log);
    }
}
