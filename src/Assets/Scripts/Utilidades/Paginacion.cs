/*
 * Tracks a 1-based current page over a number of items and gives that page's index range.
 * SiguientePagina and PaginaAnterior stop at the last and first pages.
 */
using UnityEngine;

public class Paginacion
{
    private readonly int total;
    private readonly int porPagina;

    public int PaginaActual { get; private set; }
    public int TotalPaginas { get; private set; }

    public Paginacion(int total, int porPagina, int paginaActual = 1)
    {
        this.total = total;
        this.porPagina = porPagina;
        // This is ceiling division: 25 items at 10 per page give 3 pages, and 0 items give 0
        // pages.
        TotalPaginas = (total + porPagina - 1) / porPagina;
        // The page is kept at 1 or more even when there are no pages. For 0 items, it is both the
        // first and the last page.
        PaginaActual = Mathf.Clamp(paginaActual, 1, Mathf.Max(1, TotalPaginas));
    }

    public bool EsPrimeraPagina() => PaginaActual <= 1;

    public bool EsUltimaPagina() => PaginaActual >= TotalPaginas;

    public int ObtenerIndiceInicio() => (PaginaActual - 1) * porPagina;

    // Nunca pasa del total: los handlers recorren sus listas hasta este índice.
    public int ObtenerIndiceFinal() => Mathf.Min(ObtenerIndiceInicio() + porPagina, total);

    public void SiguientePagina()
    {
        if (!EsUltimaPagina()) PaginaActual++;
    }

    public void PaginaAnterior()
    {
        if (!EsPrimeraPagina()) PaginaActual--;
    }
}
