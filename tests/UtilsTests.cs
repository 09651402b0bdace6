/*
 * Tests of the card conversion, card validation and photo formatting in Utils, which the service
 * uses for readers. The card cases work with eight-digit numbers, where the first three digits and
 * the last five digits are limited separately. The photo cases check the JPEG output's format and
 * size, and the null result when the input is not an image.
 */
using DriverFaceService.Servico;
using SkiaSharp;

namespace DriverFaceTests
{
    /// <summary>
    /// The card and photo rules the service rests on.
    /// </summary>
    public class UtilsTests
    {
        [Fact]
        public void Wiegand26NosDoisSentidos()
        {
            // The pair fits the first three digits × 65536 plus the last five digits: 123 × 65536
            // + 45678 = 8106606.
            Assert.Equal("8106606", Utils.ConvertWg26toWg10("12345678"));
            Assert.Equal("12345678", Utils.ConvertWg10toWg26("8106606"));
        }

        /// <summary>
        /// 256 is above 255 in the first three digits, and 65536 is above 65535 in the last five.
        /// Nine digits and a letter are also rejected.
        /// </summary>
        [Theory]
        [InlineData("12345678", true)]
        [InlineData("25665535", false)]
        [InlineData("12365536", false)]
        [InlineData("123456789", false)]
        [InlineData("12a45678", false)]
        public void CartaoWiegand26Validado(string cartao, bool valido)
        {
            Assert.Equal(valido, Utils.ValidaCartao(cartao));
        }

        [Fact]
        public void FotoRedimensionadaComoJpegEmBase64()
        {
            using var original = new SKBitmap(1600, 1200);
            original.Erase(SKColors.SteelBlue);
            using var png = SKImage.FromBitmap(original).Encode(SKEncodedImageFormat.Png, 100);

            // A 1600×1200 PNG fitted into 800×800 keeps its proportions and comes back as an
            // 800×600 JPEG.
            var base64 = Utils.FormatarImagemPadraoLeitor(png.ToArray(), 800, 800, 50, true);

            var bytes = Convert.FromBase64String(base64!);
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
            Assert.Equal((800, 600), (codec.Info.Width, codec.Info.Height));
        }

        [Fact]
        public void BytesQueNaoSaoImagemRecusados()
        {
            // Bytes that are not an image and a null array both give null instead of an exception.
            Assert.Null(Utils.FormatarImagemPadraoLeitor(new byte[] { 1, 2, 3, 4, 5 }, 800, 800, 50, true));
            Assert.Null(Utils.FormatarImagemPadraoLeitor(null, 800, 800, 50, true));
        }
    }
}
