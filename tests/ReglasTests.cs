using Xunit;

public class ReglasTests
{
    [Fact]
    public void PaginacionNoPasaDelTotalNiDeLasPaginas()
    {
        var p = new Paginacion(23, 10);
        Assert.Equal(3, p.TotalPaginas);
        p.SiguientePagina(); p.SiguientePagina(); p.SiguientePagina();
        Assert.True(p.EsUltimaPagina());
        Assert.Equal(20, p.ObtenerIndiceInicio());
        Assert.Equal(23, p.ObtenerIndiceFinal());
    }
}
