using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// The printer ticket's layout: each line is hex text of a 45-column line.
    /// </summary>
    public class TicketTests : x.ClasseVellaro
    {
        [Fact]
        public void CentrarDerechaIzquierdaDaLineasHexDelAncho()
        {
            Assert.Equal(Configuracion.ConvertToHex("   abcd"), Centrar("abcd", 10));
            Assert.Equal(Configuracion.ConvertToHex("      abcd"), Derecha("abcd", 10));
            Assert.Equal(Configuracion.ConvertToHex("abcd"), Izquierda("  abcd ", 10));
            Assert.Equal(Configuracion.ConvertToHex("abc") + "0D0A" + Configuracion.ConvertToHex("de"), Izquierda("abcde", 3));
            Assert.Equal("ABC", Configuracion.ConvertToSTR(Configuracion.ConvertToHex("ABC")));
        }
    }
}
