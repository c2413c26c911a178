using System.Linq;

public static class Rut
{
    // Valida el dígito verificador (módulo 11, K) de un RUT con o sin puntos y guion.
    public static bool ValidaRut(string rut)
    {
        string limpio = rut.Replace(".", "").Replace("-", "").Trim().ToUpper();
        if (limpio.Length < 2) return false;

        string cuerpo = limpio.Substring(0, limpio.Length - 1);
        if (!cuerpo.All(char.IsDigit)) return false;

        int suma = 0, factor = 2;
        for (int i = cuerpo.Length - 1; i >= 0; i--)
        {
            suma += (cuerpo[i] - '0') * factor;
            factor = factor == 7 ? 2 : factor + 1;
        }

        int resto = 11 - suma % 11;
        char dv = resto == 11 ? '0' : resto == 10 ? 'K' : (char)('0' + resto);
        return limpio[limpio.Length - 1] == dv;
    }
}
