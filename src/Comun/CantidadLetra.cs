/*
 * Spells an amount given as a string in Spanish capitals for invoices: ConvertirCadena rounds it
 * to cents and splits whole and cents, and the recursive Letras writes the whole part by peeling
 * off millions, thousands and hundreds and looking the rest up in three word tables.
 */
using System;

namespace Cantidad_a_Letra
{
    /// <summary>
    /// An amount in Spanish words with its currency, as invoices print it:
    /// ("1234.50", "PESOS") gives "MIL DOSCIENTOS TREINTA Y CUATRO PESOS 50/100 M.N.".
    /// </summary>
    public class CantidadLetra
    {
        /// <summary>
        /// Covers 0 to 29 outright, so Letras needs the tens rule only from 30 up.
        /// </summary>
        private static readonly string[] Unidades = { "", "UN", "DOS", "TRES", "CUATRO", "CINCO", "SEIS", "SIETE", "OCHO", "NUEVE",
            "DIEZ", "ONCE", "DOCE", "TRECE", "CATORCE", "QUINCE", "DIECISEIS", "DIECISIETE", "DIECIOCHO", "DIECINUEVE",
            "VEINTE", "VEINTIUN", "VEINTIDOS", "VEINTITRES", "VEINTICUATRO", "VEINTICINCO", "VEINTISEIS", "VEINTISIETE", "VEINTIOCHO", "VEINTINUEVE" };
        private static readonly string[] Decenas = { "", "", "", "TREINTA", "CUARENTA", "CINCUENTA", "SESENTA", "SETENTA", "OCHENTA", "NOVENTA" };
        private static readonly string[] Centenas = { "", "CIENTO", "DOSCIENTOS", "TRESCIENTOS", "CUATROCIENTOS", "QUINIENTOS", "SEISCIENTOS", "SETECIENTOS", "OCHOCIENTOS", "NOVECIENTOS" };

        /// <summary>
        /// Cantidad is read in the current culture, as the callers' decimal.ToString() writes it.
        /// Pesos end in " M.N." (moneda nacional).
        /// </summary>
        public string ConvertirCadena(string Cantidad, string Moneda)
        {
            // Rounds before truncating; Math.Round on a decimal rounds halves to even, so
            // "1234.505" becomes 1234.50.
            decimal Valor = Math.Round(decimal.Parse(Cantidad), 2);
            long Entero = (long)Math.Truncate(Valor);
            // For 1234.50 the fraction 0.50 times 100 gives 50, printed "50/100".
            int Centavos = (int)((Valor - Entero) * 100);
            return (Entero == 0 ? "CERO" : Letras(Entero)) + " " + Moneda.Trim().ToUpper() + " " + Centavos.ToString("00") + "/100"
                + (Moneda.ToUpper().Contains("PESO") ? " M.N." : "");
        }

        private string Letras(long Numero)
        {
            if (Numero >= 1000000)
            {
                // For 2500000: "DOS MILLONES", then Letras(500000) adds "QUINIENTOS MIL".
                string Millones = Numero / 1000000 == 1 ? "UN MILLON" : Letras(Numero / 1000000) + " MILLONES";
                return Numero % 1000000 == 0 ? Millones : Millones + " " + Letras(Numero % 1000000);
            }
            if (Numero >= 1000)
            {
                string Miles = Numero / 1000 == 1 ? "MIL" : Letras(Numero / 1000) + " MIL";
                return Numero % 1000 == 0 ? Miles : Miles + " " + Letras(Numero % 1000);
            }
            // Exactly 100 is "CIEN"; 101 to 199 use "CIENTO", so 150 becomes "CIENTO CINCUENTA".
            if (Numero == 100) return "CIEN";
            if (Numero > 100) return Numero % 100 == 0 ? Centenas[Numero / 100] : Centenas[Numero / 100] + " " + Letras(Numero % 100);
            // For 34: "TREINTA Y CUATRO"; 40 is just "CUARENTA".
            if (Numero >= 30) return Numero % 10 == 0 ? Decenas[Numero / 10] : Decenas[Numero / 10] + " Y " + Unidades[Numero % 10];
            return Unidades[Numero];
        }
    }
}
